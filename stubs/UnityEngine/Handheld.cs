// Stand-in for Unity's UnityEngine.Handheld: a full-screen movie is only logged.
namespace UnityEngine
{
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path)
        {
            Debug.Log("Full-screen movie: " + path);
            return true;
        }
    }
}
