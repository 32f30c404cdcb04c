// Stand-in for the ArabicSupport plug-in's ArabicFixer: Arabic shaping is not done here, the text is kept as given.
namespace ArabicSupport
{
    public static class ArabicFixer
    {
        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            return str;
        }
    }
}
