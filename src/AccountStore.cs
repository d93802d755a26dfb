// Serverseitige Spielerkonten: jedes Konto ist eine JSON-Datei im Kontoverzeichnis (persistentDataPath/accounts,
// überschreibbar mit -savedir).
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// JsonUtility reads and writes the public fields of this class, so renaming a field gives it a new
/// JSON key, and values stored under the old key are no longer loaded.
/// </summary>
[Serializable]
public class PlayerSave
{
    public string name;              // Original-Schreibweise
    public string salt, hash;        // PBKDF2 über dem Client-Hash
    public int    level = 1, xp;
    public bool   hasPos;  public float x, y;
    public string created, lastSeen;
    public float hp = -1f, maxHp = -1f;          // Vitalwerte (-1 = noch nicht gesetzt)
    public int   nextUid = 1;                    // Sachen-Schlüsselzähler
    public List<SavedItem> items  = new List<SavedItem>();       // Inventar
    public List<SavedChest> chests = new List<SavedChest>();     // Schatztruhen
}
[Serializable] public class SavedItem      // eine Sache, ID-basiert
{
    public int uid;                        // stabiler Schlüssel, auch für die Ausrüstung
    public string id;                      // Katalog-ID ("baseball_cap", "iron_sword")
    public int r;                          // Seltenheit
    public int   seed;                     // Grafik-Schlüssel älterer Konten
    public int   slot;
}
[Serializable] public class SavedChest
{
    public int id;
    public float x, y;
    public long expires;                   // Unix-Sekunden
    public List<SavedItem> items = new List<SavedItem>();
}

public static class AccountStore
{
    public enum LoginMode { Auto, Login, Register }

    public const int ProtocolVersion = 3;
    /// <summary>
    /// Accepts 3 to 16 characters drawn from ASCII letters, the German umlauts and ß, digits,
    /// underscore and hyphen; spaces and every other character fail.
    /// </summary>
    static readonly Regex NameRx = new Regex(@"^[A-Za-zÄÖÜäöüß0-9_\-]{3,16}$");
    static string dir;

