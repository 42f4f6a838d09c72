// The host's part: the objects of each scene and the prefabs in Resources, wired as the project's
// scene files and prefabs would wire them, with only what the scripts look up or are wired to.
// Art is blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using SkrilStudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// BuildCar makes one RealisticEngineSound child per name in this order, so EngineSoundsList
    /// index n matches the nth name.
    /// </summary>
    static readonly string[] EngineSounds = { "i6 German 02", "V8 American Classic", "V12 Italian", "V12 British", "i4 German", "i6 German 01", "Rotary x8" };

    public static void Register()
    {
        Host.AddScene(GameProperties.Lobby_Scene_Name, BuildLobby);
        // All twelve map keys register the same BuildMap, so every map scene gets the same objects
        // and wiring.
        foreach (var map in GameProperties.AllMapScenesList) Host.AddScene(map, BuildMap, 48_000_000);
        Host.AddScene(GameProperties.CarShowroom_Scene_Name, () => Make("Showroom Center", null, typeof(CenterCar_Showroom)));
        // Each car path gets BuildCar, which fills the prefab's root object; the wheel prefab gets
        // only a Renderer.
        foreach (var path in GameProperties.PlayerCars) Host.AddPrefab(path, BuildCar);
        Host.AddPrefab("ChangableWheels/Wheel_01", wheel => wheel.AddComponent<Renderer>());
    }

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        // worldPositionStays false leaves the new object's local position, rotation and scale at
        // their defaults under the parent; a null parent keeps it at the scene root.
        go.transform.SetParent(parent, false);
        return go;
    }

    static T Make<T>(string name, Transform parent) where T : Component => (T)Make(name, parent, typeof(T)).GetComponent(typeof(T));

    /// <summary>
    /// Sets a serialized field, public or private, as the inspector does.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static void BuildLobby()
    {
        var canvas = Make("Canvas", null).transform;
        var menu = Make<NetworkMenu>("Network Menu", null);
        Set(menu, "_skin", new GUISkin());
        Set(menu, "_skin2", new GUISkin());
        Set(menu, "_regenSceneNrTex", new Texture2D(24, 24) { name = "regenerate" });
        Set(menu, "loadingText", Make<TMP_Text>("Loading Text", canvas));
        Set(menu, "messageText", Make<TMP_Text>("Message Text", canvas));
        Make("Lobby Manager", null, typeof(LobbyManager));
        Make("EventSystem Checker", null, typeof(EventSystemChecker));
        Make("PUN App Version", null, typeof(PUNAppVersion));
    }

    static void BuildMap()
    {
        // GameManager's serialized fields are set by name from the objects made below, so every
        // string passed to Set(gm, ...) has to name a GameManager field.
        var gm = Make<GameManager>("Game Manager", null);

        var mainCamera = Make("Main Camera", null, typeof(Camera), typeof(AmplifyColorEffect), typeof(MainCameraScript), typeof(MainCam_LayerCullDistance));
        // The tags let `show MainCamera` and `show MapCamera` reach these objects, since
        // Program.Find falls back from names to tags.
        mainCamera.tag = "MainCamera";
        mainCamera.transform.position = new Vector3(0, 5, -10);
        var mapCamera = Make("Map Camera", null, typeof(Camera), typeof(MapCamera));
        mapCamera.tag = "MapCamera";
        mapCamera.transform.position = new Vector3(0, 300, 0);
        // Map Camera sits 300 up, turned 90 degrees about x to look straight down.
        mapCamera.transform.eulerAngles = new Vector3(90, 0, 0);
        Set(gm, "_mainCamera", mainCamera.GetComponent<Camera>());
        Set(gm, "mapCamera", mapCamera.GetComponent<Camera>());

        var uiRoot = Make("UI Root", null);
        Set(gm, "UiRoot", uiRoot);
        Set(gm, "ChangeLUTTex", Make("Change LUT Tex", null));
        Set(gm, "lowerQualityDisableGos", new List<GameObject> { Make("Detail Grass", null), Make("Detail Props", null) });
        Set(gm, "rcc_Skidmarks", Make<RCC_Skidmarks>("RCC Skidmarks", null));
        Set(gm, "meshTree", new FastShadowReceiver.MeshTreeBase());
        Set(gm, "meshTransform", Make("Shadow Mesh", null).transform);

        var canvas = Make<UiCanvasFields>("UI Canvas", null);
        // Each public field gets a child named after it; the three ending in Panel,
        // CustomizationPanel, OptionsPanel and DashboardPanel, also get the CanvasGroup that
        // SetGameObjectAndCanvasGroupState needs.
        foreach (var field in typeof(UiCanvasFields).GetFields())
            field.SetValue(canvas, field.Name.EndsWith("Panel") ? Make(field.Name, canvas.transform, typeof(CanvasGroup)) : Make(field.Name, canvas.transform));
        canvas.OptionsButtons.SetActive(false);
        Set(gm, "_uiCanvasFields", canvas);
        Set(gm, "GameMessagesTxt", Make<TMP_Text>("Game Messages", canvas.transform));
        Set(gm, "DebugTxt", Make<TMP_Text>("Debug Text", canvas.transform));
        // Eighteen sliders under UI Root, six parts by R, G and B, such as CarBody_Color_R, each
        // set to the GameManager field of the same name.
        foreach (var part in new[] { "CarBody_Color", "CarBody_Specular", "CarBody_Fresnel", "Wheels_Color", "Wheels_Specular", "Glow_Color" })
            foreach (var channel in new[] { "_R", "_G", "_B" })
                Set(gm, part + channel, Make<Slider>(part + channel, uiRoot.transform));
        Set(gm, "_graphicsLevelDropdown", Make<Dropdown>("Graphics Dropdown", canvas.transform));

        var rearView = Make("Rear View Canvas", null, typeof(RearViewCanvas));
        var rearGroup = Make("Rear View Group", rearView.transform, typeof(CanvasGroup));
        Set(gm, "RearView_RawImage", Make<RawImage>("Rear View Image", rearGroup.transform));

        var spawn = Make<MCM_SpawnPlayerCar>("MCM Spawn Player Car", null);
        Set(gm, "mcm_SpawnPlayerCar", spawn);
        Set(spawn, "skin2", new GUISkin());
        var startPoints = Make("Start Points", null).transform;
        // Four start points at y 0.5, with x and z of (0, 0), (0, -8), (-3, -4) and (3, -4), named
        // Point 0 to Point 3 in array order.
        var points = new[] { new Vector3(0, 0.5f, 0), new Vector3(0, 0.5f, -8), new Vector3(-3, 0.5f, -4), new Vector3(3, 0.5f, -4) };
        // position is set after parenting, so these stay world positions.
        Set(spawn, "pointsTsf", points.Select((p, i) => { var t = Make("Point " + i, startPoints).transform; t.position = p; return t; }).ToArray());
        Set(spawn, "spawnPointDev", Make("Spawn Point Dev", startPoints).transform);
        Set(spawn, "rccCamera", Make<RCC_Camera>("RCC Camera", null));
        Set(spawn, "rccDashboardInputs", Make<RCC_DashboardInputs>("Dashboard", canvas.transform));
        var customizer = Make<RCC_CustomizerExample>("Customizer", canvas.transform);
        customizer.RepairBtnCanvasGroup = Make<CanvasGroup>("Repair Button", customizer.transform);
        customizer.engineSoundDropdown = Make<Dropdown>("Engine Sound Dropdown", customizer.transform);
        Set(spawn, "rcc_CustomizerExample", customizer);
        Set(gm, "rcc_CustomizerExample", customizer);
        Set(spawn, "mcm_CANVAS", Make("MCM Canvas", null));
        var behavior = Make<Dropdown>("Behavior Dropdown", canvas.transform);
        // Wires what an inspector OnValueChanged entry would: each change of value, such as from
        // `select Behavior Dropdown 2`, calls spawn.SetBehaviorTypeFromDropdown.
        behavior.onValueChanged.AddListener(_ => spawn.SetBehaviorTypeFromDropdown());
        Set(spawn, "behaviorType", behavior);

        // Reads gm.DebugTxt back, so it has to follow the Set of DebugTxt above; LoadNextMap and
        // GameManager then share one text.
        Set(Make<LoadNextMap>("Load Next Map", null), "debugTxt", gm.DebugTxt);
        Make("Map Name", canvas.transform, typeof(TMP_Text), typeof(MapNameText));
        Make("Minimap Camera", null, typeof(Camera), typeof(MinimapFollowTarget));
        Make("Map Icon", null, typeof(CameraFacingMap)).transform.position = new Vector3(0, 50, 0);

        var shadowHolder = Make<CameraDistance>("Projector Shadow Holder", null);
        shadowHolder.transform.position = new Vector3(0, 0, 50);
        shadowHolder.ProjectorShadow = Make("Projector Shadow", shadowHolder.transform);

        var probe = Make<ControlProbe>("Reflection Probe", null);
        probe.plane = Make("Probe Plane", null).transform;
        probe.character = mainCamera.transform;

        var terrain = Make<Terrain>("Terrain", null);
        terrain.transform.position = new Vector3(-500, 0, -500);
        // Its corner at (-500, 0, -500) and size 1000 x 100 x 1000 make it span -500 to 500 in x
        // and z.
        terrain.terrainData = new TerrainData { size = new Vector3(1000, 100, 1000) };
        // Indexed [y, x, layer]: in every row, columns 0 and 1 weigh the two layers 0.8 and 0.2,
        // columns 2 and 3 weigh them 0.3 and 0.7, each pair summing to 1.
        var layers = new float[4, 4, 2];
        for (int y = 0; y < 4; y++)
            for (int x = 0; x < 4; x++)
                (layers[y, x, 0], layers[y, x, 1]) = x < 2 ? (0.8f, 0.2f) : (0.3f, 0.7f);
        terrain.terrainData.SetAlphamaps(0, 0, layers);

        MakeMaskedButton("Map Button", new Vector3(1230, 670, 0), false);
        MakeMaskedButton("Locked Button", new Vector3(1230, 550, 0), true);
        Make("EventSystem Checker", null, typeof(EventSystemChecker));

        var carToEdit = Make<RCC_CarControllerV3>("Car To Edit", null);
        carToEdit.gameObject.AddComponent<PhotonView>();
        carToEdit.gameObject.AddComponent<HideWhenPlaying>().carToEdit = carToEdit;
    }

    /// <summary>
    /// A 100 x 100 button around its centre, whose sprite is opaque on its left half.
    /// </summary>
    static void MakeMaskedButton(string name, Vector3 position, bool unreadable)
    {
        var texture = new Texture2D(4, 4) { name = name + " Sprite" };
        for (int y = 0; y < 4; y++)
            for (int x = 0; x < 4; x++)
                texture.SetPixel(x, y, new Color(1, 1, 1, x < 2 ? 1 : 0));
        // Uploads without mipmaps; with unreadable true the CPU copy is dropped, so scripts can no
        // longer read the pixels, which happens only for Locked Button.
        texture.Apply(false, unreadable);
        var button = Make(name, null, typeof(RectTransform), typeof(Image));
        var rect = (RectTransform)button.transform;
        (rect.position, rect.sizeDelta) = (position, new Vector2(100, 100));
        button.GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        button.AddComponent<AlphaButtonClickMask>();
    }

    static void BuildCar(GameObject car)
    {
        car.AddComponent<RCC_CarControllerV3>();
        car.AddComponent<PhotonView>();
        var sounds = car.AddComponent<CarEngineSoundsConfig>();
        var soundsRoot = Make("Engine Sounds", car.transform).transform;
        Set(sounds, "engineSoundsTransform", soundsRoot);
        // The list holds the children's RealisticEngineSound components in EngineSounds order.
        sounds.EngineSoundsList = EngineSounds.Select(n => Make(n, soundsRoot, typeof(RealisticEngineSound)).GetComponent<RealisticEngineSound>()).ToList();

        var body = Make("Body", car.transform, typeof(Renderer), typeof(RendererBounds));
        // Centre (0, 0.7, 0) and size 1.8 x 1.4 x 4.4 put the body between y 0 and 1.4 and z -2.2
        // and 2.2 in the car's local space.
        body.GetComponent<Renderer>().localBounds = new Bounds(new Vector3(0, 0.7f, 0), new Vector3(1.8f, 1.4f, 4.4f));

        var rearCamera = Make("Rear View Camera", car.transform, typeof(Camera), typeof(AmplifyColorEffect), typeof(RearViewMirrorCam), typeof(Rear_LayerCullDistance));
        rearCamera.transform.localPosition = new Vector3(0, 1.2f, 0.3f);
        // 1.2 up and 0.3 forward, turned 180 degrees about y so it looks out the back.
        rearCamera.transform.localRotation = Quaternion.Euler(0, 180, 0);
        // A 512 x 256 render texture with a 16-bit depth buffer.
        Set(rearCamera.GetComponent<RearViewMirrorCam>(), "renderTexture", new RenderTexture(512, 256, 16) { name = "Rear View Texture" });
    }
}
