/*
 * Plants, grows, breaks and picks seeds through the Control, GrowManager, Inventory and
 * ChunkManager of a loaded game, and checks block types, temporary blocks and inventory counts.
 * Most tests aim at the top face of the corner block (2, 2, 2) and click with the left button to
 * plant or the right button to break. GrowOn and Column build a GrowManager by hand so that growth
 * can be measured on chosen soil with a seed of known shape. Icons reads back the inventory bar,
 * and the last test calls SeedStruct.GetRandomIndex directly with a fixed random seed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class SeedTests
{
    /// <summary>
    /// This is the block whose top face is at (2, 2.5, 2), which is where the tests aim.
    /// </summary>
    static readonly Vector3Int corner = new Vector3Int(2, 2, 2);

    [Fact]
    public void PlantingPutsTheSeedsGlyphsOnTheBlockAndTakesItFromTheInventory()
    {
        Play.Game();
        var inventory = Object.FindObjectOfType<Inventory>();

        Play.LookAt(new Vector3(2, 2.5f, 2));
        Play.Click(0);

        GrowManager manager = Object.FindObjectOfType<Control>().growManagers[corner];
        // The starting stack drops from 3 to 2.
        Assert.Equal(2, inventory.inventory[0].Item2);
        var glyphs = manager.transform.Cast<Transform>().ToList();
        // Each of the six glyphs is a child of the manager and carries a material named with the
        // "glyph7" prefix and a green channel of 0.6.
        Assert.Equal(6, glyphs.Count);
        foreach (Transform glyph in glyphs)
        {
            Material material = glyph.GetComponent<MeshRenderer>().material;
            Assert.StartsWith("glyph7", material.name);
            Assert.Equal(0.6f, material.GetColor("_Color").g);
        }
        // Only the third glyph is full size.
        Assert.Equal(new[] { 0.5f, 0.5f, 1f, 0.5f, 0.5f, 0.5f }, glyphs.Select(g => g.localScale.x));
        // That glyph sits 0.01 above the centre of the top face.
        Assert.True(new Vector3(2, 2.51f, 2) == glyphs[2].position);
    }

    [Fact]
    public void AClickPlantsNothingOnAPlantedBlockOrWithNoSeeds()
    {
        Play.Game();
        var inventory = Object.FindObjectOfType<Inventory>();
        var control = Object.FindObjectOfType<Control>();
        Play.LookAt(new Vector3(2, 2.5f, 2));
        Play.Click(0);
        GrowManager first = control.growManagers[corner];

        Play.Click(0);
        // A second click on a block that already has a manager keeps that manager and spends no
        // seed.
        Assert.Same(first, control.growManagers[corner]);
        Assert.Equal(2, inventory.inventory[0].Item2);

        inventory.inventory.Clear();
        // With the inventory empty, a click after turning the view still leaves only the first
        // manager.
        StandIn.SetAxis("Mouse X", -45);
        Play.Click(0);
        Assert.Single(control.growManagers);
    }

    [Fact]
    public void APlantedSeedGrowsItsRecipeBlockByBlockAndTheManagerGoes()
    {
        ChunkManager chunkManager = Play.Game();
        var inventory = Object.FindObjectOfType<Inventory>();
        inventory.AddSeed(SeedStruct.cloudBounce());
        // The number key picks the second entry, which is the seed just added.
        Play.Press(KeyCode.Alpha2);
        Play.LookAt(new Vector3(2, 2.5f, 2));
        Play.Click(0);
        StandIn.TakeSounds();

        Play.Frames(2);
        // Two frames after planting, three blocks are already growing at once.
        Assert.Equal(3, chunkManager.activeTempBlocks.Count);
        Growing growing = chunkManager.activeTempBlocks[new Vector3Int(2, 3, 2)];
        Assert.Equal("Growing(Clone)", growing.name);
        float wipe = growing.renderers[0].material.GetFloat("_WipeProgress");
        Play.Frames(10);
        // The wipe advances by at least 0.1 in 10 frames but is not yet past 0.5, so the blocks
        // fill in gradually.
        Assert.InRange(growing.renderers[0].material.GetFloat("_WipeProgress"), wipe + 0.1f, 0.5f);

        Play.Frames(300);
        Assert.Equal(4, Play.Count(chunkManager, 4));
        Assert.Equal(4, chunkManager.GetBlock(new Vector3Int(2, 3, 2)));
        Assert.Empty(chunkManager.activeTempBlocks);
        // Each of the four grown blocks plays one "note" sound.
        Assert.Equal(4, StandIn.TakeSounds().Count(s => s.StartsWith("note")));
        // After growth ends, the manager destroys itself and removes its entry from
        // Control.growManagers.
        Assert.Null(Object.FindObjectOfType<GrowManager>());
        Assert.Empty(Object.FindObjectOfType<Control>().growManagers);
    }

    [Fact]
    public void ASeedGrowsItsFirstBlocksAndRollsItsFruitOnceAndNotEveryFrame()
    {
        ChunkManager chunkManager = Play.Game();
        Object.FindObjectOfType<Inventory>().AddSeed(SeedStruct.vineSpire());
        Play.Press(KeyCode.Alpha2);
        Play.LookAt(new Vector3(2, 2.5f, 2));
        Play.Click(0);

        Play.Frames(120);
        // The two blocks beside the planted block stay empty after 120 frames, while the block two
        // above is filled.
        Assert.Equal(0, chunkManager.GetBlock(new Vector3Int(3, 2, 2)));
        Assert.Equal(0, chunkManager.GetBlock(new Vector3Int(2, 2, 3)));
        Assert.NotEqual(0, chunkManager.GetBlock(new Vector3Int(2, 4, 2)));
    }

    // Plants the seed, as BlockDoneGrowing does, on a block of the given type at (0, 3, 8), and grows it out.
    static (ChunkManager world, float firstWipe) GrowOn(int soil, SeedStruct seed)
    {
        ChunkManager chunkManager = Play.Game();
        var at = new Vector3Int(0, 3, 8);
        // The soil is placed directly, so no glyphs or seeds are involved, and one frame lets the
        // block register.
        chunkManager.PlaceBlock(at, soil, null, true, null, null);
        Play.Frames(1);
        var manager = new GameObject().AddComponent<GrowManager>();
        Object.FindObjectOfType<Control>().growManagers[at] = manager;
        manager.Init(at, null, null, seed);
        // The first temporary block's wipe after two frames serves as a measure of growth speed,
        // which callers compare between soils.
        Play.Frames(2);
        float firstWipe = chunkManager.activeTempBlocks.Values.First().renderers[0].material.GetFloat("_WipeProgress");
        // 250 more frames let a small recipe finish.
        Play.Frames(250);
        return (chunkManager, firstWipe);
    }

    // Grows straight up, one block of type 6 at a time.
    static SeedStruct Column(string id, int amount) => new SeedStruct
    {
        seed_id = id,
        block_types = new float[17],
        dir_to_grow = new float[6],
        dir_priority = new List<int> { 2 },
        sequence = new List<int> { 6 },
        grow_speed = 1f,
        grow_amount = amount,
        bifurcations = 1,
        auto_spawn = new Dictionary<int, SeedStruct>(),
    };

    [Fact]
    public void FertileSoilDoublesSpeedAndAmountButForUnboundedAndTreeTrunkSeeds()
    {
        var (grass, grassWipe) = GrowOn(11, Column("column", 3));
        // The fertile run grows twice as many blocks (6 against 3). Its first block's wipe is
        // twice as far along after the same two frames.
        var (soil, soilWipe) = GrowOn(GrowManager.FERTILE_SOIL, Column("column", 3));
        Assert.Equal(3, Play.Count(grass, 6));
        Assert.Equal(6, Play.Count(soil, 6));
        Assert.Equal(2 * grassWipe, soilWipe, 3);

        // A seed with the id "tree trunk" keeps its amount of 3 on fertile soil.
        Assert.Equal(3, Play.Count(GrowOn(GrowManager.FERTILE_SOIL, Column("tree trunk", 3)).world, 6));
        // An amount of int.MaxValue is still unbounded on fertile soil and grows more than 6
        // blocks within 250 frames.
        Assert.True(Play.Count(GrowOn(GrowManager.FERTILE_SOIL, Column("column", int.MaxValue)).world, 6) > 6);
    }

    [Fact]
    public void AutoSpawnStartsTheNextSeedAtItsBlockCount()
    {
        SeedStruct column = Column("column", 3), branch = Column("branch", 1);
        branch.dir_priority = new List<int> { 0 };
        branch.sequence = new List<int> { 5 };
        // The key 2 starts the branch once the column has two blocks.
        column.auto_spawn[2] = branch;

        ChunkManager world = GrowOn(11, column).world;
        // The column rises from (0, 3, 8) through (0, 4, 8) and (0, 5, 8). The branch grows one
        // block in direction 0 from the second of these, which lands at (-1, 5, 8).
        Assert.Equal(5, world.GetBlock(new Vector3Int(-1, 5, 8)));
        Assert.Equal(1, Play.Count(world, 5));
        Assert.Equal(3, Play.Count(world, 6));
    }

    [Fact]
    public void BreakingABlockLeavesOldAirThatNothingMeetsAndShowsItsNeighboursFaces()
    {
        ChunkManager chunkManager = Play.Game();
        Play.LookAt(new Vector3(0, 0, 0));
        Play.Click(1);

        // Looking at the origin from the start position, the ray meets the top of the column at
        // (0, 2, 0).
        Assert.Equal(ChunkManager.OLD_AIR, chunkManager.GetBlock(new Vector3Int(0, 2, 0)));
        Transform chunk = GameObject.Find("Chunk_0_0_0").transform;
        // The broken block keeps its GameObject but loses its colliders, so rays and the player
        // pass through it.
        Transform broken = chunk.Find("Block_(0, 2, 0)");
        Assert.Null(broken.GetComponent<Collider>());
        Assert.Null(broken.Find("Player Collider"));
        Assert.All(broken.Cast<Transform>(), quad => Assert.Null(quad.GetComponent<Collider>()));
        // The block below is now open from above and gains its Face2.
        Assert.NotNull(chunk.Find("Block_(0, 1, 0)").Find("Face2"));

        // The second click passes through the old air and breaks (0, 1, 0) beneath it.
        Play.Click(1);
        Assert.Equal(ChunkManager.OLD_AIR, chunkManager.GetBlock(new Vector3Int(0, 1, 0)));
    }

    [Fact]
    public void BreakingAGrowingBlockOrAPlantedBlockStopsTheGrowth()
    {
        ChunkManager chunkManager = Play.Game();
        var control = Object.FindObjectOfType<Control>();
        Object.FindObjectOfType<Inventory>().AddSeed(SeedStruct.mudFall());
        Play.Press(KeyCode.Alpha2);
        Play.LookAt(new Vector3(2, 2.5f, 2));
        Play.Click(0);
        Play.Frames(2);
        GrowManager manager = control.growManagers[corner];
        Growing growing = Assert.Single(chunkManager.activeTempBlocks.Values);

        Play.LookAt(growing.globalPos + new Vector3(0, 0.5f, 0));
        Play.Click(1);
        // Unity's overloaded == reports a destroyed object as null.
        Assert.True(growing == null);
        Assert.DoesNotContain(growing, manager.initial_list);
        // Breaking a growing block leaves the planted block underneath intact.
        Assert.Equal(11, chunkManager.GetBlock(corner));

        Play.LookAt(new Vector3(2, 2.5f, 2));
        Play.Click(1);
        Assert.Equal(ChunkManager.OLD_AIR, chunkManager.GetBlock(corner));
        Assert.Empty(chunkManager.activeTempBlocks);
        // Breaking the planted block removes every glyph, every temporary block and the manager's
        // entry.
        Assert.Empty(manager.transform.Cast<Transform>());
        Assert.False(control.growManagers.ContainsKey(corner));
        Play.Frames(200);
        // After 200 more frames no mud (type 10) has grown, so growth really stopped.
        Assert.Equal(0, Play.Count(chunkManager, 10));
    }

    [Fact]
    public void BreakingFruitGivesAnyOfTheNineSeeds()
    {
        ChunkManager chunkManager = Play.Game();
        var inventory = Object.FindObjectOfType<Inventory>();
        chunkManager.PlaceBlock(new Vector3Int(2, 3, 2), ChunkManager.FRUIT, null, true, null, null);
        Play.Frames(1);
        Play.LookAt(new Vector3(2, 3, 2));
        Play.Click(1);

        Assert.Equal(ChunkManager.OLD_AIR, chunkManager.GetBlock(new Vector3Int(2, 3, 2)));
        // The inventory holds the 3 starting seeds plus one seed from the fruit.
        Assert.Equal(4, inventory.inventory.Sum(entry => entry.Item2));
        for (int i = 0; i < 200; i++) inventory.GotFruit();
        // Two hundred calls fill nine distinct entries, which shows that every seed can drop,
        // including "vine spire".
        Assert.Equal(9, inventory.inventory.Count);
        Assert.Contains(inventory.inventory, entry => entry.Item1.seed_id == "vine spire");
    }

    // The icons along the bottom edge, and which one is raised.
    static (List<string> counts, int raised) Icons()
    {
        // Only children that carry an Image count as icons, and each icon's single child holds its
        // count text.
        var icons = Object.FindObjectOfType<Inventory>().transform.Cast<Transform>().Where(t => t.GetComponent<UnityEngine.UI.Image>() != null).Cast<RectTransform>().ToList();
        float low = icons.Min(icon => icon.anchoredPosition.y);
        // The float comparison is exact: the selected icon sits exactly 10 above the lowest one.
        // Zero or several raised icons give -1.
        var raised = icons.Where(icon => icon.anchoredPosition.y == low + 10).ToList();
        return (icons.Select(icon => icon.Cast<Transform>().Single().GetComponent<TMPro.TextMeshProUGUI>().text).ToList(),
            raised.Count == 1 ? icons.IndexOf(raised[0]) : -1);
    }

    [Fact]
    public void TheWheelQAndEAndTheNumberKeysMoveTheSelection()
    {
        Play.Game();
        var inventory = Object.FindObjectOfType<Inventory>();
        inventory.AddSeed(SeedStruct.straight());
        inventory.AddSeed(SeedStruct.mudBall());
        inventory.AddSeed(SeedStruct.mudBall());
        Play.Frames(40);
        // The two mud balls stack into one entry with count 2, after the starting stack of 3 and
        // the single straight seed.
        Assert.Equal(new List<string> { "3", "1", "2" }, Icons().counts);
        Assert.Equal(0, Icons().raised);

        StandIn.SetAxis("Mouse ScrollWheel", -0.1f);
        Play.Frames(1);
        // Scrolling down from the first entry wraps around to the last one.
        Assert.Equal(2, Icons().raised);
        StandIn.SetAxis("Mouse ScrollWheel", -0.1f);
        Play.Frames(1);
        // A second scroll on the very next frame is ignored. After 30 frames, a scroll up wraps
        // from the last entry to the first.
        Assert.Equal(2, Icons().raised);
        Play.Frames(30);
        StandIn.SetAxis("Mouse ScrollWheel", 0.1f);
        Play.Frames(1);
        Assert.Equal(0, Icons().raised);

        // Q and E step and wrap the same way as the wheel.
        Play.Press(KeyCode.Q);
        Assert.Equal(2, Icons().raised);
        Play.Press(KeyCode.E);
        Assert.Equal(0, Icons().raised);
        Play.Press(KeyCode.Alpha2);
        Assert.Equal(1, Icons().raised);
        // A number key past the end of the list selects the last entry, and the list keeps its
        // three entries.
        Play.Press(KeyCode.Alpha9);
        Assert.Equal(2, Icons().raised);
        Assert.Equal(3, Icons().counts.Count);
    }

    [Fact]
    public void GetSeedCountsAStackDownAndDropsAnEmptiedEntry()
    {
        Play.Game();
        var inventory = Object.FindObjectOfType<Inventory>();
        inventory.AddSeed(SeedStruct.straight());
        Play.Press(KeyCode.Alpha2);

        // Taking the last seed from a stack removes the entry, and the selection falls back to the
        // starting island stack.
        Assert.Equal("straight", inventory.GetSeed().seed_id);
        Assert.Single(inventory.inventory);
        Assert.Equal("starting island", inventory.GetSeed().seed_id);
        Assert.Equal(2, inventory.inventory[0].Item2);
    }

    [Fact]
    public void GetRandomIndexPicksAWeightedIndexOrMisses()
    {
        // This seeds UnityEngine.Random, because the file imports UnityEngine and not System, so
        // the draws repeat on every run.
        Random.InitState(3);
        var picked = new HashSet<int>();
        for (int i = 0; i < 200; i++)
        {
            int index = SeedStruct.GetRandomIndex(new[] { 0f, 2f, 0f, 6f }, true);
            // Zero weights are never picked, and both non-zero indexes show up in 200 draws.
            Assert.True(index == 1 || index == 3, "picked " + index);
            picked.Add(index);
        }
        Assert.Equal(2, picked.Count);

        // Without the flag, weights summing to 0.4 sometimes return -1 (a miss) and sometimes
        // return 0.
        var misses = Enumerable.Range(0, 200).Select(_ => SeedStruct.GetRandomIndex(new[] { 0.2f, 0.2f })).ToList();
        Assert.Contains(-1, misses);
        Assert.Contains(0, misses);
        // Null and empty weight arrays both give -1.
        Assert.Equal(-1, SeedStruct.GetRandomIndex(null));
        Assert.Equal(-1, SeedStruct.GetRandomIndex(new float[0]));
    }
}
