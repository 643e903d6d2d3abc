using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the example's scenes as a player would.
static class Play
{
    public static void Load(string scene, int seed = 1)
    {
        Scenes.Register();
        Random.InitState(seed);
        StandIn.Load(scene);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) StandIn.Step();
    }
}
