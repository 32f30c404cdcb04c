// Stand-in for Unity's UnityEngine.LayerMask: Unity's built-in layers and the game's own named layer "Triggers".
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] _layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Triggers" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(_layers, layerName);
        }
    }
}
