/*
 * Writes one property's name and value into two text fields through TextLocalizer.SetOriginalText.
 */
#region

using IXBERO.Localization;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace MELROREN.UI
{
public class CardPropertyPresenter : MonoBehaviour
{
    [SerializeField]
    private Text nameField = null;

    [SerializeField]
    private Text valueField = null;

    public void Init(Localization.RawString name, Localization.RawString value)
    {
        TextLocalizer.SetOriginalText(nameField, name);
        TextLocalizer.SetOriginalText(valueField, value);
    }
}
}
