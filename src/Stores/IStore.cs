/// <summary>
/// Store purchases: lives for a coin price, three money packs, three bullet bundles.
/// </summary>
public interface IStore
{
    void BuyLifeWithCoins(int lives, int price);

    void BuyMoneyPack1000();
    void BuyMoneyPack3000();
    void BuyMoneyPack5000();

    void Buy1Bullets();
    void Buy5Bullets();
    void Buy10Bullets();
}
