/*
 * Wire message that JsonSerialization writes under one-letter keys, leaving out any null field.
 */
using LeopotamGroup.Serialization;

namespace LeopotamGroup.Network
{
    public class NetworkMessage
    {
        [JsonName("i")] public int? ID;
        [JsonName("c")] public string Command;
        [JsonName("t")] public string Target;
        [JsonName("p")] public string Payload;
    }
}
