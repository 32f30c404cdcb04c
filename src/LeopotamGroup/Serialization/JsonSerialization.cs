/*
 * Converts objects to and from JSON text with System.Text.Json, using public fields only. One
 * shared options object turns fields on, skips null values when writing and escapes fewer
 * characters. It also hooks UseFields into the resolver, which strips property members from each
 * type's contract and applies JsonNameAttribute keys.
 */
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace LeopotamGroup.Serialization
{
    public static class JsonSerialization
    {
        /// <summary>
        /// Built once and reused, because System.Text.Json caches each type's contract on the
        /// options instance, so UseFields runs once per type.
        /// </summary>
        static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            IncludeFields = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseFields } }
        };

        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj, _options);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }

        static void UseFields(JsonTypeInfo typeInfo)
        {
            // Walks backwards so that RemoveAt(i) shifts only entries already visited.
            for (int i = typeInfo.Properties.Count - 1; i >= 0; i--)
            {
                FieldInfo field = typeInfo.Properties[i].AttributeProvider as FieldInfo;
                // An entry for a C# property has a PropertyInfo provider, so only field-backed
                // entries survive.
                if (field == null)
                {
                    typeInfo.Properties.RemoveAt(i);
                    continue;
                }
                JsonNameAttribute name = field.GetCustomAttribute<JsonNameAttribute>();
                if (name != null)
                {
                    // The new name serves both writing and matching on read: a NetworkMessage with
                    // ID 3 and Command "go" gives {"i":3,"c":"go"}, with the null Target and
                    // Payload left out.
                    typeInfo.Properties[i].Name = name.Name;
                }
            }
        }
    }
}
