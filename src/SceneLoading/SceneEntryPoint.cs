/*
 * Base for scene components that receive data when their scene loads.
 */
using UnityEngine;

namespace MELROREN.SceneLoading
{
    public abstract class SceneEntryPoint : MonoBehaviour
    {
        public abstract void OnSceneLoaded(ISceneData data);
    }
}
