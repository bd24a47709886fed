/*
 * Gives one shared Navigator, created on first use, that reports the active scene's name and loads
 * scenes by name.
 */
using UnityEngine.SceneManagement;

namespace SelbeRio.Interface.Navigation
{
    /// <summary>Moves between the game's scenes.</summary>
    public class Navigator
    {
        private static Navigator instance;

        public static Navigator getInstance() => instance ?? (instance = new Navigator());

        public string currentScene => SceneManager.GetActiveScene().name;

        public void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);
    }
}
