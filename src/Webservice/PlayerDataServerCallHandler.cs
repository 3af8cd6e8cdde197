using MELROREN.Controller;
using MELROREN.Webservice;
using UnityEngine;

namespace MELROREN
{
    /// <summary>
    /// Fire-and-forget uploads of the player's data to the game's web service.
    /// </summary>
    public static class PlayerDataServerCallHandler
    {
        /// <summary>
        /// Sends the current GameStats; does nothing without a WebClient, and a failed upload is
        /// only logged.
        /// </summary>
        public static void SendGameStats()
        {
            if (!MonoBehaviourSingleton<WebClient>.IsAvailable || RootController.Instance == null)
                return;

            MonoBehaviourSingleton<WebClient>.Instance.SendPlayerData(
                RootController.Instance.GameStats.ToStringStringDictionary(), result =>
                {
                    if (!result.Success)
                        Debug.LogWarningFormat("Sending game stats failed: {0}", result.Response);
                });
        }
    }
}
