/*
 * Shows the app version from BuildInfo in this object's label at start.
 */
using UnityEngine;
using LeopotamGroup.Common;

namespace MainScreen
{
    public class GameVersion : MonoBehaviour
    {
        private UILabel _label;
        private void Awake()
        {
            _label = GetComponent<UILabel>();
        }

        private void Start()
        {
            _label.text = BuildInfo.Instance.AppVersion;
        }
    }
}
