// The Unity player's part: builds the Title, Game and End scenes in code, as their scene files would hold
// them, with blank materials and silent clips standing for the art and sound, and runs frames on typed input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Keeps the three scene builders, which Register hands to StandIn by scene name, together with the
/// on-screen button action and the texts that Status reads back.
/// </summary>
public static class Scenes
{
    // What the scene's on-screen button does when pressed.
    public static Action button;

    /// <summary>
    /// Filled by Text and emptied by Canvas, so after a build it holds only that scene's texts;
    /// destroyed ones compare equal to null and Status skips them.
    /// </summary>
    static readonly List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();

    public static void Register()
    {
        StandIn.AddScene("Title", BuildTitle);
        StandIn.AddScene("Game", BuildGame);
        StandIn.AddScene("End", BuildEnd);
    }

    static Material Blank(string name) => new Material(Shader.Find("Standard")) { name = name };

    /// <summary>
    /// Mono at 44100 samples a second, not streamed: 600 s gives 26,460,000 samples, and a 0.5 s
    /// note gives 22,050.
    /// </summary>
    static AudioClip Silent(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    static RectTransform Canvas()
    {
        // Every builder calls Canvas before Text, so the texts of the scene before are dropped
        // here.
        texts.Clear();
        var canvas = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
        canvas.sizeDelta = new Vector2(1920, 1080);
        return canvas;
    }

    static TextMeshProUGUI Text(string name, Transform canvas, string text, float y)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
        go.transform.SetParent(canvas);
        // y is local to the canvas: the title puts its two texts at 200 above and -200 below.
        go.transform.localPosition = new Vector3(0, y, 0);
        var tmp = go.GetComponent<TextMeshProUGUI>();
        tmp.text = text;
        texts.Add(tmp);
        return tmp;
    }

    static ClickScene Click(string sceneName, bool clickAnywhere)
    {
        var click = new GameObject("Click Scene").AddComponent<ClickScene>();
        click.sceneName = sceneName;
        click.clickAnywhere = clickAnywhere;
        // Each call replaces button, so the button command reaches only the ClickScene built last.
        button = click.FromButton;
        return click;
    }

    /// <summary>
    /// Title: ten minutes of silent theme for BackgroundMusic, a wobbling title, a blinking prompt
    /// and a ClickScene that loads Game on a click anywhere.
    /// </summary>
    static void BuildTitle()
    {
        var music = new GameObject("Background Music", typeof(AudioSource));
        music.GetComponent<AudioSource>().clip = Silent("theme", 600);
        music.AddComponent<BackgroundMusic>();

        RectTransform canvas = Canvas();
        Text("Title Text", canvas, "Title", 200).gameObject.AddComponent<Wobble>().wobbleIntensity = 8;
        Text("Start Text", canvas, "Click to start", -200).gameObject.AddComponent<TextBlink>();
        new GameObject("Title", typeof(Title));
        Click("Game", true);
    }

