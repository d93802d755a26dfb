/*
 * Networked loot drop. Spawn runs on the server: it fills the spawn fields before spawning, and
 * OnNetworkSpawn copies them into server-written network variables together with an absolute
 * despawn time on the server clock. Clients build the sprite lazily once the item id has arrived,
 * then bob, blink and ask the server for pickup when the local player is close. The server
 * rechecks the sender and hands out the item, and despawns the object on pickup or when time runs
 * out; taken keeps either path from despawning twice.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

// Beute-Prefab. Der Server setzt Item/Rarity/Seed; die Clients bauen das
// Aussehen lokal auf (ItemArt — Icons entstehen prozedural und rufen
// Texture-API auf, die im headless Batchmode gesperrt ist).
public class NetLoot : NetworkBehaviour
{
    private readonly NetworkVariable<FixedString32Bytes> netItem =
        new NetworkVariable<FixedString32Bytes>(default,
            NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    private readonly NetworkVariable<byte> netRarity =
        new NetworkVariable<byte>(0, NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server);
    private readonly NetworkVariable<int> netSeed =
        new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server);
    private readonly NetworkVariable<double> netDespawnAt =
        new NetworkVariable<double>(0, NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server);

    public const float Lifetime = 180f;      // despawns after 3 minutes
    const float BlinkTime = 15f;             // blinks through the final 15s
    const float PickupRadius = 0.9f;
    const float PickupSlack = 1f;            // server check (decoy cushion)
    const float PickupDelay = 1f;            // pops 1s after the kill

    string spawnItem;
    byte spawnRarity;
    int spawnSeed;
    SpriteRenderer sr;
    bool taken;
    float nextRequest;
    float spawnTime;

    public static NetLoot Spawn(GameBootstrap g, string itemId, Rarity rarity,
        int seed, Vector2 pos)
    {
        var go = Object.Instantiate(g.LootPrefab, pos, Quaternion.identity);
        go.name = "Loot_" + itemId;
        var loot = go.GetComponent<NetLoot>();
        // These must be set before Spawn below, because the server's OnNetworkSpawn reads them
        // during that call.
        loot.spawnItem = itemId;
        loot.spawnRarity = (byte)rarity;
        loot.spawnSeed = seed;
        go.GetComponent<NetworkObject>().Spawn();
        return loot;
    }

    public override void OnNetworkSpawn()
    {
        spawnTime = Time.time;
        if (!IsServer) return;
        netItem.Value = spawnItem;
        netRarity.Value = spawnRarity;
        netSeed.Value = spawnSeed;
        // An absolute server-clock deadline lets every peer derive the same remaining time from
        // its own view of ServerTime.
        netDespawnAt.Value = NetworkManager.ServerTime.Time + Lifetime;
    }

    bool TryBuild()
    {
        string item = netItem.Value.ToString();
        // The id stays empty until the variable syncs, so clients return false and retry each
        // frame.
        if (item.Length == 0) return false;
        sr = gameObject.AddComponent<SpriteRenderer>();
        sr.sprite = ItemArt.Icon(item, (Rarity)netRarity.Value);
        sr.sortingOrder = WorldSort.SortOrderFor(transform.position.y + 0.5f);
        return true;
    }

    void Update()
    {
        if (!IsSpawned) return;
        // Remaining seconds, shared by the server expiry check and the client blink.
        double ttl = netDespawnAt.Value - NetworkManager.ServerTime.Time;
        if (IsServer && ttl <= 0 && !taken)
        {
            taken = true;
            NetworkObject.Despawn();
            return;
        }
        var g = GameBootstrap.Instance;
        // Dedicated servers neither render loot nor pick it up.
        if (g != null && g.IsDedicated) return;
        if (sr == null && !TryBuild()) return;
        // bob + blink through the final seconds
        transform.localScale = Vector3.one *
            (0.5f + 0.06f * Mathf.Sin(Time.time * 4f));
        // Inside the last 15s the sprite shows for 0.3s of every 0.5s cycle; at Time 10.4, Repeat
        // gives 0.4, so it is hidden.
        sr.enabled = ttl > BlinkTime || Mathf.Repeat(Time.time, 0.5f) < 0.3f;
        TryPickup();
    }

    // Client → Server: Aufheben anfragen (Server prüft nochmal hart).
    void TryPickup()
    {
        if (taken || Time.time < nextRequest) return;
        if (Time.time - spawnTime < PickupDelay) return;  // just spawned
        var g = GameBootstrap.Instance;
        if (g == null || !g.CanPickUpLoot) return;
        if (Vector2.Distance(g.LocalPlayerPos, transform.position) > PickupRadius) return;
        // Throttles requests to one per 0.5s while the server has not yet answered.
        nextRequest = Time.time + 0.5f;
        RequestPickupRpc();
    }

    [Rpc(SendTo.Server)]
    void RequestPickupRpc(RpcParams rpcParams = default)
    {
        if (taken) return;
        ulong sender = rpcParams.Receive.SenderClientId;
        var npl = NetPlayer.ForClient(sender);
        if (npl == null || !npl.Alive || npl.Inside) return;
        // Allows up to 1.9 units instead of the client's 0.9, covering position lag between client
        // and server.
        if (Vector2.Distance(npl.Center, transform.position) > PickupRadius + PickupSlack)
            return;
        // If the player cannot receive the item, the loot stays in the world for later.
        if (!npl.ServerGiveItem(netItem.Value.ToString(), (Rarity)netRarity.Value,
                netSeed.Value))
            return;
        taken = true;  // Server prüft, gibt aus, despawnt
        Debug.Log("Beute: " + netItem.Value + " aufgehoben von Spieler " + sender);
        NetworkObject.Despawn();
    }
}
