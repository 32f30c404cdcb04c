/*
 * Fills an end-of-match dialog that the InfoDialog base loads from a prefab. The constructor looks
 * up the child widgets by name, then sets the win or loss title and text keys, the stars, the
 * score, the elapsed time and the opponent name. On a win, the artefact the player collected is
 * moved into its matching slot in the dialog. Set rebinds the OK button to a caller's method and
 * shows the dialog.
 */
using UnityEngine;
using System.Security.Policy;
using BattleScene;
using Data;
using GamePlay;
using NGUIExtensions;
using UI;
using Universal.Common;
using Universal.Patterns;

namespace UI.Dialogs
{
    public  class EndOfMatchDialog : InfoDialog
    {
        
        private UIButton _okButton;
        private UILabel  _opponentName;
        private UILocalizeRtlSupport _title;
        private Transform _ankhRoot;
        private Transform _scarabRoot;
        private Transform _sacredTabletRoot;
        
        private Transform _stars;
        private UILabel _elapsedTime;

        private UILabel _matchScoreValue;
        
        /// <summary>
        /// Used for the defeat title and for any negative score.
        /// </summary>
        private readonly Color _loseColor = new Color(0.96f, 0.2f, 0.043f, 1);

        public EndOfMatchDialog(bool isWinner, float elapsedSeconds, string prefabPath) : base(prefabPath)
        {
            _okButton = RootGO.transform.SeekChild("OkButton").GetComponent<UIButton>();
            _opponentName = RootGO.transform.SeekChild("OpponentName").GetComponent<UILabel>();
            _title = RootGO.transform.SeekChild("Title").GetComponent<UILocalizeRtlSupport>();
            // The stars are the title's first child and are shown only to a winner.
            _stars = _title.transform.GetChild(0);
            _ankhRoot = RootGO.transform.SeekChild("AnkhRoot");
            _scarabRoot = RootGO.transform.SeekChild("ScarabRoot");
            _sacredTabletRoot = RootGO.transform.SeekChild("SacredTabletRoot");
            _elapsedTime = RootGO.transform.SeekChild("ElapsedTime").GetComponent<UILabel>();
            // Falls back to "None" when no Match exists.
            _opponentName.text = Match.IsInstanceCreated() ? Match.Instance.OpponentName : "None";
            _matchScoreValue = RootGO.transform.SeekChild("MatchScoreValue").GetComponent<UILabel>();
            
            // Winning after 120 s gives (31 − 2) / 3 ≈ 9.67; losing after 600 s gives −(31 − 10) /
            // 3 = −7.00. Beyond 1860 s the bracket turns negative, so even a win scores below zero
            // and takes the lose color.
            MatchScore = (isWinner ? 1 : -1) * (31 - elapsedSeconds / 60) / 3;
            
            _stars.gameObject.SetActive(isWinner);
            if(!isWinner)
            {
                _title.GetComponent<UILabel>().color = _loseColor;
                TextLocalize._key = "ui.endofmatch.defeat.text";
                _title._key = "ui.endofmatch.defeat.title";
            }
            else
            {
                TextLocalize._key = "ui.endofmatch.victory.text";
                _title._key = "ui.endofmatch.victory.title";
            }
            SetElapsedTime(elapsedSeconds);

            // Runs only on a win. The name checks run in sequence, so a name containing several
            // artefact names ends up under the last matching root. The artefact then takes the
            // title's layer so it is drawn with the dialog.
            if (TiledObjects.Props.Artefact.Collected != null && isWinner)
            {
                TiledObjects.Props.Artefact.Collected.gameObject.SetActive(true);
                
                if (TiledObjects.Props.Artefact.Collected.name.Contains(ItemsCollection.Ankh.Name))
                {
                    TiledObjects.Props.Artefact.Collected.transform.parent = _ankhRoot;
                }
                
                if (TiledObjects.Props.Artefact.Collected.name.Contains(ItemsCollection.Scarab.Name))
                {
                    TiledObjects.Props.Artefact.Collected.transform.parent = _scarabRoot;
                }
                
                if (TiledObjects.Props.Artefact.Collected.name.Contains(ItemsCollection.SacredTablet.Name))
                {
                    TiledObjects.Props.Artefact.Collected.transform.parent = _sacredTabletRoot;
                }

                 TiledObjects.Props.Artefact.Collected.transform.Reset(); 
                 TiledObjects.Props.Artefact.Collected.gameObject.SetLayerRecursively(_title.gameObject.layer); 

            }
        }

        /// <summary>
        /// Builds a zero-padded mm:ss string: 125.7 s gives minutes 2 and sec 5, shown as "02:05".
        /// Fractions are truncated, and minutes above 99 take three digits.
        /// </summary>
        public void SetElapsedTime(float seconds)
        {
            int minutes = (int) (seconds / 60);
            int sec = ((int) seconds - minutes * 60);
            string minString = (minutes < 10 ?  "0" : string.Empty) + minutes.ToString();
            string secString = (sec < 10 ?  "0" : string.Empty) + sec.ToString();
            _elapsedTime.text = minString + ":" + secString;
        }

        public UIButton OkButton
        {
            get { return _okButton; }
        }

        public bool IsButtonsEnabled
        {
            get { return _okButton.isEnabled; }
            set { _okButton.isEnabled = value; }
        }

        public bool IsButtonsVisible
        {
            get { return _okButton.gameObject.activeSelf; }
            set { _okButton.gameObject.SetActive(value); }
        }

        /// <summary>
        /// The value lives only as label text, so the getter returns it rounded by the "f2" format
        /// and parsed back with the current culture. Negative values take the lose color, others
        /// the elapsed-time label's color.
        /// </summary>
        public float MatchScore
        {
            get { return float.Parse(_matchScoreValue.text); }
            set { _matchScoreValue.text = value.ToString("f2");
                _matchScoreValue.color = value < 0 ? _loseColor : _elapsedTime.color;
            }
        }
        
        /// <summary>
        /// Old handlers are cleared before adding, so only okMethod runs; receiver is set as the
        /// delegate's target.
        /// </summary>
        public void Set(string keyName, MonoBehaviour receiver, EventDelegate.Callback okMethod)
        {
            TextLocalize._key = keyName;
            Visible = true;
            IsButtonsEnabled = true;
            OkButton.onClick.Clear();
            
            EventDelegate okDelegate = new EventDelegate(okMethod);
            okDelegate.target = receiver;
            OkButton.onClick.Add(okDelegate);
        }
    }
}
