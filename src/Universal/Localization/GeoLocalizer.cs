/*
 * Maps a country code to a language name: codes in ArabicKeys give Arabic, RussiaKey gives
 * Russian, UkranianKey gives Ukrainian, and any other code gives English; matching is
 * case-sensitive.
 */
using System;
using UnityEngine;

namespace Universal.Localization
{
    public static class GeoLocalizer
    {
        public static string[] ArabicKeys = {"SY", "JO", "PS", "LB","IQ","SA","BH","AE","QA","YE", "OM","KW", "EG", "SD","LY","DZ","TN","MA","MR"};
        public static string RussiaKey = "RU";
        public static string UkranianKey = "UA";

        public static string GetLanguageToCountryKey(string key)
        {
            if (Array.IndexOf(ArabicKeys, key) >= 0)
                return "Arabic";

            if (RussiaKey == key)
                return "Russian";

            if (UkranianKey == key)
                return "Ukrainian";
                

            return "English"; // default
        }
    }
}
