/*
 * Sends screen views and events to the GoogleAnalyticsV4 instance, and does nothing when no
 * instance exists.
 */
namespace Universal.Analytics
{
    public static class GoogleAnalyticsV4Extensions
    {
        public static void LogScreen(string screen)
        {
            // The instance is checked on every call, so anything logged before it exists is
            // dropped without an error.
            if (GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.LogScreen(screen);
            }
        }

        public static void LogEvent(string category, string action, string label, long value = 0)
        {
            if (GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.LogEvent(category, action, label, value);
            }
        }
    }
}
