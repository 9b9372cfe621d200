// Stand-in for UnityEngine.SceneManagement (the active scene handle), written from the mod's calls.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int handle { get; set; }
        public string name { get; set; }

        // Where DontDestroyOnLoad moves persistent roots, as in Unity.
        public static Scene DontDestroyOnLoadScene => new Scene { handle = -1, name = "DontDestroyOnLoad" };

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        private static Scene _active = new Scene { handle = 1, name = "Scene 1" };

        public static Scene GetActiveScene() => _active;

        // Called by EngineLoop.LoadScene: each level change is a new scene handle.
        public static void NextScene()
        {
            int h = _active.handle + 1;
            _active = new Scene { handle = h, name = "Scene " + h };
        }
    }
}
