/*
 * PvP scene entry point; it keeps a scene controller reference and ignores the scene data on load.
 */
using MELROREN.Tutorial;
using MELROREN.UI;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.SceneLoading
{
    public class PvpSceneEntryPoint : SceneEntryPoint
    {
        [SerializeField]
        private PvpSceneController sceneController;

        public override void OnSceneLoaded(ISceneData data)
        {
        }
    }
}
