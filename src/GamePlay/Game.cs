/*
 * Holds play state shared across the game: the static play mode, the active unit, and the current
 * level, which is found in the scene when first asked for.
 */
using TiledObjects.MovingObjects;
using UnityEngine.SceneManagement;
using Universal.Patterns;

namespace GamePlay
{
    public class Game : SingletonBehaviour<Game>
    {
        public enum Mode
        {
            Offline,
            Online,
            BotFight
        }

        Level _currentLevel;

        /// <summary>
        /// Static, so it survives scene loads and can be read before any Game exists.
        /// </summary>
        public static Mode PlayMode { get; set; }

        public Unit ActiveUnit { get; set; }

        public Level CurrentLevel
        {
            get
            {
                // Searches the scene only when no level is cached. Unity compares a destroyed
                // object equal to null, so a new scene's level is found again.
                if (_currentLevel == null)
                {
                    _currentLevel = FindObjectOfType<Level>();
                }
                return _currentLevel;
            }
        }

        public static void BackToMainScreen()
        {
            SceneManager.LoadScene(Scenes.MainMenu);
        }
    }
}
