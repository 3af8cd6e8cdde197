/*
 * Saves game data into a temporary folder, then on Linux makes the next save fail as it would on a
 * full disk. It checks that a disk-full warning is raised while the earlier save still loads. The
 * folder is created for each test instance and deleted afterwards with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXBERO.Storage;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StorageTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "storage-tests-" + Guid.NewGuid().ToString("N"));

        public StorageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void AFullDiskIsReportedAndKeepsThePreviousSave()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = Path.Combine(_folder, "data");
            Storage.Save(StorageLifecycle.Game, new Dictionary<string, object> { { "Coins", 5 } });

            if (OperatingSystem.IsLinux())
            {
                // The next write goes to a temporary file first; pointing it at /dev/full fills the disk.
                File.CreateSymbolicLink(Path.Combine(_folder, "data", "Storage", "Game.json.tmp"), "/dev/full");
                Storage.Save(StorageLifecycle.Game, new Dictionary<string, object> { { "Coins", 6 } });
                Assert.Equal(StorageWarning.DiskFull, Storage.StorageWarning);
                // The earlier value of 5 comes back, read as a long.
                Assert.Equal(5L, Storage.Load(StorageLifecycle.Game)["Coins"]);
            }
        }
    }
}
