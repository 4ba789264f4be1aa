// Stand-in for the game's gamemode asset: starting a fresh run (world, player, the picked trinkets).
using System.Runtime.CompilerServices;
using UnityEngine;

public class M_Gamemode : ScriptableObject
{
    public string gamemodeName = "Campaign";

    public string GetGamemodeName(bool forSave)
    {
        return forSave ? gamemodeName.ToLowerInvariant().Replace(' ', '_') : gamemodeName;
    }

    // Spawns the first level and the player, then activates the trinkets the save holds for this gamemode.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartFreshGamemode()
    {
        CL_GameManager.gMan.gamemode = this;
        CL_GameManager.gMan.SetPause(false);
        M_Level level = WorldLoader.instance.StartWorld();
        ENT_Player player = SpawnPlayer(level == null ? Vector3.zero : level.transform.position + Vector3.up);
        foreach (string name in StatManager.saveData.GetGamemodeTrinkets(GetGamemodeName(true)))
        {
            Trinket trinket = CL_AssetManager.GetTrinketAsset(name);
            if (trinket != null) trinket.Activate(player);
        }
    }

    // The player: body, camera (tagged MainCamera) and two hands under it. Its Start runs on the next frame.
    static ENT_Player SpawnPlayer(Vector3 position)
    {
        GameObject body = new GameObject("Player");
        body.transform.position = position;
        Transform camRoot = new GameObject("CamRoot").transform;
        camRoot.SetParent(body.transform, false);
        camRoot.localPosition = new Vector3(0f, 1.6f, 0f);
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.SetParent(camRoot, false);
        cam.AddComponent<Camera>();
        cam.AddComponent<CL_CameraControl>();
        cam.AddComponent<BaseCRTEffect>();
        Transform handRoot = new GameObject("InventoryHandRoot").transform;
        handRoot.SetParent(cam.transform, false);
        Transform effects = new GameObject("EffectsRoot").transform;
        effects.SetParent(cam.transform, false);
        Hand[] hands = new Hand[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject h = new GameObject(i == 0 ? "Hand_Left" : "Hand_Right");
            h.transform.SetParent(handRoot, false);
            hands[i] = h.AddComponent<Hand>();
            hands[i].handSprite = h.AddComponent<SpriteRenderer>();
            hands[i].handModel = h.transform;
        }
        ENT_Player player = body.AddComponent<ENT_Player>();
        player.camRoot = camRoot;
        player.camTransform = cam.transform;
        player.inventoryHandRoot = handRoot;
        player.effectsRoot = effects;
        player.hands = hands;
        body.AddComponent<Inventory>();
        return player;
    }
}
