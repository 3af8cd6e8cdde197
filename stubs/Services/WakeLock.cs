// Stand-in for the wake-lock device plugin's component: there is no screen to keep awake here, so
// it only holds whether the lock is asked for.
using UnityEngine;

public class WakeLock : MonoBehaviour
{
    /// <summary>True while the screen is kept from sleeping.</summary>
    public bool IsLockEnabled { get; private set; }

    public void SetLockEnabled(bool lockEnabled)
    {
        IsLockEnabled = lockEnabled;
    }
}
