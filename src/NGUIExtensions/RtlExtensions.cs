/*
 * Adds FixRtl as an extension method on strings, delegating to UILocalizeRtlSupport.
 */
namespace NGUIExtensions
{
    public static class RtlExtensions
    {
        public static string FixRtl(this string text)
        {
            return UILocalizeRtlSupport.FixRtl(text);
        }
    }
}
