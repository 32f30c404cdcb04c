// Stand-in for the Google Analytics plug-in (GoogleAnalyticsV4): keeps the hits it is given.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance;

    public readonly List<string> Hits = new List<string>();

    void Awake()
    {
        instance = this;
    }

    public void LogScreen(string title)
    {
        Hits.Add("screen " + title);
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Hits.Add("event " + eventCategory + "/" + eventAction + "/" + eventLabel + "/" + value);
    }
}
