using Ads;

/// <summary>
/// Shows rewarded ads; the reward is given only when the ad was watched to the end.
/// </summary>
public class AdsManager : IAdsManager
{
    public void RequestRewindTurn()
    {
        RewardedAds.Show(watched =>
        {
            if (!watched) return;

            GameoverMenu.Hide();
            GameManager.instance.UndoLastTurn();
        });
    }

    public void RequestAdvanceLifeProduction()
    {
        RewardedAds.Show(watched =>
        {
            if (!watched) return;

            UnityEngine.Object.FindObjectOfType<LifeProductionSystem>().AdvanceProductionTime(30);
        });
    }
}
