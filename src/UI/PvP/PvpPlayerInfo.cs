/*
 * Fills a PvP player row: Init writes the name as a literal, not a localization key, and the
 * trophy count formatted as an integer.
 */
namespace MELROREN.UI.PvP
{
    using IXBERO.Localization;
    using UnityEngine;
    using UnityEngine.UI;

    public class PvpPlayerInfo : MonoBehaviour
    {
        [SerializeField] private Text nameField;

        [SerializeField] private Text trophyCountField;

        public void Init(string name, int trophyCount)
        {
            this.nameField.SetOriginalText(IXBERO.Localization.Localization.Literal(name));
            this.trophyCountField.SetOriginalText(IXBERO.Localization.Localization.Integer(trophyCount));
        }
    }
}
