// Stand-in for the Unity engine: scene loading is recorded, and the HUD widgets hold their values.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Scene activeScene;

        public static void LoadScene(string sceneName) => activeScene.name = sceneName;
        public static Scene GetActiveScene() => activeScene;
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        private float current;
        public float maxValue = 1f;
        public float value { get => current; set => current = Mathf.Clamp(value, 0f, maxValue); }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
