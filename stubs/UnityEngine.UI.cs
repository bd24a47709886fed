// Stands in for the Unity engine's events, UI and scene loading, which are not rebuilt here:
// only the members that the magazine's scripts and the example call.
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }
}

namespace UnityEngine.U2D
{
    /// <summary>Sprites packed together; GetSprite hands out a copy, or null for a name it lacks.</summary>
    public class SpriteAtlas : Object
    {
        private readonly Sprite[] packed;
        public SpriteAtlas(params Sprite[] sprites) => packed = sprites;

        public Sprite GetSprite(string name) =>
            System.Array.Exists(packed, sprite => sprite.name == name) ? new Sprite { name = name } : null;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>Destroys every object of the scene that is open, then opens the named one.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject obj in Engine.objects.ToArray())
                Object.Destroy(obj);
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
