/*
 * Game over screen offering reload, return home, or continuing by watching an ad or paying coins.
 * Button availability is computed once in Start from the injected inventories, and payment draws
 * first from temporary money, then from the stored inventory.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using Zenject;

public class GameoverMenu : SimpleMenu<GameoverMenu>
{
	[Title("Left Actions")]
	[SerializeField]
	private Button reloadButton;

	[SerializeField]
	private Button homeButton;

	[Title("Continue Actions")]
	[SerializeField]
	private Button continueWithAdsButton;

	[SerializeField]
	private Button continueWithMoneyButton;

	[Inject]
	private Inventory inventory;

	[Inject]
	private TemporaryInventory temporaryInventory;

	[Inject]
	private IAdsManager adsManager;
	
	[Title("Prices")]
	[SerializeField]
	private int continueWithMoneyPrice = 230;
	
	private void Start()
	{
		// Both money pools count toward the price, e.g. 100 temporary plus 150 stored is 250,
		// which enables the button at the default 230.
		continueWithMoneyButton.interactable = (inventory.money + temporaryInventory.money >= continueWithMoneyPrice);
		continueWithMoneyButton.onClick.AddListener(ContinueWithMoney);
		continueWithAdsButton.onClick.AddListener(adsManager.RequestRewindTurn);

		reloadButton.interactable = (inventory.life > 0);
		reloadButton.onClick.AddListener(GameManager.instance.Restart);

		homeButton.onClick.AddListener(GameManager.instance.QuitToMainMenu);
	}

	private void ContinueWithMoney()
	{
		// Worked case: temporary 100 minus price 230 gives -130, so 130 is taken from inventory
		// and temporary is reset to 0.
		temporaryInventory.money -= continueWithMoneyPrice;

		//If temporaryInventory doesn't has enough money to pay, get extra money from inventory
		if (temporaryInventory.money < 0)
		{
			inventory.money -= Mathf.Abs(temporaryInventory.money);

			temporaryInventory.money = 0;
		}

		Close();
		GameManager.instance.UndoLastTurn();
	}
}
