using System.Collections.Generic;

namespace StorageHelpers
{
    /// <summary>
    /// An object kept in storage as a dictionary of its own.
    /// </summary>
    public interface IDictionaryStored
    {
        void Deserialize(Dictionary<string, object> storage);

        Dictionary<string, object> Serialize();
    }
}
