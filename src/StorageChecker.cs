/*
 * Warns the player about storage problems. On Start it checks free disk space once and shows a
 * low-space alert if the space is below the threshold. It then starts a coroutine that polls the
 * storage layer's warning flag. On a directory-permission or disk-full warning, the coroutine
 * shows an alert, and hiding that alert quits the application.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleDiskUtils;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using IXBERO.Storage;
using UnityEngine;

public class StorageChecker : MonoBehaviour
{
    [SerializeField]
    private float checkIntervalSeconds = 2.0f;

    [SerializeField]
    private int warningThresholdMB = 10;

    /// <summary>
    /// This flag is static, so once a check has passed or its alert has been shown, later instances
    /// in the same session skip the disk query.
    /// </summary>
    private static bool _hasCheckedAvailableSize = false;

    private void Start()
    {
        CheckAvailableStorage();
        StartCoroutine(CheckWasAbleToWriteRoutine());
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    private IEnumerator CheckWasAbleToWriteRoutine()
    {
        while (true)
        {
            // The wait comes first, so the first poll happens one interval after Start, which is
            // two seconds by default.
            yield return new WaitForSeconds(checkIntervalSeconds);

            if (Storage.StorageWarning == StorageWarning.CreateDirectoryUnauthorizedException
                || Storage.StorageWarning == StorageWarning.DiskFull)
            {
                AlertController ac = AlertController.Instance;

                if (ac != null)
                {
                    ac.Show<GenericAlert>(delegate(GenericAlert alert)
                        {
                            alert.LookLikeOkAlert(Localization.Key("disk_full_msg"));

                            alert.RemoveAllButtons();

                            alert.AddButton(new GenericAlert.ButtonInfo(GenericAlert.ButtonType.Default, null, Localization.Key("confirm_exit.title"), null, true, null));

                            // However the alert is hidden, the application quits.
                            alert.HiddenEvent += delegate(Alert a)
                            {
                                Application.Quit();
                            };
                        });
                    // One alert is enough: the app quits once it is hidden.
                    yield break;
                }
            }
        }
    }

    private void CheckAvailableStorage()
    {
        if (!_hasCheckedAvailableSize)
        {
            int availableSpaceMB = DiskUtils.CheckAvailableSpace();

            Debug.LogFormat("[StorageChecker] Available storage size: {0}MB.", availableSpaceMB.ToString());

            // Example: with the default threshold of 10, 9 MB free triggers the alert and 10 MB
            // does not.
            if (availableSpaceMB < warningThresholdMB)
            {
                Debug.LogErrorFormat("[StorageChecker] Available storage is getting to low: {0}MB.", availableSpaceMB.ToString());

                AlertController ac = AlertController.Instance;

                if (ac != null)
                {
                    ac.Show<GenericAlert>(delegate (GenericAlert alert)
                    {
                        alert.LookLikeOkAlert(Localization.Key("low_disk_space"));
                    });

                    // The flag is set only when the alert could be shown; with no AlertController
                    // it stays false and the next instance checks again.
                    _hasCheckedAvailableSize = true;
                }
            }
            else
            {
                _hasCheckedAvailableSize = true;
            }
        }
    }
}
