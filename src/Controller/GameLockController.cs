/*
 * Decides whether this install is locked, using lock dates per version from GameProperties. A
 * version is locked once the current UTC time reaches its lock date. Locked versions are cached
 * and saved, and a cached lock holds only while the properties still list that version.
 */
using System;
using System.Collections.Generic;
using MELROREN.Properties;
using MELROREN.StorageHelpers;

namespace MELROREN.Controller
{
    public class GameLockController : IController
    {
        private const string LockedVersionsKey = "LockedVersions";

        private GameProperties _properties;
        private List<string> _lockedVersions;

        public GameLockController(Dictionary<string, object> storage)
        {
            Deserialize(storage);

            _properties = new GameProperties();
        }

        public void Delete() { }

        /// <summary>
        /// Checks the version string fixed in the code.
        /// </summary>
        public bool IsInstallLocked()
        {
            return IsInstallLocked("1.3.9");
        }

        /// <summary>
        /// Checks if the version is lockable, and if so adds it to the locked versions.
        /// </summary>
        /// <param name="version">version string e.g. 1.2.3</param>
        public bool IsInstallLocked(string version)
        {
            // Removing a version from the properties releases a cached lock, even after its date
            // has passed.
            if (_lockedVersions.Contains(version) && StillInProperties(version))
            {
                return true;
            }

            // Example: with a lock date at noon UTC, a check at 12:00:00 or later locks the
            // version and caches it; a check at 11:59 does not.
            if (ShouldLock(version, DateTime.UtcNow))
            {
                // Adding happens only here and only for versions not already cached as valid, so
                // this path adds no duplicates.
                _lockedVersions.Add(version);
                return true;
            }

            return false;
        }

        private bool ShouldLock(string version, DateTime atUTCTime)
        {
            var lockDates = _properties.VersionLockDates();

            if (!lockDates.ContainsKey(version))
            {
                // version is not lockable
                return false;
            }

            DateTime lockDate = lockDates[version];

            // The boundary is inclusive: a check exactly at the lock date locks.
            return atUTCTime >= lockDate;
        }

        /// <summary>
        /// Checks if cached lock is still intended to be locked.
        /// </summary>
        private bool StillInProperties(string version)
        {
            return _properties.VersionLockDates().ContainsKey(version);
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            _lockedVersions = SubList<string>.DeserializeOrCreateList(storage, LockedVersionsKey);
        }

        /// <summary>
        /// Only the cached list is saved; lock dates always come from GameProperties.
        /// </summary>
        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, LockedVersionsKey, SubList<string>.ToStorage(_lockedVersions));
            return storage;
        }
    }
}
