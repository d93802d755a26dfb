using System.IO;
using UnityEngine;
using Xunit;

public class UpdateTests
{
    // Job 18 (Windows): a newer build is announced in the menu; the update is downloaded and
    // unpacked, and the installer script is written for after the game has quit.
    [Fact]
    public void WindowsUpdateDownloadsAndInstalls()
    {
        using var h = new Harness("WindowsPlayer", updates: true);
        h.Run("wait 0.5");
        string screen = h.Screen();
        Assert.Contains("Neue Version verfügbar", screen);
        Assert.Contains("Später", screen);
        h.Run("click JETZT AKTUALISIEREN", "wait 1");
        string temp = Path.Combine(Application.temporaryCachePath, "update");
        Assert.True(File.Exists(Path.Combine(temp, "neu", "MeinSpiel", "MeinSpiel.exe")));
        Assert.Contains("MeinSpiel.exe", File.ReadAllText(Path.Combine(temp, "update.bat")));
    }

    // Job 18 (Android): with no Java VM the installer cannot be reached, so the browser opens the
    // download; without an update server nothing is shown.
    [Fact]
    public void AndroidUpdateFallsBackToTheBrowser()
    {
        using (var h = new Harness("Android", updates: true))
        {
            h.Run("wait 0.5", "click JETZT AKTUALISIEREN", "wait 0.5");
            Assert.Contains("Download startet", h.Screen());
            Assert.Contains("https://updates.example/downloads/MeinSpiel.apk?t=", h.Log);
        }
        using (var h = new Harness("Android"))
        {
            h.Run("wait 0.5");
            Assert.DoesNotContain("Neue Version", h.Screen());
        }
    }

    // Job 18: this version is build 1 (build.txt); a server with build 1 offers nothing.
    [Fact]
    public void TheSameBuildIsNoUpdate()
    {
        using var h = new Harness("WindowsPlayer", version: "{\"protocol\":3,\"androidBuild\":1,\"windowsBuild\":1}");
        h.Run("wait 0.5");
        Assert.DoesNotContain("Neue Version", h.Screen());
    }
}
