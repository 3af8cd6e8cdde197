/*
 * Exposes the balance data version from the "definition" property "lastmodified", with "0" as the
 * fallback.
 */
namespace MELROREN.Properties
{
    public class DefinitionProperties : BaseProperties
    {
        public DefinitionProperties () : base ("definition")
        {
        }

        public string BalanceVersion {
            get {
                return this.GetProperty<string> ("lastmodified", "0");
            }
        }
    }
}
