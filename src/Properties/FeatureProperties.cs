/*
 * Reads feature flags under "features"; a flag counts as on only when its string value is exactly
 * "on".
 */
namespace MELROREN.Properties
{
    public class FeatureProperties : BaseProperties
    {
        public const string CardPackDiscountGroupKey = "cardPackDiscountGroup";

        public FeatureProperties() : base("features")
        {
        }

        public bool IsPvpEnabled
        {
            get
            {
                return IsFeatureEnabled("pvpTab");
            }
        }
        
        public bool IsGlobalFeedEnabled
        {
            get
            {
                // Returns false without reading any property.
                return false;
            }
        }

        private bool IsFeatureEnabled(string key)
        {
            // A missing key gives null, and any value other than "on" (such as "On" or "yes")
            // means off.
            return GetOptionalProperty<string>(key, null) == "on";
        }
    }
}
