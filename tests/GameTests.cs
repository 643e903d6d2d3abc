using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class GameTests
{
    [Fact]
    public void TheGameStartsWithThePlayerOnTheIslandAndThreeSeeds()
    {
        Play.Load("Game");
        Play.Frames(60);

        var chunkManager = Object.FindObjectOfType<ChunkManager>();
        for (int x = -2; x <= 2; x++)
            for (int y = -2; y <= 2; y++)
                for (int z = -2; z <= 2; z++)
                    Assert.Equal(11, chunkManager.GetBlock(new Vector3Int(x, y, z)));
        Assert.Equal(125, Play.Count(chunkManager, 11));
        var (seed, count) = Assert.Single(Object.FindObjectOfType<Inventory>().inventory);
        Assert.Equal("starting island", seed.seed_id);
        Assert.Equal(3, count);
        Assert.True(chunkManager.player.GetComponent<CharacterController>().isGrounded);
        Assert.InRange(chunkManager.player.position.y, 3.5f, 3.6f);
    }
}
