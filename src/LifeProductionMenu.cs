/*
 * Gives the player an ad, store or close option while lives are being produced.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LifeProductionMenu : SimpleMenu<LifeProductionMenu>
{
    [SerializeField]
    private Button showAdButton = default;
    [SerializeField]
    private Button buyLifeButton = default;
    [SerializeField]
    private Button closeButton = default;

    void Start()
    {
        // Fetched once at Start; the ad button keeps calling this same instance.
        IAdsManager adsManager = Dependency.GetAdsManager();
        buyLifeButton.onClick.AddListener(StoreMenu.Show);
        showAdButton.onClick.AddListener(adsManager.RequestAdvanceLifeProduction);
        closeButton.onClick.AddListener(Close);
    }
    
}
