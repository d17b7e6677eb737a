using TMPro;
using UnityEngine;

namespace MycoMenuLib;

/// <summary>
/// Puts a mod row's own name back on its label after the stock panel has copied another name
/// over it. LateUpdate runs after that copy has landed.
/// </summary>
internal class OptionLabelOverride : MonoBehaviour
{
    public TMP_Text Label;
    public string DisplayName;

    private void LateUpdate()
    {
        if (Label != null && Label.text != DisplayName)
            Label.text = DisplayName;
    }
}
