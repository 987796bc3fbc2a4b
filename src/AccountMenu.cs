/*
 * Account screen with a Facebook connect button and a close button.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountMenu : SimpleMenu<AccountMenu> {

    [SerializeField]
    private Button connectWithFacebookButton = default;
    [SerializeField]
    private Button closeButton = default;

}
