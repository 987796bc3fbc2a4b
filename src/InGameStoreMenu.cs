/*
 * In-game store that restarts or quits the run, buys coin packs through the store service, and
 * buys lives with coins. Button states follow the inventories reactively: restart needs at least
 * one life, and life purchases need enough combined stored and temporary coins.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class InGameStoreMenu : Menu<InGameStoreMenu> 
{
	[Header("Actions buttons")]
	[SerializeField]
	private Button restartButton;

	[SerializeField]
	private Button quitToMainMenuButton;

	[Header("Purchase with Real Money")]
	[SerializeField]
	private Button buy1000CoinsWithRealMoneyButton;

	[SerializeField]
	private Button buy3000CoinsWithRealMoneyButton;

	[SerializeField]
	private Button buy5000CoinsWithRealMoneyButton;

	[Header("Purchase with coin")]
	[SerializeField]
	private Button buy1LifeWithCoinButton;

	[SerializeField]
	private Button buy3LifeWithCoinButton;

	private Inventory inventory;
	private TemporaryInventory temporaryInventory;
	
	private void Start()
	{
		inventory = Dependency.GetInventory();
		temporaryInventory = Player.instance.temporaryInventory;
		
		// Set once up front, then kept current by the life stream, whose subscription AddTo ends
		// when this menu's GameObject is destroyed.
		restartButton.interactable = inventory.life > 0;
		inventory.LifeAsObservable()
			.Subscribe(lifesLeft => 
		{
			restartButton.interactable = lifesLeft > 0;
		})
			.AddTo(this);
		
		restartButton.onClick.AddListener(GameManager.instance.Restart);
		quitToMainMenuButton.onClick.AddListener(GameManager.instance.QuitToMainMenu);

		BindPurchaseButtons();
	}

	private void UpdateBuyLifeWithCoinsButton()
	{
		// Prices are checked against both pools together, e.g. 120 stored plus 40 temporary is
		// 160, enough for one life at 150 but not three at 400.
		var inventoryCoins = inventory.money + temporaryInventory.money;
		buy1LifeWithCoinButton.interactable = inventoryCoins >= 150;
		buy3LifeWithCoinButton.interactable = inventoryCoins >= 400;
	}

	private void BindPurchaseButtons()
	{
		IStore store = Dependency.GetStore();

		UpdateBuyLifeWithCoinsButton();
		// A change on either money stream reruns the check, so both life buttons refresh whichever
		// pool changed.
		inventory.MoneyAsObservable().Merge(temporaryInventory.MoneyAsObservable())
			.Subscribe( _ => UpdateBuyLifeWithCoinsButton())
				.AddTo(this);

		buy1000CoinsWithRealMoneyButton.onClick.AddListener(store.BuyMoneyPack1000);
		buy3000CoinsWithRealMoneyButton.onClick.AddListener(store.BuyMoneyPack3000);
		buy5000CoinsWithRealMoneyButton.onClick.AddListener(store.BuyMoneyPack5000);

		buy1LifeWithCoinButton.onClick.AddListener(() => store.BuyLifeWithCoins(1, 150));
		buy3LifeWithCoinButton.onClick.AddListener(() => store.BuyLifeWithCoins(3, 400));
	}

	public static void Show()
	{
		Open();
	}
}
