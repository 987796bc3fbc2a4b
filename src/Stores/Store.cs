using System;
using Billing;

namespace Stores
{
    /// <summary>
    /// Lives are bought with the stage's and the inventory's coins; coin and bullet packs through billing, granted
    /// only when the purchase is paid.
    /// </summary>
    public class Store : IStore
    {
        public void BuyLifeWithCoins(int lives, int price)
        {
            var inventory = Dependency.GetInventory();

            // In a stage its coins pay first and the saved ones the rest, as GameoverMenu.ContinueWithMoney does.
            if (Player.instance != null)
            {
                var temporaryInventory = Player.instance.temporaryInventory;
                var fromStage = Math.Min(price, temporaryInventory.money);
                temporaryInventory.money -= fromStage;
                price -= fromStage;
            }

            inventory.money -= price;
            inventory.life += lives;
        }

        public void BuyMoneyPack1000() { Purchase("money_pack_1000", () => Dependency.GetInventory().money += 1000); }
        public void BuyMoneyPack3000() { Purchase("money_pack_3000", () => Dependency.GetInventory().money += 3000); }
        public void BuyMoneyPack5000() { Purchase("money_pack_5000", () => Dependency.GetInventory().money += 5000); }

        public void Buy1Bullets() { Purchase("bullets_1", () => Dependency.GetInventory().bullets += 1); }
        public void Buy5Bullets() { Purchase("bullets_5", () => Dependency.GetInventory().bullets += 5); }
        public void Buy10Bullets() { Purchase("bullets_10", () => Dependency.GetInventory().bullets += 10); }

        private void Purchase(string productId, Action onPaid)
        {
            BillingService.Purchase(productId, paid =>
            {
                if (paid)
                {
                    onPaid();
                }
                else
                {
                    ErrorMenu.Show("Purchase failed");
                }
            });
        }
    }
}
