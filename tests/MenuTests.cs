using System.IO;
using System.Linq;
using Unity.Netcode;
using Xunit;

public class MenuTests
{
    // Job 1: the register page's input checks, then "Name und Passwort merken" on the next start.
    [Fact]
    public void RegisterChecksAndRememberedLogin()
    {
        string data;
        using (var h = new Harness())
        {
            data = h.Data;
            h.KeepData = true;
            Assert.Contains("KONTO ERSTELLEN", h.Screen());
            h.Run("type Name An", "click KONTO ERSTELLEN");
            Assert.Contains("Name: 3–16 Zeichen", h.Screen());
            h.Run("type Name Anna", "type Passwort abc", "click KONTO ERSTELLEN");
            Assert.Contains("Passwort: mindestens 4 Zeichen", h.Screen());
            h.Run("type Passwort geheim", "type Passwort wiederholen anders", "click KONTO ERSTELLEN");
            Assert.Contains("Die beiden Passwörter sind nicht gleich", h.Screen());
            h.Host();
            Assert.NotNull(h.Me);
        }
        using (var h = new Harness(data: data))
        {
            string screen = h.Screen();
            Assert.Contains("ANMELDEN", screen);
            // The password field holds the placeholder word, shown masked.
            Assert.Contains("***********", screen);
            Assert.Contains(UnityEngine.Object.FindObjectsByType<UnityEngine.UI.InputField>(UnityEngine.FindObjectsSortMode.None), f => f.text == "gespeichert");
            // The saved hash logs in without typing the password again.
            h.Run("click Als Host", "wait 1");
            Assert.Contains("Anna angemeldet", h.Log);
        }
    }

    // Without the remember box the hash is forgotten and the password field stays empty.
    [Fact]
    public void UntickedRememberForgetsThePassword()
    {
        string data;
        using (var h = new Harness())
        {
            data = h.Data;
            h.KeepData = true;
            h.Run("click Schon ein Konto", "type Name Anna", "type Passwort geheim", "click Name und Passwort merken", "click Als Host", "wait 1");
            Assert.NotNull(h.Me);
        }
        using (var h = new Harness(data: data))
        {
            string screen = h.Screen();
            Assert.Contains("Anna", screen);
            Assert.DoesNotContain("***", screen);
        }
    }

    // Job 2: host a game from the menu: account created, own player logged in, world entered.
    [Fact]
    public void HostFromMenuEntersTheWorld()
    {
        using var h = new Harness().Host();
        Assert.Contains("Server: neues Konto 'Anna' angelegt", h.Log);
        Assert.Contains("Anna angemeldet (Lv.1)", h.Log);
        string screen = h.Screen();
        Assert.Contains("100 / 100", screen);
        Assert.Contains("Lv. 1", screen);
        Assert.Contains("Spieler bei", screen);
        Assert.DoesNotContain("KONTO ERSTELLEN", screen);
    }

    // Job 3: a client that reaches no server is told so and stays in the menu.
    [Fact]
    public void ClientWithoutServerShowsWhy()
    {
        using var h = new Harness();
        h.Run("click Schon ein Konto", "type Name Anna", "type Passwort geheim", "click ANMELDEN");
        Assert.Contains("Melde an", h.Screen());
        h.Run("wait 0.5");
        string screen = h.Screen();
        Assert.Contains("Server nicht erreichbar (203.0.113.10:7777)", screen);
        Assert.False(h.Game.HasLocalPlayer);
        // The network is removed again, so a second try can start.
        h.Run("click ANMELDEN", "wait 0.5");
        Assert.Equal(2, h.Log.Split("getrennt: Server nicht erreichbar").Length - 1);
    }

    // Job 5: the server's login check through the approval callback, as a connecting client hits it.
    [Fact]
    public void ServerLoginCheck()
    {
        using var h = new Harness().Host();
        NetworkManager nm = NetworkManager.Singleton;
        string hash = AccountStore.ClientHash("Bert", "pass1");
        string Try(byte[] payload, ulong id = 5)
        {
            var res = new NetworkManager.ConnectionApprovalResponse();
            nm.ConnectionApprovalCallback(new NetworkManager.ConnectionApprovalRequest { Payload = payload, ClientNetworkId = id }, res);
            Assert.Equal(res.Approved, res.CreatePlayerObject);
            return res.Approved ? null : res.Reason;
        }
        Assert.Equal("Ungültige Anmeldedaten", Try(new byte[0]));
        Assert.StartsWith("Alte Spielversion", Try(System.Text.Encoding.UTF8.GetBytes("2\n1\nBert\nx")));
        Assert.StartsWith("Name ungültig", Try(AccountStore.MakePayload(AccountStore.LoginMode.Register, "B", hash)));
        // A remote client asking for Auto is only logged in, never registered.
        Assert.StartsWith("Kein Konto", Try(AccountStore.MakePayload(AccountStore.LoginMode.Auto, "Bert", hash)));
        Assert.Null(Try(AccountStore.MakePayload(AccountStore.LoginMode.Register, "Bert", hash), 5));
        // Approved but not attached yet: the name is taken.
        Assert.Equal("Dieser Spieler ist schon online", Try(AccountStore.MakePayload(AccountStore.LoginMode.Login, "bert", hash), 6));
        var dora = new PlayerSave { name = "Dora" };
        AccountStore.SetPassword(dora, AccountStore.ClientHash("Dora", "pass1"));
        AccountStore.Save(dora);
        Assert.Equal("Falsches Passwort", Try(AccountStore.MakePayload(AccountStore.LoginMode.Login, "Dora", hash)));
        Assert.Equal("Der Name ist schon vergeben", Try(AccountStore.MakePayload(AccountStore.LoginMode.Register, "Dora", hash), 8));
        Assert.Null(Try(AccountStore.MakePayload(AccountStore.LoginMode.Login, "DORA", AccountStore.ClientHash("Dora", "pass1")), 7));
        Assert.Equal("Dieser Spieler ist schon online", Try(AccountStore.MakePayload(AccountStore.LoginMode.Login, "anna", AccountStore.ClientHash("Anna", "geheim"))));
        File.WriteAllText(Path.Combine(AccountStore.Dir, "carl.json"), "{ kaputt");
        Assert.StartsWith("Konto-Datei beschädigt", Try(AccountStore.MakePayload(AccountStore.LoginMode.Register, "Carl", hash), 9));
        Assert.Equal("{ kaputt", File.ReadAllText(Path.Combine(AccountStore.Dir, "carl.json")));
    }
}