    /// <summary>
    /// The layer table in Physics is static, so this setup persists after Game is left, and running
    /// it again on a later load sets the same values.
    /// </summary>
    static void BuildGame()
    {
        // Layer 9, the player's, collides with layer 8 alone.
        for (int layer = 0; layer < 32; layer++) Physics.IgnoreLayerCollision(9, layer, layer != 8);

        var control = new GameObject("Control").AddComponent<Control>();
        control.blockFace = 6;
        control.destroyBlock = 7;
        control.playerSolid = 8;
        control.seedGlyphs = Enumerable.Range(0, 9).Select(i => Blank("glyph" + i)).ToArray();

        var growing = new GameObject("Growing", typeof(MeshRenderer), typeof(BoxCollider)) { layer = 7 };
        growing.GetComponent<MeshRenderer>().material = Blank("growing");
        growing.AddComponent<Growing>().renderers = new List<Renderer> { growing.GetComponent<MeshRenderer>() };
        StandIn.MarkAsset(growing);

        var player = new GameObject("Player", typeof(CharacterController)) { layer = 9 };
        player.transform.position = new Vector3(0, 4, 0);
        var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        camera.transform.SetParent(player.transform);
        camera.transform.localPosition = new Vector3(0, 0.57f, 0);
        player.AddComponent<PlayerFlyController>().camera = camera.transform;

        var world = new GameObject("World");
        var chunkManager = world.AddComponent<ChunkManager>();
        chunkManager.player = player.transform;
        // 102 materials, the six faces of type 1 first, then type 2 and so on: type t, face f is
        // at index (t - 1) * 6 + f, so block3_2 is at 14.
        chunkManager.blockMaterials = (from type in Enumerable.Range(1, 17) from face in Enumerable.Range(0, 6) select Blank($"block{type}_{face}")).ToList();
        chunkManager.moldMaterials = Enumerable.Range(0, 6).Select(face => Blank("mold" + face)).ToList();
        chunkManager.tempBlockPrefab = growing;
        chunkManager.musicNotes = Enumerable.Range(0, 7).Select(i => Silent("note" + i, 0.5f)).ToArray();
        world.AddComponent<Mold>().starMoldSound = Silent("mold", 1);
        world.AddComponent<Placer>();

        RectTransform canvas = Canvas();
        var inventory = canvas.gameObject.AddComponent<Inventory>();
        inventory.scoreText = Text("Score", canvas, "0", 500);
        inventory.heartText = Text("Hearts", canvas, "3", 450);
        var list = canvas.gameObject.AddComponent<BottomEdgeImageList>();
        list.canvasRect = canvas;
        var icon = new GameObject("Icon", typeof(RectTransform), typeof(Image));
        ((RectTransform)icon.transform).sizeDelta = new Vector2(50, 50);
        StandIn.MarkAsset(icon);
        list.imagePrefab = (RectTransform)icon.transform;
        list.textPrefab = new GameObject("Count", typeof(RectTransform), typeof(TextMeshProUGUI));
        StandIn.MarkAsset(list.textPrefab);

        var planet = new GameObject("Distant Planet").AddComponent<DistantPlanet>();
        planet.rotator = new GameObject("Rotator").transform;
        planet.rotator.SetParent(planet.transform);
        planet.setDist = new GameObject("Planet", typeof(MeshRenderer)).transform;
        planet.setDist.SetParent(planet.rotator);
        planet.rotationSpeed = new Vector3(0, 2, 0);
        planet.size = 0.02f;

        var ambient = new GameObject("Ambient", typeof(AudioSource)).AddComponent<RandomAudioPlayer>();
        ambient.audioSource = ambient.GetComponent<AudioSource>();
        ambient.audioClips = new[] { Silent("wind", 2), Silent("birds", 2), Silent("hum", 2) };
    }

    /// <summary>
    /// End: a score text filled by EndSetScore and a ClickScene back to Title with clickAnywhere
    /// off, which the button command presses.
    /// </summary>
    static void BuildEnd()
    {
        Text("Score", Canvas(), "0", 0).gameObject.AddComponent<EndSetScore>();
        Click("Title", false);
    }

