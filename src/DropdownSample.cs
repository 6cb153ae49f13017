/*
 * Shows both dropdowns' selected indices in a text label when the button handler runs, or an error
 * message when the placeholder dropdown has nothing selected.
 */
using TMPro;
using UnityEngine;

public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField]
    private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown is checked, and -1 there counts as no selection.
        if (dropdownWithPlaceholder.value > -1)
            text.text = "Selected values:\n" + dropdownWithoutPlaceholder.value.ToString() + " - " + dropdownWithPlaceholder.value.ToString();
        else
            text.text = "Error: Please make a selection";
    }
}
