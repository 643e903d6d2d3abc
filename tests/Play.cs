using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the example's scenes as a player would.
static class Play
{
    public static void Load(string scene, int seed = 1)
    {
        Scenes.Register();
        UnityEngine.Random.InitState(seed);
        StandIn.Load(scene);
    }

    // The Game scene, with the player landed on the island.
    public static ChunkManager Game()
    {
        Load("Game");
        Frames(30);
        return Object.FindObjectOfType<ChunkManager>();
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) StandIn.Step();
    }

    public static void Click(int button)
    {
        StandIn.Click(button);
        StandIn.Step();
    }

    public static void Press(KeyCode key)
    {
        StandIn.Press(key);
        StandIn.Step();
    }

    // Turns the player and tilts the camera to look at the point.
    public static void LookAt(Vector3 point)
    {
        Transform camera = Camera.main.transform;
        Vector3 to = point - camera.position, now = camera.forward;
        StandIn.SetAxis("Mouse X", (Degrees(to.x, to.z) - Degrees(now.x, now.z)) / 2);
        StandIn.SetAxis("Mouse Y", (Degrees(to.y, Math.Sqrt(to.x * to.x + to.z * to.z)) - Degrees(now.y, Math.Sqrt(now.x * now.x + now.z * now.z))) / 2);
        StandIn.Step();
    }

    static float Degrees(double y, double x) => (float)(Math.Atan2(y, x) * 180 / Math.PI);

    // Where the blocks of the type lie, in all the chunks made so far.
    public static List<Vector3Int> Find(ChunkManager chunkManager, int type)
    {
        var found = new List<Vector3Int>();
        foreach (var (coord, chunk) in chunkManager.chunks)
            for (int i = 0; i < 4096; i++)
            {
                var at = new Vector3Int(i / 256, i / 16 % 16, i % 16);
                if (chunk.GetVoxel(at) == type) found.Add(chunkManager.GetGlobalPosition(at, coord));
            }
        return found;
    }

    public static int Count(ChunkManager chunkManager, int type) => Find(chunkManager, type).Count;
}
