/*
 * Gives a field the key that JsonSerialization writes and reads it under; fields only.
 */
using System;

namespace LeopotamGroup.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class JsonNameAttribute : Attribute
    {
        public readonly string Name;

        public JsonNameAttribute(string name)
        {
            Name = name;
        }
    }
}
