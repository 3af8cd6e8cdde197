using System;
using System.Collections.Generic;
using System.IO;
using IXBERO.Storage;
using StorageHelpers;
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
        public void StoredNumbersAreConvertedToTheTypeAskedForAndOtherKindsGiveTheDefault()
        {
            var storage = Storage.StringToDict("{\"Level\":7,\"Minutes\":2.5,\"Name\":\"x\",\"Deck\":[1,2],\"Bought\":{\"Gold\":3}}");

            Assert.Equal(7, DictionaryField.Get(storage, 0, "Level"));
            Assert.Equal(7L, DictionaryField.Get(storage, 0L, "Level"));
            Assert.Equal(7f, DictionaryField.Get(storage, 0f, "Level"));
            Assert.Equal(2.5f, DictionaryField.Get(storage, float.NaN, "Minutes"));
            Assert.Equal(-1, DictionaryField.Get(storage, -1, "Missing"));
            Assert.Equal(-1, DictionaryField.Get(storage, -1, "Name"));
            Assert.False(DictionaryField.Get(storage, false, "Level"));
            Assert.Equal(new List<int> { 1, 2 }, SubList<int>.DeserializeOrCreateList(storage, "Deck"));
            Assert.Equal(3, SubDictionary.Get(storage, new Dictionary<string, int>(), "Bought")["Gold"]);
        }

        [Fact]
        public void OnlyStorableValuesVerifyAndSetRefusesTheOthers()
        {
            Assert.True(Storage.VerifyType(new Dictionary<string, object> { { "a", new List<object> { 1, 2.5f, "s", null, false } } }));
            Assert.False(Storage.VerifyType(new object()));
            Assert.False(Storage.VerifyType(DateTime.UtcNow));
            Assert.False(Storage.VerifyType(new List<string> { "a" }));
            Assert.False(Storage.VerifyType(new List<object> { 1, new object() }));
            Assert.False(Storage.VerifyType(new Dictionary<string, object> { { "ok", 1 }, { "bad", new Dictionary<string, int>() } }));

            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, "When", DateTime.UtcNow);
            Assert.False(storage.ContainsKey("When"));
        }

        [Fact]
        public void WriteProblemsAreReportedAndKeepThePreviousSave()
        {
            EngineLoop.Reset();
            string blocker = Path.Combine(_folder, "a-file");
            File.WriteAllText(blocker, "");
            Application.persistentDataPath = Path.Combine(blocker, "data");
            Storage.Save(StorageLifecycle.Game, new Dictionary<string, object>());
            Assert.Equal(StorageWarning.CreateDirectoryUnauthorizedException, Storage.StorageWarning);

            Application.persistentDataPath = Path.Combine(_folder, "data");
            Storage.Save(StorageLifecycle.Game, new Dictionary<string, object> { { "Coins", 5 } });
            Assert.Equal(StorageWarning.None, Storage.StorageWarning);

            if (OperatingSystem.IsLinux())
            {
                // The next write goes to a temporary file first; pointing it at /dev/full fills the disk.
                File.CreateSymbolicLink(Path.Combine(_folder, "data", "Storage", "Game.json.tmp"), "/dev/full");
                Storage.Save(StorageLifecycle.Game, new Dictionary<string, object> { { "Coins", 6 } });
                Assert.Equal(StorageWarning.DiskFull, Storage.StorageWarning);
                Assert.Equal(5L, Storage.Load(StorageLifecycle.Game)["Coins"]);
            }
        }
    }
}
