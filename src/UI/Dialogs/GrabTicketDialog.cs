/*
 * Offers enrollment in the current competition by showing its start date, end date and prize. The
 * OK button hides the dialog, shows the loading indicator and asks NetworkManager to enroll. The
 * enrollment callback then opens a success or an error TextInfoDialog, and either one's close
 * button routes to OnDialogClosed.
 */
using ArabicSupport;
using Common;
using Data;
using LeopotamGroup.Network;
using System;
using Universal.Common;
using Universal.NGUI;
using Universal.Patterns;

namespace UI.Dialogs{

    public class GrabTicketDialog:QuestionDialog{

        /// <summary>
        /// Filled by ResolveRefs, which the InfoDialog constructor calls before this class's
        /// constructor body runs, so both labels are set before the date text is written.
        /// </summary>
        private UILabel _startDate;
        private UILabel _endDate;

        /// <summary>
        /// Created on first use by ShowError or ShowSuccess and reset to null by OnDialogClosed, so
        /// each show after a close builds a fresh dialog.
        /// </summary>
        private TextInfoDialog _errorDialog;
        private TextInfoDialog _successDialog;

        
        public GrabTicketDialog(string prefabName):base(prefabName) {
            OkButton.onClick.Add( new EventDelegate( OnGrabTicketButtonTapped ) );
            CancelButton.onClick.Add( new EventDelegate( OnCloseTapped ) );
            // The localized string is used as a String.Format pattern with the date as its only
            // argument.
            _startDate.text = String.Format ( NGUIExtensions.UILocalizeRtlSupport.FixRtl(Localization.Get("grab-ticket-dialog.startDate")) , CompetitionData.Current.StartDate);
            _endDate.text = String.Format(NGUIExtensions.UILocalizeRtlSupport.FixRtl(Localization.Get("grab-ticket-dialog.endDate")) , CompetitionData.Current.EndDate);
            // Right-to-left languages put the prize before the localized text and left-to-right
            // ones put it after.
            if (NGUIExtensions.UILocalizeRtlSupport.IsRtl())
            {
                Text.text = ArabicFixer.Fix(CompetitionData.Current.Prize, true, false) + ArabicFixer.Fix(Localization.Get("grab-ticket-dialog.text"), true, false);
            }
            else
            {
                Text.text = Localization.Get("grab-ticket-dialog.text") + ArabicFixer.Fix(CompetitionData.Current.Prize, true, false);
            }
        }

        public GrabTicketDialog():this("GrabTicketDialog") {
            
        }

        private void OnGrabTicketButtonTapped()
        {
            if (!Globals.Instance.UILocked)
            {
                UnityEngine.Debug.Log("OnGrabTicketButtonTapped");
                // Enrollment only hides this dialog; only Cancel destroys it.
                Visible = false;
                LoadingIndicator.Instance().Visible = true;
                NetworkManager.Instance.EnrollInCompetition((result) =>
                {
                    // A result of -1 is treated as failure and any other value as success. Passing
                    // null text keeps whatever text the result prefab already has.
                    if (result == -1) {
                        UnityEngine.Debug.Log("Failed...");
                        ShowError(null, OnDialogClosed);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Succeeded...");
                        ShowSuccess(null, OnDialogClosed);
                    }

                    // Runs after either branch, so the indicator is hidden whichever result dialog
                    // opened.
                    LoadingIndicator.Instance().Visible = false;
                });
            }
        }

        



        /// <summary>
        /// Kills whichever result dialogs exist and clears their fields.
        /// </summary>
        private void OnDialogClosed()
        {
            if (_errorDialog != null)
            {
                _errorDialog.Kill();
                _errorDialog = null;
            }

            if (_successDialog != null)
            {
                _successDialog.Kill();
                _successDialog = null;
            }

        }

        private void ShowError(string error, EventDelegate.Callback OnClose)
        {
            if (_errorDialog == null)
            {
                _errorDialog = new TextInfoDialog("ErrorDialog2");
            }

            if (!string.IsNullOrEmpty(error)) {
                _errorDialog.Text.text = error;
            }

            _errorDialog.Visible = true;

            // Clearing first keeps repeated shows of the same dialog from stacking close handlers.
            _errorDialog.CloseButton.onClick.Clear();
            _errorDialog.CloseButton.onClick.Add(new EventDelegate(OnClose));
        }

        private void ShowSuccess(string successText, EventDelegate.Callback OnClose)
        {
            if (_successDialog == null)
            {
                _successDialog = new TextInfoDialog("SuccessDialog2");
            }

            if (!string.IsNullOrEmpty(successText))
            {
                _successDialog.Text.text = successText;
            }

            _successDialog.Visible = true;

            _successDialog.CloseButton.onClick.Clear();
            _successDialog.CloseButton.onClick.Add(new EventDelegate(OnClose));
        }

        private void OnCloseTapped() {
            if(!Globals.Instance.UILocked){
                Kill();
            }
        }

        protected override void ResolveRefs()
        {
            // Must run first, because it fills the OK and Cancel buttons that the constructor
            // wires.
            base.ResolveRefs();
            _startDate = RootGO.transform.SeekChild("StartsGo").GetComponentInChildren<UILabel>();
            _endDate = RootGO.transform.SeekChild("EndsGo").GetComponentInChildren<UILabel>();
            
        }
    }
}
