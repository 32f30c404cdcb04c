/*
 * A QuestionDialog whose two answer buttons are the coin and USD unlock options, plus a separate
 * close button.
 */
using Universal.Common;
using Universal.NGUI;

namespace UI.Dialogs{
    public class UnlockDialog:QuestionDialog{

        private UIButton _closeButton;

        public UnlockDialog(string prefabPath) : base(prefabPath) {
        }

        #region Overrides
        /// <summary>
        /// Skips base.ResolveRefs and fills okButton and cancelButton from CoinsUnlock and
        /// UsdUnlock instead, so the inherited OkButton, CancelButton, Set and DetachDelegates act
        /// on these two buttons.
        /// </summary>
        protected override void ResolveRefs()
        {
            okButton = RootGO.transform.SeekChild("CoinsUnlock").GetComponent<UIButton>();
            cancelButton = RootGO.transform.SeekChild("UsdUnlock").GetComponent<UIButton>();

            _closeButton = RootGO.transform.SeekChild("Close").GetComponent<UIButton>();
        }
        #endregion

        public UIButton CoinsUnlockButton {
            get { return okButton; }
        }

        public UIButton UsdUnlockButton {
            get { return cancelButton;}
        }

        public UIButton CloseButton {
            get { return _closeButton;}
        }
    }
}
