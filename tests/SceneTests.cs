/*
 * Plays the title, game and end scenes through the Play helpers and checks what StandIn records.
 * StandIn.scene holds the current scene name, StandIn.quit records a quit, and StandIn.TakeSounds
 * returns the sounds that were played. Each test loads its own starting scene, so a test does not
 * depend on where an earlier one stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class SceneTests
{
    /// <summary>
    /// GameObject.Find returns null for an unknown name, so a misspelled or missing text object
    /// fails the test with an exception rather than a false assert.
    /// </summary>
    static TextMeshProUGUI Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>();

    [Fact]
    public void OnTheTitleAClickStartsTheGameAndEscapeQuits()
    {
        // On the title, Scenes.button() plus a frame leaves the scene unchanged, and only the
        // mouse click starts the game.
        Play.Load("Title");
        Scenes.button();
        Play.Frames(1);
        Assert.Equal("Title", StandIn.scene);
        Play.Click(0);
        Assert.Equal("Game", StandIn.scene);

        Play.Load("Title");
        Play.Press(KeyCode.Escape);
        Assert.True(StandIn.quit);
    }

    [Fact]
    public void OneCopyOfTheMusicPlaysThroughEveryScene()
    {
        // Exactly one "theme" sound plays on the first load.
        Play.Load("Title");
        Assert.Equal(new List<string> { "theme" }, StandIn.TakeSounds());
        BackgroundMusic music = Object.FindObjectOfType<BackgroundMusic>();
        Play.Click(0);
        Play.Frames(60);
        Object.FindObjectOfType<Inventory>().EndGame();
        Play.Frames(1);
        Scenes.button();
        Play.Frames(1);

        Assert.Equal("Title", StandIn.scene);
        Assert.DoesNotContain("theme", StandIn.TakeSounds());
        // The same instance survives every scene change and keeps playing. No second "theme" plays
        // on the return to the title, so no duplicate player was started.
        Assert.Same(music, Object.FindObjectOfType<BackgroundMusic>());
        Assert.True(music.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void TheTitleTextsBlinkAndWobble()
    {
        Play.Load("Title");
        TextMeshProUGUI title = Text("Title Text"), start = Text("Start Text");
        var seen = new HashSet<Vector3>();
        for (int frame = 1; frame <= 300; frame++)
        {
            Play.Frames(1);
            // Alpha is |sin(t * 1.5)| with t = frame / 60; at frame 60 that is |sin 1.5| ≈ 0.997.
            Assert.Equal(Math.Abs(Math.Sin(frame / 60.0 * 1.5)), start.color.a, 3);
            Vector3 at = title.transform.localPosition;
            // The title drifts at most 8 units around (0, 200).
            Assert.InRange(at.x, -8f, 8f);
            Assert.InRange(at.y, 192f, 208f);
            seen.Add(at);
        }
        // More than 100 distinct positions in 300 frames rules out a title that only jumps between
        // a few points.
        Assert.True(seen.Count > 100);
    }

    [Fact]
    public void TheEndShowsTheScoreAndOnlyItsButtonGoesBackToTheTitle()
    {
        Play.Game();
        Object.FindObjectOfType<Inventory>().increaseScore();
        Object.FindObjectOfType<Inventory>().EndGame();
        Play.Frames(2);
        Assert.Equal("1", Text("Score").text);

        // A click on the end screen does nothing, and only the button returns to the title.
        Play.Click(0);
        Assert.Equal("End", StandIn.scene);
        Scenes.button();
        Play.Frames(1);
        Assert.Equal("Title", StandIn.scene);
        Play.Click(0);
        Play.Frames(1);
        // Starting a new game resets both the stored score and the displayed score to 0.
        Assert.Equal(0, GameData.score);
        Assert.Equal("0", Object.FindObjectOfType<Inventory>().scoreText.text);
    }

    [Fact]
    public void TheDistantPlanetStandsAtTheEdgeOfTheLoadedWorldAndTurns()
    {
        Play.Game();
        var planet = Object.FindObjectOfType<DistantPlanet>();
        Assert.True(new Vector3(0, 0, 2304) == planet.setDist.localPosition);
        // The scale grows with the distance: 2304 × 0.02 = 46.08.
        Assert.Equal(2304 * 0.02f, planet.setDist.localScale.x, 3);

        Play.Frames(60);
        Assert.True(Camera.main.transform.position == planet.rotator.position);
        // After 60 frames the rotator has turned 3 degrees (90 * 2 / 60) about the vertical axis,
        // so forward.x = sin 3° ≈ 0.0523.
        Assert.Equal(Math.Sin(90 * 2 / 60.0 * Math.PI / 180), planet.rotator.forward.x, 4);
        // The planet's forward points from the planet back toward the camera.
        Assert.True((planet.rotator.position - planet.setDist.position).normalized == planet.setDist.forward);
    }

    [Fact]
    public void AnAmbientClipPlaysEveryThreeToFourSeconds()
    {
        Play.Game();
        StandIn.TakeSounds();
        var times = new List<int>();
        for (int frame = 0; frame < 900; frame++)
        {
            Play.Frames(1);
            if (StandIn.TakeSounds().Any(s => s == "wind" || s == "birds" || s == "hum")) times.Add(frame);
        }
        // At 60 frames a second, 900 frames are 15 seconds, and 3 to 5 clips fit in that time.
        Assert.InRange(times.Count, 3, 5);
        // Gaps between consecutive clips must be 180 to 241 frames apart.
        Assert.All(times.Zip(times.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 180, 241));
    }

    [Fact]
    public void PlacersDelayRoutinePlacesGrowingBlocksOverTime()
    {
        ChunkManager chunkManager = Play.Game();
        Placer placer = Object.FindObjectOfType<Placer>();
        placer.StartCoroutine(placer.delay());
        // The coroutine marks (4, 4, 4) as growing at once, before any frame runs.
        Assert.True(chunkManager.activeTempBlocks.ContainsKey(new Vector3Int(4, 4, 4)));

        Play.Frames(40);
        Assert.Equal(1, chunkManager.GetBlock(new Vector3Int(1, 0, 0)));
        Assert.Equal(1, chunkManager.GetBlock(new Vector3Int(2, 0, 0)));
        Assert.True(chunkManager.activeTempBlocks.ContainsKey(new Vector3Int(3, 2, 0)));
        Assert.Equal(11, chunkManager.GetBlock(new Vector3Int(1, 1, 0)));

        Play.Frames(200);
        // By frame 240 the block at (1, 0, 0) has changed from type 1 to type 3, and the growing
        // block has settled as type 2.
        Assert.Equal(2, chunkManager.GetBlock(new Vector3Int(4, 4, 4)));
        Assert.Equal(3, chunkManager.GetBlock(new Vector3Int(1, 0, 0)));
    }
}
