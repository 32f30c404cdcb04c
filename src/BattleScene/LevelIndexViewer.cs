/*
 * Writes the active scene's name into this object's UILabel, then hides it; Awake caches the label
 * so Start can use it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BattleScene
{
    public class LevelIndexViewer : MonoBehaviour
    {
        UILabel _uiLabel;

        private void Awake()
        {
            this._uiLabel = GetComponent<UILabel>();
        }

        private void Start()
        {
            this._uiLabel.text = SceneManager.GetActiveScene().name;
            this._uiLabel.gameObject.SetActive(false);
        }
    }
}
