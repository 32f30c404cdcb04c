/*
 * Adds a yes/no pair to InfoDialog: ResolveRefs finds the YesButton and NoButton children, and Set
 * rebinds both buttons each time it is called.
 */
using UnityEngine;
using Universal.Animation;
using Universal.Common;
using Universal.Common.CustomTypes;
using Universal.NGUI;

namespace UI.Dialogs
{
    public class QuestionDialog : InfoDialog
    {
        protected UIButton okButton;
        protected UIButton cancelButton;

        public QuestionDialog(string path):base(path) {
            
        }

        protected override void ResolveRefs()
        {
            var btnOkGo = RootGO.transform.SeekChild("YesButton");
            var btnCancelGo = RootGO.transform.SeekChild("NoButton");

            // Either button may be missing from the prefab, which leaves its field null.
            if (btnOkGo != null)
                okButton = btnOkGo.GetComponent<UIButton>();

            if (btnCancelGo != null)
                cancelButton = btnCancelGo.GetComponent<UIButton>();
        }

        public UIButton OkButton { get { return okButton;} }

        public UIButton CancelButton { get { return cancelButton;} }

        protected override void DetachDelegates()
        {
            OkButton.onClick.Clear();
            CancelButton.onClick.Clear();
        }

        /// <summary>
        /// Replaces the localization key, shows the dialog and swaps any earlier handlers,
        /// including those added by subclass constructors, for the two given callbacks. A null
        /// receiver falls back to the ScreenPanel instance, which becomes the target of both
        /// delegates.
        /// </summary>
        public void Set(string keyName, MonoBehaviour receiver, EventDelegate.Callback cancelMethod, EventDelegate.Callback okMethod) {
            if (TextLocalize != null)
            {
                TextLocalize._key = keyName;
            }
            Visible = true;

            CancelButton.onClick.Clear();
            OkButton.onClick.Clear();

            var cancelCb = new EventDelegate(cancelMethod);
            if (receiver == null)
                receiver = ScreenPanel.Instance();

            cancelCb.target = receiver;
            CancelButton.onClick.Add(cancelCb);

            var okCb = new EventDelegate(okMethod);

            okCb.target = receiver;
            OkButton.onClick.Add(okCb);
        }

    }
}
