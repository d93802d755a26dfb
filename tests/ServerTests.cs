/*
 * Runs the start program as a dedicated server in a child process, feeds it a fixed command script
 * on standard input, then checks its collected output, exit code and the accounts folder it
 * creates.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class ServerTests
{
    // Job 4: the start program with -server runs the dedicated server: accounts folder, world,
    // status screen and log, and it quits cleanly.
    [Fact]
    public void DedicatedServerStarts()
    {
        // A new folder name for each run keeps accounts from earlier runs out of the check.
        string dir = Path.Combine(Path.GetTempPath(), "meinspiel-server-" + Guid.NewGuid().ToString("N"));
        var psi = new ProcessStartInfo("dotnet", $"MeinSpielStart.dll -server -port 7791 -savedir {dir}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        psi.Environment["MEINSPIEL_DATA"] = dir + "-data";
        using Process p = Process.Start(psi);
        p.StandardInput.Write("wait 1\nscreen\nquit\n");
        // Closing input after the script means the child reads no further commands.
        p.StandardInput.Close();
        // Reading all output before waiting keeps a full output pipe from blocking the child.
        string output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(30000));
        Assert.Equal(0, p.ExitCode);
        Assert.Contains("Server: Konten liegen in " + dir, output);
        Assert.Contains("Netzwerk: Server läuft auf Port 7791", output);
        Assert.Contains("Welt: 23 Objekte", output);
        Assert.Contains("[UI] SERVER läuft auf Port 7791 / Spieler online: 0 / Monster: 0", output);
        Assert.DoesNotContain("[ERROR]", output);
        Assert.True(Directory.Exists(dir));
        Directory.Delete(dir, true);
    }
}
