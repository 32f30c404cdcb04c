/*
 * Shortens a count for display, using M from a million and K from a thousand, with one decimal at
 * most and invariant formatting.
 */
using System.Globalization;

namespace Universal.Common
{
    public static class StringUtils
    {
        public static string KFormat(int value)
        {
            if (value >= 1000000)
            {
                return (value / 1000000f).ToString("0.#", CultureInfo.InvariantCulture) + "M";
            }
            if (value >= 1000)
            {
                // 999999 gives 1000K, because 999.999 rounds up under "0.#".
                return (value / 1000f).ToString("0.#", CultureInfo.InvariantCulture) + "K";
            }
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
