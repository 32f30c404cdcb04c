/*
 * A list of untyped JSON values whose string form is its serialized JSON, or an empty string when
 * serialization yields null.
 */
using System.Collections.Generic;

namespace LeopotamGroup.Serialization {
    public class JsonArray : List<object>
    {
        public JsonArray() { }
        public JsonArray(int capacity) : base(capacity) { }

        public override string ToString() {
            return JsonSerialization.Serialize(this) ?? string.Empty;
        }
    }
}
