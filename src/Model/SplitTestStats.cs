/*
 * Keeps a string-to-string map from each split-test property to the choice made for it, loaded
 * from and saved to a nested dictionary under the Choices key.
 */
using System.Collections.Generic;
using StorageHelpers;

namespace MELROREN.Model
{
    public class SplitTestStats
    {
        const string ChoicesKey = "Choices";

        public SplitTestStats(Dictionary<string, object> storage)
        {
            Deserialize(storage);
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            _choices = SubDictionary.Get<string>(storage, new Dictionary<string, string>(), ChoicesKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();

            SubDictionary.Set(storage, ChoicesKey, _choices);

            return storage;
        }

        public void SetChoice(string property, string choice)
        {
            // Overwrites any earlier choice for the same property.
            _choices[property] = choice;
        }

        Dictionary<string, string> _choices = new Dictionary<string, string>();

        public Dictionary<string, string> ToStringStringDictionary()
        {
            // Returns a copy, so callers that edit it leave the stored choices unchanged.
            return new Dictionary<string, string>(_choices);
        }
    }
}
