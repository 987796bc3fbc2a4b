/*
 * Grants 100 money when the reward is due. A reward is due on the first claim, or once at least 24
 * hours have passed since the last one. The OnGiveReward event is raised after each grant.
 */
using System;

public class DailyRewardSystem {
    private readonly Inventory inventory;

    public event Action OnGiveReward;

    public DailyRewardSystem(Inventory inventory) {
        this.inventory = inventory;
    }

    public bool HaveReward() {
        var time = inventory.lastDailyReward;
        var now  = DateTime.Now;

        if(inventory.dailyRewardCount == 0) {
            return true;
        }
        
        var dif   = now - time;

        // Days counts whole elapsed days, not calendar days. A reward at 20:00 is not due again at
        // 19:59 the next evening.
        return dif.Days >= 1;
    }

    public void TryGiveReward() {
        if (HaveReward()) {
            GiveReward();
        }
    }

    public void GiveReward() {
        this.inventory.money += 100;
        this.inventory.dailyRewardCount++;
        this.inventory.lastDailyReward = DateTime.Now;

        this.OnGiveReward?.Invoke();
    }
}
