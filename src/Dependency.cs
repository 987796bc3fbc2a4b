/// <summary>
/// Hands out the one inventory, store and ads manager of the game, each made on first use.
/// </summary>
public static class Dependency
{
    private static Inventory inventory;
    private static IStore store;
    private static IAdsManager adsManager;

    public static Inventory GetInventory()
    {
        if (inventory == null) inventory = Inventory.Load();
        return inventory;
    }

    public static IStore GetStore()
    {
        if (store == null) store = new Stores.Store();
        return store;
    }

    public static IAdsManager GetAdsManager()
    {
        if (adsManager == null) adsManager = new AdsManager();
        return adsManager;
    }
}
