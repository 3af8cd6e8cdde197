/*
 * Reads default price points from "default" entries written as "key = value" strings and returns
 * them as a dictionary of trimmed keys and values.
 */
using System.Collections.Generic;

namespace MELROREN.Properties
{
    public class PricepointsProperties : BaseProperties
    {
        public PricepointsProperties() : base ("pricepoints")
        {
        }

        public Dictionary<string, string> DefaultPricepoints
        {
            get
            {
                Dictionary<string, string> returnValue = new Dictionary<string, string>();
                List<string> lowLevelDefault = this.DefaultPricepointsList;
                foreach (string defaultPricepoint in lowLevelDefault)
                {
                    // Splitting on '=' and dropping empty pieces must leave exactly two parts. "a
                    // = b" gives "a" and "b". An entry with a second '=' or a missing side is
                    // logged and skipped.
                    string[] split = defaultPricepoint.Split(new char[] { '=' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (split.Length != 2)
                    {
                        UnityEngine.Debug.LogErrorFormat("[PricepointsProperties] Found unparseable pricepoint property: {0}", defaultPricepoint);
                        continue;
                    }
                    // Dictionary.Add throws if two entries share the same trimmed key.
                    returnValue.Add(split[0].Trim(), split[1].Trim());
                }
                return returnValue;
            }
        }

        private List<string> DefaultPricepointsList
        {
            get
            {
                return this.GetProperty<List<string>>("default", new List<string>());
            }
        }
    }
}
