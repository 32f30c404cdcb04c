using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test starts as a fresh run on a fresh device: no objects, time at zero, no profile, its own PlayerPrefs folder.
public abstract class TestHost : IDisposable
{
    /// <summary>
    /// Host and PlayerProfile.Current are static and shared by all tests, which is why parallel
    /// runs are off.
    /// </summary>
    protected TestHost()
    {
        Host.Reset();
        PlayerProfile.Current = null;
        GamePlay.Game.PlayMode = GamePlay.Game.Mode.Offline;
        // Each test gets its own folder under the temp path. Dispose deletes it.
        Host.DataPath = Path.Combine(Path.GetTempPath(), "treasure-hunt-tests", Guid.NewGuid().ToString("N"));
    }

    public virtual void Dispose()
    {
        Host.Reset();
        // The folder exists only if the test wrote to it.
        if (Directory.Exists(Host.DataPath))
            Directory.Delete(Host.DataPath, true);
    }
}
