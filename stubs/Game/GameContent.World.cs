// Not a game class: the world half of the stand-in's content set (denizens, entities, levels, regions, weather, lighting).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public static partial class GameContent
{
    static WKAssetDatabase world;

    static void BuildWorld()
    {
        world = CL_AssetManager.GetFullCombinedAssetDatabase();

        GameObject roach = DenizenAsset<DEN_Roach>("Denizen_Roach", new Color(0.4f, 0.25f, 0.1f));
        DenizenAsset<DEN_Roach>("Denizen_Roach_Gold", new Color(1f, 0.8f, 0.1f));
        DenizenAsset<DEN_Roach>("Denizen_Roach_Lemon", new Color(0.9f, 1f, 0.3f));
        DenizenAsset<DEN_GiantRoach>("Denizen_GiantRoach", new Color(0.3f, 0.2f, 0.1f));
        GameObject crawler = DenizenAsset<DEN_Crawler>("Denizen_Crawler", Color.gray);
        DenizenAsset<DEN_BasicNavigator>("Denizen_Phage", new Color(0.5f, 0.8f, 0.3f));
        GameObject barnacle = DenizenAsset<DEN_BasicDenizen>("Denizen_Barnacle", new Color(0.6f, 0.5f, 0.4f));
        DenizenAsset<DEN_BasicFlier>("Denizen_Mask", Color.white);
        DenizenAsset<DEN_Face>("Denizen_Face", new Color(0.9f, 0.8f, 0.7f));
        DenizenAsset<DEN_Hunter>("Denizen_Hunter", Color.red);
        DenizenAsset<DEN_DeathFloor>("Denizen_DeathFloor", Color.black);
        DenizenAsset<DEN_Mother>("Denizen_Matriarch", new Color(0.5f, 0.1f, 0.3f));
        GameObject remains = Shell("Denizen_Remains");
        Model(remains, "Remains", Vector3.zero, new Color(0.8f, 0.8f, 0.7f));
        world.denizenPrefabs.Add(Asset(remains));

        GameObject jack = Shell("Entity_Jack");
        jack.AddComponent<DEN_BasicDenizen>();
        Model(jack, "Jack", Vector3.up, new Color(0.2f, 0.6f, 0.2f));
        world.entityPrefabs.Add(Asset(jack));
        GameObject valve = Shell("Entity_Wheel_Valve");
        Model(valve, "Valve", Vector3.zero, Color.red);
        world.entityPrefabs.Add(Asset(valve));

        GameObject start = Level("Level_Silo_Start", "Silo_Start", false);
        Handhold(start, "Handhold_A", new Vector3(1.5f, 2f, 3f));
        Handhold(start, "Handhold_B", new Vector3(-1.5f, 3f, 3f));
        Lamp(start, "Lamp_Ceiling", new Vector3(0f, 6f, 5f));
        GameObject button = Fixture<CL_Button>(start, "Button_Lift", new Vector3(2f, 1f, 4f)).gameObject;
        Model(button, "Button", Vector3.zero, Color.green);
        UT_AudioClipHandler clips = button.AddComponent<UT_AudioClipHandler>();
        clips.source = button.AddComponent<AudioSource>();
        clips.clips.Add(Clip("button_press"));
        Prop(start, "Prop_Crate", new Vector3(3f, 0f, 2f));
        Prop(start, "Prop_Barrel", new Vector3(-3f, 0f, 2f));
        WaveZone(start, "WaveZone_Silo", crawler);
        Finish(start);

        GameObject pipes = Level("Level_Pipeworks_Shaft", "Pipeworks_Shaft", false);
        Handhold(pipes, "Handhold_Pipe", new Vector3(0f, 2f, 3f));
        Lamp(pipes, "Lamp_Pipe", new Vector3(0f, 6f, 6f));
        Prop(pipes, "Prop_Box", new Vector3(2f, 0f, 3f));
        UT_SPT_Spawner spawner = Fixture<UT_SPT_Spawner>(pipes, "Spawner_Roaches", new Vector3(0f, 0f, 10f));
        spawner.spawnTable = new SpawnTable();
        SpawnTable.SpawnTableAsset entry = new SpawnTable.SpawnTableAsset { name = "roach" };
        entry.prefabs.Add(roach);
        spawner.spawnTable.spawnList.Add(entry);
        WaveZone(pipes, "WaveZone_Pipes", crawler);
        Finish(pipes);

        GameObject hot = Level("Level_Hotzone_Furnace", "Hotzone_Furnace", false, crawler);
        Fixture<UT_Heater>(hot, "Heater_Furnace", new Vector3(0f, 0f, 8f)).radius = 2f;
        Fixture<UT_EventZone>(hot, "HotZone_Exit", new Vector3(0f, 0f, 20f));
        Lamp(hot, "Lamp_Furnace", new Vector3(0f, 6f, 6f));
        Finish(hot);

        GameObject trough = Level("Level_Trough_Sump", "Trough_Sump", false, crawler, barnacle);
        Lamp(trough, "Lamp_Sump", new Vector3(0f, 6f, 6f));
        Finish(trough);

        GameObject breakroom = Level("Level_Breakroom_Interlude", "Breakroom_Interlude", true);
        Model(Fixture<UT_PerkGiver>(breakroom, "Upgrade_Console", new Vector3(0f, 0f, 3f)).gameObject, "Console", Vector3.zero, Color.blue);
        Lamp(breakroom, "Lamp_Breakroom", new Vector3(0f, 6f, 6f));
        Finish(breakroom);

        GameObject loaderObject = new GameObject("WorldLoader");
        WorldLoader loader = loaderObject.AddComponent<WorldLoader>();
        loader.worldRegions.Add(Region("Region_Silos", Subregion("Silo_Entrance", start)));
        loader.worldRegions.Add(Region("Region_Interlude_Break", Subregion("Breakroom", breakroom)));
        loader.worldRegions.Add(Region("Region_Pipeworks", Subregion("Pipeworks", pipes)));
        M_Subregion furnace = Subregion("Furnace", hot);
        furnace.levelGroups.Add(new M_Subregion.LevelGroup { levels = new List<GameObject> { trough } });
        loader.worldRegions.Add(Region("Region_Hotzone", furnace));
        loader.worldRegions.Add(Region("Region_Abyss"));
        Object.DontDestroyOnLoad(loaderObject);

        GameObject snow = Shell("Weather_Snow");
        Model(snow, "Snow", Vector3.zero, Color.white);
        Asset(snow);
        SessionEventModule_Weather weather = ScriptableObject.CreateInstance<SessionEventModule_Weather>();
        weather.name = "SessionEvent_Snowstorm";
        weather.weatherObjectAsset = snow;
        weather.weatherDebuff = new BuffContainer { id = "weather_snowstorm", desc = "Snowstorm", buffTime = 600f };
        weather.weatherDebuff.buffs.Add(new BuffContainer.Buff { id = "freezing", amount = 0.15f, maxAmount = 0.15f });
        weather.weatherDebuff.buffs.Add(new BuffContainer.Buff { id = "addSpeed", amount = -0.05f, maxAmount = -0.05f });

        Object.DontDestroyOnLoad(new GameObject("AudioManager", typeof(AudioManager)));
        GameObject sun = new GameObject("Sun");
        Light sunLight = sun.AddComponent<Light>();
        sunLight.type = LightType.Directional;
        Object.DontDestroyOnLoad(sun);
        RenderSettings.sun = sunLight;
        RenderSettings.ambientLight = new Color(0.35f, 0.35f, 0.4f);
        RenderSettings.fog = true;
        LightmapSettings.lightmaps = new[] { new LightmapData { lightmapColor = new Texture2D(4, 4) } };
    }

    // An inactive GameObject: components added to it run no Awake until it is cloned.
    static GameObject Shell(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static GameObject Asset(GameObject go)
    {
        FrameDriver.MakeAsset(go);
        Addressables.RegisterAsset(go.name, go);
        return go;
    }

    // A visible part: a child with its own mesh and material.
    static Renderer Model(GameObject parent, string name, Vector3 localPosition, Color color)
    {
        GameObject model = new GameObject(name + "_Model");
        model.transform.SetParent(parent.transform, false);
        model.transform.localPosition = localPosition;
        model.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name + "_Mesh" };
        MeshRenderer renderer = model.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name + "_Material", color = color };
        return renderer;
    }

    static GameObject DenizenAsset<T>(string name, Color color) where T : Denizen
    {
        GameObject go = Shell(name);
        go.AddComponent<T>();
        Model(go, name.Replace("Denizen_", ""), Vector3.up * 0.5f, color);
        world.denizenPrefabs.Add(Asset(go));
        return go;
    }

    static AudioClip Clip(string name)
    {
        AudioClip clip = AudioClip.Create(name, 4410, 1, 44100, false);
        clip.name = name;
        return clip;
    }

    static GameObject Level(string name, string levelName, bool safeArea, params GameObject[] placed)
    {
        GameObject go = Shell(name);
        M_Level level = go.AddComponent<M_Level>();
        level.levelName = levelName;
        level.safeArea = safeArea;
        level.placedObjects.AddRange(placed);
        return go;
    }

    static void Finish(GameObject level)
    {
        world.levelAssets.Add(Asset(level));
    }

    static T Fixture<T>(GameObject level, string name, Vector3 position) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(level.transform, false);
        go.transform.localPosition = position;
        return go.AddComponent<T>();
    }

    static void Handhold(GameObject level, string name, Vector3 position)
    {
        CL_Handhold hold = Fixture<CL_Handhold>(level, name, position);
        hold.handholdRenderer = Model(hold.gameObject, name, Vector3.zero, Color.white);
    }

    // Lamps hang more than 3 m from the spot where the player enters a level.
    static void Lamp(GameObject level, string name, Vector3 position)
    {
        CL_Lamp lamp = Fixture<CL_Lamp>(level, name, position);
        lamp.lampLight = lamp.gameObject.AddComponent<Light>();
        lamp.lampLight.intensity = lamp.intensity;
    }

    static void WaveZone(GameObject level, string name, GameObject denizen)
    {
        ENV_DenizenWaveZone zone = Fixture<ENV_DenizenWaveZone>(level, name, new Vector3(0f, 0f, 16f));
        zone.denizenSpawnInfos.Add(new DenizenSpawnInfo { denizenPrefab = denizen.GetComponent<Denizen>(), spawnChance = 0.5f });
    }

    static void Prop(GameObject level, string name, Vector3 position)
    {
        Model(Fixture<CL_Prop>(level, name, position).gameObject, name, Vector3.zero, new Color(0.6f, 0.45f, 0.25f));
    }

    static M_Subregion Subregion(string name, params GameObject[] levels)
    {
        M_Subregion sub = ScriptableObject.CreateInstance<M_Subregion>();
        sub.name = "Subregion_" + name;
        sub.subregionName = name;
        sub.levelReferences.AddRange(levels);
        return sub;
    }

    static M_Region Region(string name, params M_Subregion[] subregions)
    {
        M_Region region = ScriptableObject.CreateInstance<M_Region>();
        region.name = name;
        region.regionName = name;
        region.subregions.AddRange(subregions);
        return region;
    }
}
