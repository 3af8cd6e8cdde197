/*
 * Splash screen entry point; it ignores the scene data on load.
 */
namespace MELROREN.SceneLoading
{
    public class SplashScreenEntryPoint : SceneEntryPoint
    {
        public override void OnSceneLoaded(ISceneData data)
        {
        }
    }
}
