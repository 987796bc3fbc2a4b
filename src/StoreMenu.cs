/*
 * Wires the store buttons to IStore purchases in Start: one coin-priced life, three money packs
 * and three bullet packs. Only the life button depends on state. It is enabled while money is at
 * least life1Price and is rechecked on every money change for as long as this object lives.
 */
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class StoreMenu : SimpleMenu<StoreMenu>
{
    [Title("Using Coins")]
    [SerializeField]
    private Button item1LifeButton;
    
    [Title("Life packs")]
    [SerializeField] private Button moneyPack1000Button;
    [SerializeField] private Button moneyPack3000Button;
    [SerializeField] private Button moneyPack5000Button;
    
    [Title("Bullet packs")]
    [SerializeField] private Button bulletPack1Button;
    [SerializeField] private Button bulletPack5Button;
    [SerializeField] private Button bulletPack10Button;

    [SerializeField] private int life1Price = 150;

    [Inject] private IStore    store;
    [Inject] private Inventory inventory;
    
    void Start ()
    {
        UpdateButtons();
        
        item1LifeButton.onClick    .AddListener(() => store.BuyLifeWithCoins(1, life1Price)); 

        moneyPack1000Button.onClick.AddListener(store.BuyMoneyPack1000); 
        moneyPack3000Button.onClick.AddListener(store.BuyMoneyPack3000); 
        moneyPack5000Button.onClick.AddListener(store.BuyMoneyPack5000); 

        bulletPack1Button.onClick  .AddListener(store.Buy1Bullets); 
        bulletPack5Button.onClick  .AddListener(store.Buy5Bullets);
        bulletPack10Button.onClick .AddListener(store.Buy10Bullets);

        inventory.MoneyAsObservable()
            .Subscribe(_ => { UpdateButtons(); })
            .AddTo(this);
    }

    private void UpdateButtons()
    {
        // With the default price of 150, 100 money disables the button and 150 enables it.
        item1LifeButton.interactable   = inventory.money >= life1Price;
    }
}
