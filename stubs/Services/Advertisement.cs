// Stand-in for the video-ad network's plugin: there is no ad network here, so no video is ever ready.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool IsReady()
        {
            return false;
        }
    }
}
