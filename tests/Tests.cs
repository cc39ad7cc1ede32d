using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The engine is static: each test starts from an empty world and leaves one behind.
public abstract class SceneTest : System.IDisposable
{
    public void Dispose() => Engine.Quit();

    protected static void Frames(int count, float deltaTime = 1f)
    {
        for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
    }
}
