/*
 * Keeps a UILabel's text localized from a key, and reshapes the text for right-to-left display
 * when the language is Arabic. Setting Key localizes at once. Update catches direct changes to the
 * serialized field by comparing it with the key last shown.
 */
using ArabicSupport;
using UnityEngine;

namespace NGUIExtensions
{
    public class UILocalizeRtlSupport : MonoBehaviour
    {
        public string _key;
        string _shownKey;

        public string Key
        {
            set
            {
                _key = value;
                Localize();
            }
        }

        public static bool IsRtl()
        {
            return Localization.language == "Arabic";
        }

        public static string FixRtl(string text)
        {
            return IsRtl() ? ArabicFixer.Fix(text, true, false) : text;
        }

        void Update()
        {
            if (_key != _shownKey)
            {
                Localize();
            }
        }

        void Localize()
        {
            // Recorded before the empty check, so an empty key is not retried every frame and
            // leaves the label's text as it was.
            _shownKey = _key;
            if (!string.IsNullOrEmpty(_key))
            {
                GetComponent<UILabel>().text = FixRtl(Localization.Get(_key));
            }
        }
    }
}
