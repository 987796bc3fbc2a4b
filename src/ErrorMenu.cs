/*
 * Shows an error message in a menu: Show calls the inherited Open first, then writes the message
 * into the instance's text, and the close button calls Close.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ErrorMenu : Menu<ErrorMenu>
{
    [SerializeField] private TextMeshProUGUI errorMessageText;
    [SerializeField] private Button closeButton;

    void Start()
    {
        closeButton.onClick.AddListener(Close);
    }

    public static void Show(string errorMessage)
    {
        Open();
        instance.errorMessageText.text = errorMessage;
    }
}
