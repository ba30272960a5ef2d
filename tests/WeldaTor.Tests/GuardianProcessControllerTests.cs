/*
 * Drives GuardianProcessController and counts processes named WeldaTor.Guardian to check that a
 * repeated Start keeps one process, Restart replaces it with a new one and Stop leaves none. PATH
 * and the working directory are changed for the test and restored in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WeldaTor.Helpers;
using Xunit;

namespace WeldaTor.Tests;

public class GuardianProcessControllerTests
{
    private const string Name = "WeldaTor.Guardian";

    /// <summary>
    /// Process ids are compared rather than counts alone, so a replaced process can be told apart
    /// from the old one.
    /// </summary>
    private static int[] Running() => Process.GetProcessesByName(Name).Select(p => p.Id).ToArray();

    [Fact]
    public void StartRestartStop_KeepOneWatchdogRunning_ThenNone()
    {
        string? oldPath = Environment.GetEnvironmentVariable("PATH");
        // Putting the stubs folder first means programs there are found before any of the same
        // name elsewhere on PATH.
        Environment.SetEnvironmentVariable("PATH", TestServer.StubsFolder() + Path.PathSeparator + oldPath);
        // On Linux the Program Files (x86) folder is empty, so the working directory is
        // WeldaTor/WeldaTor under the current one (the test's bin folder holds a file WeldaTor).
        string oldDirectory = Environment.CurrentDirectory;
        Environment.CurrentDirectory = Directory.CreateTempSubdirectory("weldator-guardian-").FullName;
        Directory.CreateDirectory(Path.Combine("WeldaTor", "WeldaTor"));
        var controller = new GuardianProcessController();
        try
        {
            controller.Start();
            Assert.True(TestServer.WaitFor(() => Running().Length == 1));
            int first = Running()[0];

            // The second Start must leave the very same process, with the same id, and start no
            // other.
            controller.Start();
            Assert.Equal(new[] { first }, Running());

            controller.Restart();
            // Restart passes only once exactly one process runs and its id differs from the first.
            Assert.True(TestServer.WaitFor(() => Running().Length == 1 && Running()[0] != first));

            controller.Stop();
            Assert.True(TestServer.WaitFor(() => Running().Length == 0));
        }
        finally
        {
            // Kills anything a failed assertion left running; the temporary folder is deleted
            // while still current, and then the old directory is restored.
            foreach (Process process in Process.GetProcessesByName(Name))
                process.Kill();
            Environment.SetEnvironmentVariable("PATH", oldPath);
            Directory.Delete(Environment.CurrentDirectory, true);
            Environment.CurrentDirectory = oldDirectory;
        }
    }
}
