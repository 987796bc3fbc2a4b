/*
 * Offers coin packs and coin-priced lives. Start wires each button to an IStore purchase. It keeps
 * the life buttons enabled only while the inventory holds enough money, rechecking on every money
 * change for as long as this object lives.
 */
using AudioSystem;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Menus.MainMenu
{
    public class YourLifeIsOverMainMenu : Menu<YourLifeIsOverMainMenu>
    {
        
        [Title("Coins Button")]
        [SerializeField] private Button coins1000Button;
        [SerializeField] private Button coins3000Button;
        [SerializeField] private Button coins5000Button;

        [Space] 
        [SerializeField] private Button life1Button;
        [SerializeField] private Button life3Button;

        [Inject] private IStore    store;
        [Inject] private Inventory inventory;
        
        [Title("Prices")]
        [SerializeField] private int price1Life = 200;
        [SerializeField] private int price3Lifes = 400;

        void Start()
        {
            BindButtons();
            UpdateCoinsButton();
            
            inventory.MoneyAsObservable()
                .Subscribe(_ => { UpdateCoinsButton(); })
                .AddTo(this);
        }
        
        private void BindButtons()
        {
             coins1000Button.onClick.AddListener(store.BuyMoneyPack1000); 
             coins3000Button.onClick.AddListener(store.BuyMoneyPack3000); 
             coins5000Button.onClick.AddListener(store.BuyMoneyPack5000);
             
             // The lambdas read the price fields at click time, so the values set on this instance
             // in the inspector are the ones charged.
             life1Button.onClick.AddListener(() => store.BuyLifeWithCoins(1, price1Life));
             life3Button.onClick.AddListener(() => store.BuyLifeWithCoins(3, price3Lifes));
        }

        private void UpdateCoinsButton()
        {
            // With 300 money, the 1-life button (200) is enabled and the 3-life button (400) is
            // disabled. The coin pack buttons are never disabled here.
            life1Button.interactable   = inventory.money >= price1Life;
            life3Button.interactable   = inventory.money >= price3Lifes;
        }


        public static void Show()
        {
            Open();
        }

    }
}
