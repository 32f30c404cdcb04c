using Data;
using UnityEngine;

namespace PlayerInfo
{
    // The frame around the character in the middle of the player-info screen: its preview button, and the lock shown while the player does not own it.
    public class UIFrame : MonoBehaviour
    {
        public UIButton PreviewButton;
        public UIButton Lock;

        UnitItem _characterData;

        public UnitItem CharacterData
        {
            get { return _characterData; }
            set
            {
                _characterData = value;
                IsLocked = !PlayerProfile.Current.Units.Contains(value.ID_INT);
            }
        }

        public bool IsLocked
        {
            get { return Lock.gameObject.activeSelf; }
            set { Lock.gameObject.SetActive(value); }
        }
    }
}
