using System;
using System.IO;
using Xunit;

// The game's state is static (as in Unity): every test that runs it shares one process-wide start,
// with its save files in a temporary folder.
public class GameFixture
{
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "dungeon-tests-" + Environment.ProcessId);

    public GameFixture()
    {
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        Host.Start();
    }
}

[CollectionDefinition("Engine")]
public class EngineCollection : ICollectionFixture<GameFixture>
{
}
