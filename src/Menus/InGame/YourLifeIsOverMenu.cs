/*
 * Out-of-lives screen shown in game. It sells coin packs, and lives for coins, through the
 * injected store, and keeps the life purchase and reload buttons enabled only while the inventory
 * allows them. Home returns to the main menu.
 */
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Menus.InGame
{
    public class YourLifeIsOverMenu : Menu<YourLifeIsOverMenu>
    {
        [Title("Actions")]
        [SerializeField]
        private Button homeButton = default;
        [SerializeField]
        private Button reloadButton = default;

        [Title("Coins Button")]
        [SerializeField]
        private Button coins1000Button = default;
        [SerializeField]
        private Button coins3000Button = default;
        [SerializeField]
        private Button coins5000Button = default;

        [Title("Prices")]
        [SerializeField]
        private int price1Life = 200;
        [SerializeField]
        private int price3Lifes = 400;

        [Space]
        [SerializeField]
        private Button life1Button = default;
        [SerializeField]
        private Button life3Button = default;

        [Inject]
        private IStore store = default;
        [Inject]
        private Inventory inventory = default;

        void Start()
        {
            BindButtons();
            UpdateCoinsButton();

            // Re-evaluates the life purchase buttons whenever money changes; the subscription ends
            // with this object.
            inventory.MoneyAsObservable()
                .Subscribe(_ =>
                {
                    UpdateCoinsButton();
                })
                .AddTo(this);
        }

        void BindButtons()
        {
            coins1000Button.onClick.AddListener(store.BuyMoneyPack1000);
            coins3000Button.onClick.AddListener(store.BuyMoneyPack3000);
            coins5000Button.onClick.AddListener(store.BuyMoneyPack5000);

            // The lambdas read the price fields at click time, so the inspector values set the
            // coins charged.
            life1Button.onClick.AddListener(() => store.BuyLifeWithCoins(1, price1Life));
            life3Button.onClick.AddListener(() => store.BuyLifeWithCoins(3, price3Lifes));

            // Reload is only allowed with at least one life, and the current value is also applied
            // right away below.
            inventory.LifeAsObservable().Subscribe(lifes =>
            {
                reloadButton.interactable = lifes > 0;
            })
                .AddTo(this);

            reloadButton.interactable = inventory.life > 0;
            // A method group captures GameManager.instance when bound here, whereas the home
            // lambda reads instance on each click.
            reloadButton.onClick.AddListener(GameManager.instance.Restart);

            homeButton.onClick.AddListener(() => GameManager.instance.QuitToMainMenu());
        }

        void UpdateCoinsButton()
        {
            life1Button.interactable = inventory.money >= 200;
            life3Button.interactable = inventory.money >= 400;
        }

        public override void OnBackPressed()
        {
            // Disable System.back
        }

        //--------------
        // STATIC
        //--------------

        public static void Show()
        {
            Menu<YourLifeIsOverMenu>.Open();
        }
    }
}
