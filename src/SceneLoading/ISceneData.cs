namespace MELROREN.SceneLoading
{
    /// <summary>
    /// Marker of the data a loader hands to the entry points of the scene it loads.
    /// </summary>
    public interface ISceneData
    {
    }
}
