/*
 * On a button click, shows both dropdowns' selected indices. Only the placeholder dropdown is
 * checked, and a value below zero there gives the error text instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class DropdownSample : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        text.text = dropdownWithPlaceholder.value > -1 ?
            "Selected values:\n"
            + dropdownWithoutPlaceholder.value.ToString()
            + " - " + dropdownWithPlaceholder.value.ToString()
            : "Error: Please make a selection";
    }
}
