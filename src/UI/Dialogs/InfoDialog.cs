/*
 * Base for prefab-based dialogs. The constructor instantiates the prefab under the screen panel
 * and finds the optional fade sprite, the required text label and the animation player. It then
 * shows the dialog and calls the virtual ResolveRefs so subclasses can find their own children.
 * Showing activates the root and plays the animation forward; hiding plays it backward, and the
 * root is deactivated when the player's event reports the Backward direction. Kill and Dispose
 * both destroy the root, but only Dispose also unsubscribes.
 */
using System;
using System.Collections;
using UnityEngine;
using Universal.Animation;
using Universal.Common;
using Universal.Common.CustomTypes;
using Universal.NGUI;

namespace UI.Dialogs
{
    public class InfoDialog : IDisposable
    {
        protected UISprite _fade;
        protected string _prefabPath;
        public GameObject RootGO;

        private PlayAnimationOnTrigger _animationPlayer;

        protected UIPanel _dialogsPanel;

        public UILabel Text;

        public InfoDialog(string prefabPath)
        {
            _prefabPath = prefabPath;
            _dialogsPanel = ScreenPanel.Instance().Panel;
            RootGO = UI.Factory.CreateWidget(_prefabPath, _dialogsPanel.gameObject);

            var fade = RootGO.transform.SeekChild("DialogFade");
            if (fade != null) {
                _fade = fade.GetComponent<UISprite>();
                // Anchors the fade to the panel with a 50-unit overhang on every side.
                _fade.SetAnchor(_dialogsPanel.gameObject, -50, -50, 50, 50); 
            }
            else {
                _fade = null;
            }

            Text = RootGO.transform.SeekChild("DialogText").GetComponent<UILabel>();
            TextLocalize = Text.gameObject.GetComponent<NGUIExtensions.UILocalizeRtlSupport>();

            _animationPlayer = RootGO.GetComponent<PlayAnimationOnTrigger>();

            _animationPlayer.OnAnimationStartedEvent += OnDialogHidden;

            // ResolveRefs runs from this base constructor, before any subclass constructor body,
            // so overrides can rely only on the base fields set above.
            Show(true);
            ResolveRefs();
        }

        /// <summary>
        /// Null when the text label has no UILocalizeRtlSupport component; QuestionDialog.Set
        /// checks for that.
        /// </summary>
        public NGUIExtensions.UILocalizeRtlSupport TextLocalize { get; protected set; }

        private void OnDialogHidden(Direction obj)
        {
            if (obj == Direction.Backward)
                RootGO.SetActive(false);
        }

        protected virtual void ResolveRefs() { }

        protected virtual void DetachDelegates() { }

        public bool Visible {
            get {
                return RootGO.activeSelf;
            }
            set {
                // The early return keeps a repeated assignment from replaying the animation.
                if (RootGO.activeSelf == value)
                    return;

                Show(value);
            }
        }

        void Show(bool value)
        {
            if (_fade != null) {
                _fade.gameObject.SetActive(value);
            }

            if (!value)
            {
                _animationPlayer.PlayBackward();
            }
            else
            {
                RootGO.SetActive(true);
                _animationPlayer.PlayForward();
            }
        }

        public void Kill()
        {
            UnityEngine.Object.Destroy(RootGO);
        }

        public void Refresh() {
            // The second assignment replays the show only if RootGO is already inactive by then;
            // otherwise the setter sees no change and returns.
            Visible = false;
            Visible = true;
        }

        public void SetVisible(bool newValue, float seconds) {
            if (RootGO.activeSelf) {
                // The coroutine runs on the text label, so Unity stops it if that object is
                // deactivated or destroyed before the delay ends. Nothing is scheduled when the
                // root is already inactive.
                Text.StartCoroutine((_SetVisible(newValue, seconds)));
            }
        }

        private IEnumerator _SetVisible(bool newValue, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Visible = newValue;
        }

        public void Dispose()
        {
            _animationPlayer.OnAnimationStartedEvent -= OnDialogHidden;

            UnityEngine.Object.Destroy(RootGO);
        }
    }
}
