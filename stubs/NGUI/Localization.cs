// Stand-in for the NGUI plug-in's Localization: the texts of Resources/Localization.txt, one "KEY,English text" line each.
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
    static Dictionary<string, string> _texts;

    /// <summary>
    /// Setting this changes nothing in this stub; in NGUI it switches the texts that Get returns.
    /// </summary>
    public static string language = "English";

    public static string Get(string key)
    {
        if (_texts == null)
            Load();
        string text;
        return _texts.TryGetValue(key, out text) ? text : key;
    }

    static void Load()
    {
        _texts = new Dictionary<string, string>();
        foreach (string line in Resources.Load<TextAsset>("Localization").text.Split('\n'))
        {
            int comma = line.IndexOf(',');
            if (comma > 0)
                _texts[line.Substring(0, comma)] = line.Substring(comma + 1).TrimEnd('\r').Replace("\\n", "\n");
        }
    }
}
