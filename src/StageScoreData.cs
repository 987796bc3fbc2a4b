using System;

/// <summary>
/// The goals of one stage as the player last met them; saved in the Inventory.
/// </summary>
[Serializable]
public class StageScoreData
{
    /// <summary>
    /// The stage's build index.
    /// </summary>
    public int levelIndex;
    public bool finished;
    public bool clueFound;
    public bool killedAllZombies;

    /// <summary>
    /// The number of goals met, 0 to 3.
    /// </summary>
    public int score => (finished ? 1 : 0) + (clueFound ? 1 : 0) + (killedAllZombies ? 1 : 0);

    public static StageScoreData GetEmpty(int buildIndex)
    {
        return new StageScoreData { levelIndex = buildIndex };
    }
}
