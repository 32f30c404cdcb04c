/*
 * Loads an info dialog from a prefab and exposes its child button named "Close".
 */
using UnityEngine;
using Universal.Common;

namespace UI.Dialogs
{
    public class TextInfoDialog : InfoDialog
    {
        private UIButton _closeButton;
        public TextInfoDialog(string prefabPath) : base(prefabPath)
        {
            _closeButton = RootGO.transform.SeekChild("Close").GetComponent<UIButton>();
        }

        public UIButton CloseButton
        {
            get { return _closeButton; }
        }
    }
}
