// Stand-in for Unity's SceneManager: the load happens at the end of the frame (or at the start of the next frame when
// asked between frames): objects not kept with DontDestroyOnLoad are destroyed, then the builder the host registered runs.
// "X" and "path/X" name the same scene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Host.RequestScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Host.RequestScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene(Host.sceneName); }
    }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }
}
