/*
 * Drives the player, the chunk world and the mold in a loaded game and checks positions, hearts,
 * block types and chunk objects frame by frame. The player stands on the starting island at a
 * resting height of y = 3.58, and walking moves 0.125 per frame. Movement figures are exact
 * distances traced through those speeds, so changes to speed, gravity or collider size will break
 * them. The last tests call Chunk, ChunkManager and Mold methods directly to check coordinates,
 * counts and thresholds.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class WorldTests
{
    static void FlightToggle()
    {
        // The control key must be held while F is pressed, and it is released afterwards so later
        // input does not see it.
        StandIn.Hold(KeyCode.LeftControl);
        Play.Press(KeyCode.F);
        StandIn.Release(KeyCode.LeftControl);
    }

    static void AssertGameOver()
    {
        Assert.Equal("End", StandIn.scene);
        // Game over also frees the cursor.
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void ThePlayerWalksJumpsAndLooksWhileTheCursorIsLocked()
    {
        Transform player = Play.Game().player;
        StandIn.SetAxis("Vertical", 1);
        Play.Frames(12);
        StandIn.SetAxis("Vertical", 0);
        // 12 frames at 0.125 per frame gives a z of 1.5.
        Assert.Equal(1.5f, player.position.z, 2);

        Play.Press(KeyCode.Space);
        Play.Frames(10);
        Assert.True(player.position.y > 4.3f);
        Play.Frames(90);
        Assert.Equal(3.58f, player.position.y, 1);
        Assert.True(player.GetComponent<CharacterController>().isGrounded);

        StandIn.SetAxis("Mouse X", 45);
        StandIn.SetAxis("Mouse Y", -10);
        Play.Frames(1);
        // One frame of Mouse X 45 turns the player 90 degrees to face +x. Mouse Y -10 pitches the
        // camera 20 degrees down, since sin 20° ≈ 0.342. Both axes turn 2 degrees per unit.
        Assert.Equal(1, player.forward.x, 3);
        Assert.Equal(-0.342f, Camera.main.transform.forward.y, 3);

        Play.Press(KeyCode.Escape);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        StandIn.SetAxis("Mouse X", 45);
        // While the cursor is free, mouse movement does not turn the player.
        Play.Frames(1);
        Assert.Equal(1, player.forward.x, 3);
        Play.Press(KeyCode.Escape);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
    }

    [Fact]
    public void WalkingWithShiftIsSlowLowAndStopsAtTheEdge()
    {
        Transform player = Play.Game().player;
        StandIn.Hold(KeyCode.LeftShift);
        StandIn.SetAxis("Horizontal", 1);
        Play.Frames(30);
        // Sneaking moves 0.05 per frame, so 30 frames give 1.5. The camera also drops to a local
        // height of 0.47.
        Assert.Equal(1.5f, player.position.x, 2);
        Assert.Equal(0.47f, Camera.main.transform.localPosition.y);

        Play.Frames(120);
        // The player halts near the island's edge at x ≈ 2.5 and stays grounded instead of walking
        // off.
        Assert.InRange(player.position.x, 2.4f, 2.55f);
        Assert.True(player.GetComponent<CharacterController>().isGrounded);
    }

    [Fact]
    public void ABlockFlushBesideThePlayerHoldsNoMoveAlongItAndSpikesHurtOnlyWhenWalkedInto()
    {
        ChunkManager chunkManager = Play.Game();
        Transform player = chunkManager.player;
        var hearts = Object.FindObjectOfType<Inventory>().heartText;
        chunkManager.PlaceBlock(new Vector3Int(-1, 3, 0), 11, null, true, null, null);
        chunkManager.PlaceBlock(new Vector3Int(0, 3, 1), 12, null, true, null, null);
        Play.Frames(2);

        Play.Press(KeyCode.Space);
        Play.Frames(10);
        Assert.True(player.position.y > 4.3f);
        Play.Frames(90);
        Assert.Equal(3.58f, player.position.y, 2);
        // Standing next to the spike without walking into it costs no heart.
        Assert.Equal("3", hearts.text);

        StandIn.SetAxis("Vertical", -1);
        Play.Frames(6);
        // Six frames backward at 0.125 per frame give a z of -0.75.
        Assert.Equal(-0.75f, player.position.z, 2);
        StandIn.SetAxis("Vertical", 1);
        Play.Frames(12);
        // Twelve frames forward would reach 0.75, but the spike at z = 1 stops the player at -0.08
        // and takes one heart.
        Assert.Equal(-0.08f, player.position.z, 2);
        Assert.Equal("2", hearts.text);
    }

    [Fact]
    public void FreeFlightRisesAndSinksThroughTheBlocksAndTakesNoHarm()
    {
        ChunkManager chunkManager = Play.Game();
        Transform player = chunkManager.player;
        FlightToggle();
        // Flight disables the CharacterController, so the player passes through blocks.
        Assert.False(player.GetComponent<CharacterController>().enabled);

        StandIn.Hold(KeyCode.LeftShift);
        Play.Frames(60);
        StandIn.Release(KeyCode.LeftShift);
        // Sinking also runs at 0.125 per frame: 60 frames take the player 7.5 down.
        Assert.Equal(3.58f - 7.5f, player.position.y, 1);
        chunkManager.PlaceBlock(new Vector3Int(0, -4, 0), 12, null, true, null, null);
        // The player overlaps the spike, which is placed on the player's new position, for 400
        // frames without losing a heart or ending the game.
        Play.Frames(400);
        Assert.Equal("3", Object.FindObjectOfType<Inventory>().heartText.text);
        Assert.Equal("Game", StandIn.scene);

        StandIn.Hold(KeyCode.Space);
        Play.Frames(60);
        Assert.Equal(3.58f, player.position.y, 1);
        FlightToggle();
        Assert.True(player.GetComponent<CharacterController>().enabled);
    }

    [Fact]
    public void MudAndCloudSetTheJumpAndSpikesCostAHeartASecond()
    {
        ChunkManager chunkManager = Play.Game();
        Transform player = chunkManager.player;
        var flyer = player.GetComponent<PlayerFlyController>();
        var hearts = Object.FindObjectOfType<Inventory>().heartText;
        Assert.Equal(8, flyer.jumpSpeed);

        chunkManager.PlaceBlock(new Vector3Int(0, 3, 0), 10, null, true, null, null);
        Play.Frames(30);
        Assert.InRange(player.position.y, 4.5f, 4.6f);
        // Standing on mud halves the default jump speed of 8 to 4, and standing on cloud (type 4)
        // doubles it to 16.
        Assert.Equal(4, flyer.jumpSpeed);
        chunkManager.PlaceBlock(new Vector3Int(0, 4, 0), 4, null, true, null, null);
        Play.Frames(30);
        Assert.Equal(16, flyer.jumpSpeed);

        chunkManager.PlaceBlock(new Vector3Int(0, 5, 0), 12, null, true, null, null);
        Play.Frames(2);
        // The spike costs a heart at once, then another about 60 frames later, and the third loss
        // ends the game.
        Assert.Equal("2", hearts.text);
        Play.Frames(50);
        Assert.Equal("2", hearts.text);
        Play.Frames(20);
        Assert.Equal("1", hearts.text);
        Play.Frames(62);
        AssertGameOver();
    }

    [Fact]
    public void TouchingMoldOrFallingTooLongEndsTheGame()
    {
        ChunkManager chunkManager = Play.Game();
        // Marking the voxel under the player as mold and queueing it is enough to end the game
        // within two frames.
        Object.FindObjectOfType<Mold>().GetVoxelData(new Vector3Int(0, 2, 0)).isMold = true;
        chunkManager.PlaceMoldInQueue(new Vector3Int(0, 2, 0));
        Play.Frames(2);
        AssertGameOver();

        Play.Game();
        StandIn.SetAxis("Vertical", 1);
        // Thirty frames of walking carry the player past the island edge. The fall ends the game
        // only after more than 240 frames and by 270.
        Play.Frames(30);
        StandIn.SetAxis("Vertical", 0);
        Play.Frames(240);
        Assert.Equal("Game", StandIn.scene);
        Play.Frames(30);
        AssertGameOver();
    }

    [Fact]
    public void ChunksAroundThePlayerAreBuiltAndFarOnesUnloadedAndBuiltAgain()
    {
        ChunkManager chunkManager = Play.Game();
        chunkManager.PlaceBlock(new Vector3Int(0, 0, 3), ChunkManager.VINES, null, true, null, null);
        Play.Frames(1);
        // Chunk -3,3,3 is built and chunk 4,0,0 is not. This fits a reach of 3 chunks along each
        // axis, because summed distance cannot explain it.
        Assert.NotNull(GameObject.Find("Chunk_-3_3_3"));
        Assert.Null(GameObject.Find("Chunk_4_0_0"));
        Transform chunk = GameObject.Find("Chunk_0_0_0").transform;
        Transform block = chunk.Find("Block_(2, 2, 2)");
        // Only the exposed faces of the block get quads, next to a player collider child.
        Assert.Equal(new[] { "Face1", "Face2", "Face4", "Player Collider" }, block.Cast<Transform>().Select(t => t.name).OrderBy(n => n));
        Assert.StartsWith("block11_2", block.Find("Face2").GetComponent<MeshRenderer>().material.name);
        // The block body is on layer 7, and its player collider is on layer 8.
        Assert.Equal(7, block.gameObject.layer);
        Assert.NotNull(block.GetComponent<BoxCollider>());
        Assert.Equal(8, block.Find("Player Collider").gameObject.layer);
        Transform vines = chunk.Find("Block_(0, 0, 3)");
        // Vines use five bare quads and get no player collider.
        Assert.Equal(5, vines.Cast<Transform>().Count(t => t.name == "Quad"));
        Assert.Null(vines.Find("Player Collider"));

        var points = Play.Find(chunkManager, ChunkManager.POINTS);
        Assert.NotEmpty(points);
        foreach (Vector3Int point in points)
        {
            Vector3Int coord = chunkManager.GetChunkCoord(point);
            // Point blocks lie only in chunks more than 3 steps from the origin, counted as the
            // summed distance, and every neighbour in Mold.directions is empty.
            Assert.True(Mathf.Abs(coord.x) + Mathf.Abs(coord.y) + Mathf.Abs(coord.z) > 3);
            Assert.All(Object.FindObjectOfType<Mold>().directions, d => Assert.Equal(0, chunkManager.GetBlock(point + d)));
        }

        FlightToggle();
        StandIn.SetAxis("Vertical", 1);
        Play.Frames(520);
        // Flying away unloads the origin chunk and builds chunks ahead. Flying back rebuilds the
        // origin chunk with the same faces.
        Assert.Null(GameObject.Find("Chunk_0_0_0"));
        Assert.NotNull(GameObject.Find("Chunk_0_0_7"));
        StandIn.SetAxis("Vertical", -1);
        Play.Frames(520);
        Assert.NotNull(GameObject.Find("Chunk_0_0_0").transform.Find("Block_(2, 2, 2)").Find("Face2"));
    }

    [Fact]
    public void MoldSpreadsFromBelowTheIslandAndIsDrawnAsMold()
    {
        Play.Game();
        var mold = Object.FindObjectOfType<Mold>();
        Assert.True(mold.GetVoxelData(mold.startPos).isMold);
        var next = new Vector3Int(1, -2, 0);
        Play.Frames(1060);
        // The first spread step from startPos reaches (1, -2, 0) between frame 1060 and frame
        // 1100.
        Assert.False(mold.GetVoxelData(next).isMold);
        Play.Frames(40);

        Assert.True(mold.GetVoxelData(next).isMold);
        // World y = -2 is in chunk y = -1 at local y = 14, since chunks are 16 high.
        Transform block = GameObject.Find("Chunk_0_-1_0").transform.Find("Block_(1, 14, 0)");
        Assert.StartsWith("mold3", block.Find("Face3").GetComponent<MeshRenderer>().material.name);
        // The "mold" tag is what the player's contact with mold reacts to.
        Assert.Equal("mold", block.Find("Player Collider").tag);
    }

    [Fact]
    public void ABlockPlacedBesideAPointBlockMoldsItScoresAndRestoresTheHearts()
    {
        ChunkManager chunkManager = Play.Game();
        var inventory = Object.FindObjectOfType<Inventory>();
        Vector3Int point = Play.Find(chunkManager, ChunkManager.POINTS)[0];
        inventory.changeHearts(-1);
        StandIn.TakeSounds();

        chunkManager.PlaceBlock(point + Vector3Int.up, 11, null, true, null, null);
        Play.Frames(2);
        // Covering a point block turns it to mold, adds one to the score, refills the hearts from
        // 2 to 3 and plays "mold".
        Assert.True(Object.FindObjectOfType<Mold>().GetVoxelData(point).isMold);
        Assert.Equal("1", inventory.scoreText.text);
        Assert.Equal("3", inventory.heartText.text);
        Assert.Contains("mold", StandIn.TakeSounds());
    }

    [Fact]
    public void SetVoxelCountsTheFilledVoxels()
    {
        var chunk = new Chunk(new Vector3Int(0, 0, 0), new Vector3Int(16, 16, 16));
        var at = new Vector3Int(1, 2, 3);
        chunk.SetVoxel(at, 5);
        // Overwriting a filled voxel does not count it twice, and clearing an empty voxel does not
        // count below zero.
        chunk.SetVoxel(at, 7);
        Assert.Equal(1, chunk.blockCount);
        chunk.SetVoxel(at, 0);
        chunk.SetVoxel(at, 0);
        Assert.Equal(0, chunk.blockCount);
        // Index 16 is outside a chunk of 16 and is ignored. A negative index reads as 0.
        chunk.SetVoxel(new Vector3Int(16, 0, 0), 3);
        Assert.Equal(0, chunk.blockCount);
        Assert.Equal(0, chunk.GetVoxel(new Vector3Int(-1, 0, 0)));
    }

    [Fact]
    public void NegativePositionsLieInTheChunkBelow()
    {
        Play.Load("Game");
        var chunkManager = Object.FindObjectOfType<ChunkManager>();
        var at = new Vector3Int(-1, 15, -17);
        // Positions round down to chunk coordinates: -1 → chunk -1 at local 15, and -17 → chunk -2
        // at local -17 + 32 = 15.
        Assert.Equal(new Vector3Int(-1, 0, -2), chunkManager.GetChunkCoord(at));
        Assert.Equal(new Vector3Int(15, 15, 15), chunkManager.GetLocalPosition(at, chunkManager.GetChunkCoord(at)));
    }

    [Fact]
    public void MoldThresholdsGoByTypeAndOnlyUnmoldedBlocksAreMoldable()
    {
        Play.Game();
        var mold = Object.FindObjectOfType<Mold>();
        // Each block type maps to its own number of steps: 1 → 5, 2 → 15, 9 → 500, 10 → 1400 and
        // 11 → 1100.
        Assert.Equal(new[] { 5, 15, 500, 1400, 1100 }, new[] { 1, 2, 9, 10, 11 }.Select(mold.moldThreshold));
        Assert.True(mold.hasMoldableNeighbors(mold.startPos));
        Assert.False(mold.hasMoldableNeighbors(new Vector3Int(0, -3, 0)));
        Assert.False(mold.hasMoldableNeighbors(new Vector3Int(0, 10, 0)));
    }
}
