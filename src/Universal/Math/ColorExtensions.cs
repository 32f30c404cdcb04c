/*
 * Sets a color from a 0xRRGGBB integer, taking red from bits 16–23, green from bits 8–15 and blue
 * from the low byte, always fully opaque; higher bits are ignored.
 */
using System;
using UnityEngine;

namespace Universal.Math
{
    public static class ColorExtensions
    {
        public static void FromHex(this ref Color32 col, int HexVal)
        {
            var R = (byte)((HexVal >> 16) & 0xFF);
            var G = (byte)((HexVal >> 8) & 0xFF);
            var B = (byte)((HexVal) & 0xFF);
            col.r = R;
            col.g = G;
            col.b = B;
            col.a = 255;
        }

        public static void FromHex(this ref Color col, int HexVal)
        {
            var _32Col = new Color32();
            _32Col.FromHex(HexVal);
            col = _32Col;
        }
    }
}
