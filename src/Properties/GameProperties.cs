/*
 * Turns the "versionLockDates" list into a map from version string to lock time in UTC. Entries
 * whose date fails to parse are logged and left out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MELROREN.Properties {
    public class GameProperties : BaseProperties {
        public GameProperties () : base ("game")
        {
        }

        public Dictionary<string, DateTime> VersionLockDates()
        {
            Dictionary<string, DateTime> lockDates = new Dictionary<string, DateTime>();
            List<string> lowLevelLockDates = this.GetProperty<List<string>>("versionLockDates", new List<string>());
            // The list alternates version, date, version, date. It must have an even length, or
            // reading index i + 1 on the last pass throws.
            for (int i = 0; i < lowLevelLockDates.Count; i += 2)
            {
                string version = lowLevelLockDates[i];
                string dateString = lowLevelLockDates[i + 1];
                DateTime date;
                // Dates use day/month/year followed by hour:minute; they are read as UTC and kept
                // in UTC.
                if (!DateTime.TryParseExact(dateString, "dd/MM/yyyy H:mm", CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, 
                    out date))
                {
                    UnityEngine.Debug.LogErrorFormat (
                        "[GameProperties] Unable to parse a lock date: \"{0}\". Ignoring lock date for version {1}.", 
                        dateString, version);
                    continue;
                }
                // Dictionary.Add throws if the same version appears twice.
                lockDates.Add(version, date);
            }
            
            return lockDates;
        }
    }
}
