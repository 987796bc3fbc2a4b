using UnityEngine;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void Walks()
    {
        Game.Start(3);
        Game.Drag((0, 0), (0, 1), (0, 2));
        Assert.Equal((0, 2), Game.Tile("Player"));
    }
}
