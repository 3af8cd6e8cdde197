/*
 * Passes the lock reason from LockedGameSceneData to the view controller; other or null scene data
 * leaves the view unchanged.
 */
using MELROREN.UI;
using UnityEngine;

namespace MELROREN.SceneLoading
{
    public class LockedGameSceneEntryPoint : SceneEntryPoint
    {
        [SerializeField]
        private LockedGameViewController controller;

        public override void OnSceneLoaded(ISceneData data)
        {
            var lgsd = data as LockedGameSceneData;
            if (lgsd != null)
                controller.SetReason(lgsd.Reason);
        }
    }
}
