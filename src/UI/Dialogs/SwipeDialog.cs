/*
 * Shows a finger sprite that swipes across a given widget three times as a gesture hint, then
 * hides. ShowFor works out the start and end points in the finger's parent space, sets them on a
 * TweenPosition and starts a coroutine. Each finished tween calls OnFinished, which restarts the
 * coroutine until three plays are done.
 */
using System;
using System.Collections;
using UnityEngine;
using Universal.Common;
using Universal.NGUI;
using Universal.Patterns;
using Random = UnityEngine.Random;

namespace UI.Dialogs
{
    public class SwipeDialog : IDisposable
    {
        public enum SwipeMode
        {
            Vertical,
            Horizental
        }

        private UISprite fingerIcon;
        private TweenPosition tweenPosition;
        /// <summary>
        /// Counts finished tween plays since the last ShowFor; reaching 3 hides the root.
        /// </summary>
        private int playCount;
        protected GameObject root;

        public SwipeDialog(GameObject parent)
        {
            root = Factory.CreateWidget("Prefabs/UITheme/Dialogs/SwipeDialog", parent);
            fingerIcon = root.transform.SeekChild("Finger").GetComponent<UISprite>();
            fingerIcon.gameObject.SetActive(false);
            fingerIcon.pivot = UIWidget.Pivot.Bottom;

            tweenPosition = fingerIcon.GetComponent<TweenPosition>();
            tweenPosition.duration = 0.4f;
            EventDelegate.Add(tweenPosition.onFinished, OnFinished);
        }

        public void ShowFor(UIWidget widget, SwipeMode swipeMode)
        {
            // Temporary markers carry the widget-local swipe points over into the finger's parent
            // space.
            var startMarker = new GameObject("S");
            var endMarker = new GameObject("E");

            var oldPivot = widget.pivot;
            widget.pivot = UIWidget.Pivot.Center;

            Transform tStart = startMarker.transform;
            Transform tEnd = endMarker.transform;

            tStart.Reset(true, true);
            tEnd.Reset(true, true);
            tStart.ResetScale(1f);
            tEnd.ResetScale(1f);

            root.SetActive(true);
            tStart.parent = widget.transform;
            tEnd.parent = widget.transform;

            switch (swipeMode)
            {
                case SwipeMode.Vertical:
                    // With the pivot at Top, the widget's local origin is its top centre, so the
                    // swipe runs from there down by the widget's height.
                    widget.pivot = UIWidget.Pivot.Top;
                    tStart.localPosition = Vector3.zero;
                    tEnd.localPosition = new Vector3(0, -widget.height, 0);
                    break;
                case SwipeMode.Horizental:
                    // A Left pivot puts the origin at the middle of the left edge, so the swipe
                    // runs right by the widget's width.
                    widget.pivot = UIWidget.Pivot.Left;
                    tStart.localPosition = Vector3.zero;
                    tEnd.localPosition = new Vector3(widget.width, 0, 0);
                    break;
            }

            // Reparenting keeps each marker's world position, so its localPosition now reads in
            // the finger's parent space.
            tStart.parent = fingerIcon.transform.parent;
            tEnd.parent = fingerIcon.transform.parent;

            fingerIcon.transform.localPosition = tStart.localPosition;
            fingerIcon.gameObject.SetActive(true);

            tweenPosition.from = tStart.localPosition;
            tweenPosition.to = tEnd.localPosition;
            // from and to hold Vector3 copies, so the markers can be destroyed right away.
            UnityEngine.Object.Destroy(startMarker);
            UnityEngine.Object.Destroy(endMarker);

            playCount = 0;
            tweenPosition.StartCoroutine(StartSwiping());

            // The widget gets its original pivot back once the points are captured.
            widget.pivot = oldPivot;
        }

        private void OnFinished()
        {
            playCount++;
            // Plays 1 and 2 each start another cycle; the third finish sets playCount to 3 and
            // hides the root.
            if (playCount < 3)
                tweenPosition.StartCoroutine(StartSwiping());
            else
                Visible = false;
        }

        /// <summary>
        /// Each cycle is a 0.2 s pause, a jump back to the start, a 0.4 s pause and then the 0.4 s
        /// tween, about one second per swipe.
        /// </summary>
        private IEnumerator StartSwiping()
        {
            yield return new WaitForSeconds(0.2f);
            tweenPosition.ResetToBeginning();

            yield return new WaitForSeconds(0.4f);
            tweenPosition.PlayForward();
        }

        public bool Visible
        {
            get
            {
                return root.activeSelf;
            }
            set
            {
                if (root.activeSelf == value)
                    return;

                root.SetActive(value);
            }
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(root);
        }

    }
}