    // One line of what the screen would show.
    public static string Status()
    {
        var line = new List<string> { $"{StandIn.scene} t={Time.time:0.00}" };
        List<string> sounds = StandIn.TakeSounds();
        // Repeats are folded in order of first appearance: note1, note1, mold prints "sounds note1
        // x2 mold"; when there are none, the part is left out.
        if (sounds.Count > 0) line.Add("sounds " + string.Join(" ", sounds.GroupBy(s => s).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key)));
        var chunkManager = Object.FindObjectOfType<ChunkManager>();
        // Outside Game, or before its ChunkManager exists, the line lists the scene's texts with
        // their alpha and local position instead.
        if (StandIn.scene != "Game" || chunkManager == null)
        {
            line.AddRange(texts.Where(t => t != null).Select(t => $"\"{t.text}\" alpha {t.color.a:0.00} at {t.transform.localPosition}"));
            return string.Join(" | ", line);
        }
        var controller = chunkManager.player.GetComponent<CharacterController>();
        line.Add($"player {chunkManager.player.position} {(controller.isGrounded ? "grounded" : "in the air")}");
        line.Add($"cursor {Cursor.lockState}");
        var inventory = Object.FindObjectOfType<Inventory>();
        line.Add($"hearts {inventory.heartText.text} score {inventory.scoreText.text}");
        var icons = new List<string>();
        float height = ((RectTransform)inventory.transform).rect.height;
        foreach (Transform child in inventory.transform)
            if (child.GetComponent<Image>() is Image image)
            {
                var rect = (RectTransform)child;
                // With a 1080 height and a 50-unit icon the limit is -540 + 25 + 1 = -514; an icon
                // whose y is above that is marked raised.
                bool raised = rect.anchoredPosition.y > -height / 2 + rect.sizeDelta.y / 2 + 1;
                // The count is the first child's text; with no child, FirstOrDefault gives null
                // and nothing follows the x.
                string count = child.Cast<Transform>().Select(t => t.GetComponent<TextMeshProUGUI>().text).FirstOrDefault();
                icons.Add($"{image.material.name} x{count}{(raised ? " raised" : "")}");
            }
        line.Add("seeds " + (icons.Count > 0 ? string.Join(", ", icons) : "none"));
        var types = new SortedDictionary<int, int>();
        int molded = 0;
        foreach (var (coord, chunk) in chunkManager.chunks)
        {
            // Chunks with no blocks, or with no live object named Chunk_x_y_z, are left out of the
            // counts.
            if (chunk.blockCount == 0 || GameObject.Find($"Chunk_{coord.x}_{coord.y}_{coord.z}") == null) continue;
            foreach (Chunk.VoxelData voxel in chunk.voxels)
            {
                if (voxel.type == 0) continue;
                // SortedDictionary lists types in rising order, as in "blocks 1:40 3:2"; molded
                // counts the voxels of a non-zero type whose isMold is set.
                types[voxel.type] = types.GetValueOrDefault(voxel.type) + 1;
                if (voxel.isMold) molded++;
            }
        }
        line.Add("blocks " + string.Join(" ", types.Select(t => $"{t.Key}:{t.Value}")));
        line.Add($"growing {chunkManager.activeTempBlocks.Count}");
        line.Add($"molded {molded}");
        return string.Join(" | ", line);
    }
}

public static class Program
{
    /// <summary>
    /// Prints a status after Title loads and after each command that runs; reading stops at the end
    /// of input or once Application.Quit has been called.
    /// </summary>
    public static void Main()
    {
        Scenes.Register();
        StandIn.Load("Title");
        Console.WriteLine(Scenes.Status());
        string command;
        while (!StandIn.quit && (command = Console.ReadLine()) != null)
        {
            string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try
            {
                Run(words);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine($"cannot run \"{command}\": frames N, hold KEY, release KEY, press KEY, click 0|1, axis NAME VALUE, button");
                continue;
            }
            Console.WriteLine(Scenes.Status());
        }
        if (StandIn.quit) Console.WriteLine("quit");
    }

    /// <summary>
    /// Only press, click and button step a frame themselves, so that input is in place for the
    /// frame that follows; hold, release and axis only change input until frames runs.
    /// </summary>
    static void Run(string[] words)
    {
        switch (words[0])
        {
            case "frames":
                // Stops early once the game quits; a count of zero or less runs no frame.
                for (int i = int.Parse(words[1]); i > 0 && !StandIn.quit; i--) StandIn.Step();
                break;
            case "hold":
                StandIn.Hold(Enum.Parse<KeyCode>(words[1]));
                break;
            case "release":
                StandIn.Release(Enum.Parse<KeyCode>(words[1]));
                break;
            case "press":
                StandIn.Press(Enum.Parse<KeyCode>(words[1]));
                StandIn.Step();
                break;
            case "click":
                StandIn.Click(int.Parse(words[1]));
                StandIn.Step();
                break;
            case "axis":
                // All words but the last form the name, so "axis Mouse X 0.5" sets "Mouse X" to
                // 0.5; the invariant culture keeps '.' as the decimal point.
                StandIn.SetAxis(string.Join(" ", words[1..^1]), float.Parse(words[^1], CultureInfo.InvariantCulture));
                break;
            case "button":
                Scenes.button?.Invoke();
                StandIn.Step();
                break;
            default:
                throw new ArgumentException(words[0]);
        }
    }
}
