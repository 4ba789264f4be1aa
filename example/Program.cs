// The host's part: builds the game's world, loads the plug-in, picks bindings, plays one run and ends it.
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

public static class Host
{
    private static UI_TrinketPicker _picker;

    // Builds the stand-in world and loads the plug-in, once per process.
    public static void Boot()
    {
        if (_picker != null) return;
        GameContent.Build();
        Chainloader.LoadPlugins(typeof(BrisaVio.BrisaVioPlugin).Assembly);
        FrameDriver.Frame();
        _picker = Resources.FindObjectsOfTypeAll<UI_TrinketPicker>()[0];
    }

    // Opens the picker, selects exactly the trinkets named (id or title) and closes it.
    public static UI_TrinketPicker Pick(params string[] names)
    {
        _picker.gameObject.SetActive(true);
        foreach (Trinket t in _picker.selectedTrinkets.ToArray()) _picker.DeselectTrinket(t);
        foreach (string name in names)
        {
            Trinket found = _picker.trinkets.Find(t => string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.title, name, StringComparison.OrdinalIgnoreCase));
            if (found == null) Console.WriteLine("No trinket named '" + name + "'.");
            else _picker.SelectTrinket(found);
        }
        _picker.gameObject.SetActive(false);
        return _picker;
    }

    // Starts a fresh gamemode; the player's Start runs in the first frame.
    public static ENT_Player StartRun()
    {
        CL_GameManager.gMan.gamemode.StartFreshGamemode();
        FrameDriver.Frame();
        return ENT_Player.GetPlayer();
    }

    public static void EndRun()
    {
        ENT_Player player = ENT_Player.GetPlayer();
        if (player != null) UnityEngine.Object.Destroy(player.gameObject);
        FrameDriver.Frame();
    }

    public static void Main(string[] args)
    {
        Boot();
        Pick(args);
        StartRun();
        FrameDriver.Run(5f);
        Console.WriteLine("---- HUD");
        foreach (string line in FrameDriver.Drawn) Console.WriteLine(line);
        EndRun();
        Console.WriteLine("---- run ended");
    }
}
