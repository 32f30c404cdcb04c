/*
 * A rate-us prompt with three buttons: Sure is the inherited OK button, Never is the inherited
 * Cancel button and Later is an extra LaterButton child. Each tap reports the choice to
 * RateUsManager and hides the dialog. Sure also sends the player to the store through
 * StoreRedirector.
 */
using Universal;
using Universal.Common;
using Universal.Patterns;
using Universal.NGUI;
using MainScreen;

namespace UI.Dialogs
{
    public sealed class RateUsDialog : QuestionDialog
    {
        private UIButton _laterButton;

        public RateUsDialog() : this("RateUsDialog"){}

        public RateUsDialog(string path):base(path) {
            
        }

        #region Overrides

        protected override void ResolveRefs()
        {
            // Fills the OK and Cancel buttons that SureButton and NeverButton return, so it must
            // run before AttachDelegates.
            base.ResolveRefs();

            _laterButton = RootGO.transform.SeekChild("LaterButton").GetComponent<UIButton>();
            AttachDelegates();
        }

        private void AttachDelegates()
        {
            // Clearing first leaves exactly one handler on each button.
            LaterButton.onClick.Clear();
            NeverButton.onClick.Clear();
            SureButton.onClick.Clear();
            LaterButton.onClick.Add(new EventDelegate(OnLaterTapped));
            NeverButton.onClick.Add(new EventDelegate(OnNeverTapped));
            SureButton.onClick.Add(new EventDelegate(OnSureTapped));
        }

        #endregion

        public UIButton LaterButton { get	{ return _laterButton; } }

        public UIButton NeverButton { get	{ return CancelButton;} }

        public UIButton SureButton { get	{ return OkButton;} }

        private void OnLaterTapped()
        {
            SingletonBehaviour<RateUsManager>.Instance.Later();
            Visible = false;
        }

        private void OnNeverTapped()
        {
            SingletonBehaviour<RateUsManager>.Instance.Never();
            Visible = false;
        }

        private void OnSureTapped()
        {
            SingletonBehaviour<RateUsManager>.Instance.Done();
            SingletonBehaviour<StoreRedirector>.Instance.RedirectToStore();
            Visible = false;
        }

        /// <summary>
        /// Clears the OK and Cancel handlers through the base and then the Later handler.
        /// </summary>
        protected override void DetachDelegates()
        {
            base.DetachDelegates();

            LaterButton.onClick.Clear();
        }
    }
}
