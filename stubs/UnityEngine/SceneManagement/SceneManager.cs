// Stand-in for the Unity engine (UnityEngine.SceneManagement): the game only names the namespace; the
// one scene is the one the host builds.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