    /// <summary>
    /// Resolved once, on first access, to the argument after -savedir or else an accounts folder
    /// under persistentDataPath; the folder is created if missing and the path is cached for the
    /// rest of the process.
    /// </summary>
    public static string Dir
    {
        get
        {
            if (dir == null)
            {
                dir = ArgValue("-savedir") ?? Path.Combine(Application.persistentDataPath, "accounts");
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
    }

    static string ArgValue(string key)
    {
        string[] a = Environment.GetCommandLineArgs();
        int i = Array.IndexOf(a, key);
        // Returns null when the key is absent or is the last argument, so "-savedir" given without
        // a value falls back to the default folder.
        return (i >= 0 && i + 1 < a.Length) ? a[i + 1] : null;
    }

    public static bool ValidName(string n) { return n != null && NameRx.IsMatch(n); }
    /// <summary>
    /// Lower-casing makes names case-insensitive: "Hero" and "hero" map to the same key, the same
    /// file and the same client hash.
    /// </summary>
    public static string Key(string n) { return n.ToLowerInvariant(); }
    static string PathFor(string n) { return Path.Combine(Dir, Key(n) + ".json"); }

    // null + broken=true: beschädigte Datei - die bleibt liegen
    public static PlayerSave Load(string name, out bool broken)
    {
        // A missing file yields null with broken false, which lets a caller tell a new name apart
        // from a damaged file.
        broken = false;
        string p = PathFor(name);
        if (!File.Exists(p)) return null;
        try { return JsonUtility.FromJson<PlayerSave>(File.ReadAllText(p)); }
        catch (Exception e) { Debug.LogError("Konto: " + p + " ist beschädigt: " + e.Message); broken = true; return null; }
    }

    public static void Save(PlayerSave s)
    {
        s.lastSeen = DateTime.UtcNow.ToString("o");
        string p = PathFor(s.name), tmp = p + ".tmp";
        // Writing to a .tmp file first means a failed write leaves the previous .json in place;
        // File.Move does not overwrite, so the old file has to be deleted before the rename.
        File.WriteAllText(tmp, JsonUtility.ToJson(s, true));
        if (File.Exists(p)) File.Delete(p);
        File.Move(tmp, p);
    }

    // Admin-Liste: Kontonamen, einer pro Zeile, # = Kommentar. Gilt ab dem nächsten Anmelden.
    public static bool IsAdmin(string name)
    {
        // The list is read on every call. On the first call the file is created with only a
        // comment line, and no one counts as admin. Lines are trimmed, and blank lines and lines
        // starting with # are skipped.
        string p = Path.Combine(Dir, "admins.txt");
        if (!File.Exists(p))
        {
            File.WriteAllText(p, "# Admins: ein Kontoname pro Zeile (Groß/Klein egal). Gilt ab dem nächsten Anmelden.\n");
            return false;
        }
        foreach (string zeile in File.ReadAllLines(p))
        {
            string t = zeile.Trim();
            if (t.Length > 0 && !t.StartsWith("#") && Key(t) == Key(name)) return true;
        }
        return false;
    }

    // Client-Hash: nur dieser geht über die Leitung, das Klartext-Passwort nicht
    public static string ClientHash(string name, string password)
    {
        // The lower-cased name and a fixed separator are hashed along with the password, so the
        // same password gives different hashes on different accounts; 32 bytes in Base64 are 44
        // characters.
        using (var sha = SHA256.Create())
            return Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Key(name) + ":MeinSpiel:" + password)));
    }

    public static void SetPassword(PlayerSave s, string clientHash)
    {
        // Each call draws a fresh 16-byte salt, so setting the same password again changes both
        // salt and hash.
        byte[] salt = new byte[16];
        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
        s.salt = Convert.ToBase64String(salt);
        s.hash = Derive(clientHash, salt);
    }

    public static bool CheckPassword(PlayerSave s, string clientHash)
    {
        // A record without a salt or a hash never matches any password.
        if (string.IsNullOrEmpty(s.salt) || string.IsNullOrEmpty(s.hash)) return false;
        string d = Derive(clientHash, Convert.FromBase64String(s.salt));
        // The loop indexes s.hash by d's length, so the lengths must match first; Derive output is
        // always 44 characters.
        if (d.Length != s.hash.Length) return false;
        int diff = 0;                                   // zeitkonstanter Vergleich
        for (int i = 0; i < d.Length; i++) diff |= d[i] ^ s.hash[i];
        return diff == 0;
    }

    static string Derive(string clientHash, byte[] salt)
    {
        // PBKDF2 with SHA-256, 20000 iterations and 32 output bytes; changing any of these stops
        // stored hashes from matching.
        using (var pb = new Rfc2898DeriveBytes(clientHash, salt, 20000, HashAlgorithmName.SHA256))
            return Convert.ToBase64String(pb.GetBytes(32));
    }

    // Handshake-Payload: "Version\nModus\nName\nClient-Hash"
    public static byte[] MakePayload(LoginMode mode, string name, string clientHash)
    {
        // The mode is sent as its integer value (Auto 0, Login 1, Register 2), for example
        // "3\n2\nHero\n<hash>" for a registration.
        return System.Text.Encoding.UTF8.GetBytes(ProtocolVersion + "\n" + (int)mode + "\n" + name + "\n" + clientHash);
    }
    public static bool ReadPayload(byte[] data, out int version, out LoginMode mode, out string name, out string clientHash)
    {
        version = 0; mode = LoginMode.Login; name = clientHash = null;
        if (data == null || data.Length == 0 || data.Length > 512) return false;
        string[] f = System.Text.Encoding.UTF8.GetString(data).Split('\n');
        if (f.Length < 1 || !int.TryParse(f[0], out version)) return false;
        // Returns true while name and clientHash are still null, so a caller must compare version
        // before using the other outputs.
        if (version != ProtocolVersion) return true;    // alter/fremder Client: Aufrufer lehnt mit Hinweis ab
        int m;
        // Exactly four fields are required, so a newline inside the name or the hash adds a field
        // and fails here.
        if (f.Length != 4 || !int.TryParse(f[1], out m)) return false;
        mode = (LoginMode)m; name = f[2].Trim(); clientHash = f[3];
        // The name is trimmed but not checked against NameRx here; the hash is taken as it is and
        // only has to be non-empty.
        return clientHash.Length > 0;
    }
}
