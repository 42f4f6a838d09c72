/*
 * Spawns, resets and removes the local player's car. In single player it uses plain Instantiate,
 * and in multiplayer it goes through Photon. SpawnToStart and ReSpawnInPlace create the car, then
 * SetPlayerCarFieldToScripts publishes it through the static PlayerCar and OnPlayerCarUpdate and
 * hands it to the camera, dashboard and customizer; DestroyPlayerCar clears all those references
 * again. Resets are throttled by CanResetCar, which each spawn sets false and a one-second
 * repeating timer sets back to true. The class also keeps a lowercase list of the other players'
 * names for OnGUI and periodically removes extra networked cars that the local client owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using Debug = UnityEngine.Debug;

public class MCM_SpawnPlayerCar : MonoBehaviourPunCallbacks
{
    [Space(10f)]
    [SerializeField]
    private GUISkin skin2;
    /// <summary>
    /// Rebuilt by CalculateGuiElementsSize every 0.12 s, so the list area follows resolution
    /// changes; until the first run it is a zero-size rect.
    /// </summary>
    private Rect playersListGuiRect;
    private float playersListGuiRect_Width = 160f;

    /// <summary>
    /// Keyed by Photon actor number, so a player appears once even when refreshed repeatedly;
    /// values are lowercased nicknames of other players only.
    /// </summary>
    private Dictionary<int, string> playerListEntries = new Dictionary<int, string>();
    [Space(10f)]
    [SerializeField]
    private Transform[] pointsTsf = new Transform[4];  // 0 Start Fwd, 1 Bwd, 2 Left Fwd, 3 Right Fwd

    [HorizontalLine]
    [SerializeField]
    private RCC_Camera rccCamera;

    [SerializeField]
    private RCC_DashboardInputs rccDashboardInputs;

    [SerializeField]
    private RCC_CustomizerExample rcc_CustomizerExample;

    private LoadBalancingClient networkingClient;
    /// <summary>
    /// Non-null only between SetPlayerCarFieldToScripts and the next DestroyPlayerCar; other
    /// scripts read it and are told of changes through OnPlayerCarUpdate.
    /// </summary>
    public static GameObject PlayerCar { get; private set; }

    public Transform RearViewCamera { get; private set; }

    /// <summary>
    /// Only one of these two is used, chosen by GameManager.SingleMultiPref; DestroyPlayerCar picks
    /// the matching one to destroy.
    /// </summary>
    private GameObject singlePlayerCar;
    private GameObject multiplayerCar;

    /// <summary>
    /// Debounce for the scene-leaving buttons; set when a leave is scheduled and cleared 0.1 s
    /// later by ResetBackBtnClicked.
    /// </summary>
    private bool backBtnClicked;

    /// <summary>
    /// Written by ResetOrSpawnCar just before the car is destroyed and read by ReSpawnInPlace after
    /// the delay, so the pose outlives the car.
    /// </summary>
    private Vector3 lastKnownPos;
    private Quaternion lastKnownRot;

    private Vector3 singleCarTransformPosition;
    private Quaternion singleCarTransformRotation;

    private int selectedCarPref;

    [HorizontalLine]
    [SerializeField]
    private GameObject mcm_CANVAS;

    [SerializeField]
    private Dropdown behaviorType;

    /// <summary>
    /// False right after each spawn and set true by the repeating SetCanResetCarTrue tick, so a new
    /// reset is accepted only after the next tick, up to about one second later.
    /// </summary>
    public static bool CanResetCar { get; private set; } = true;

    /// <summary>
    /// Index into LoadPlayerCars.PlayerCars or GameProperties.PlayerCars; it is reread from
    /// PlayerPrefs before every spawn, so a changed selection takes effect on the next reset.
    /// </summary>
    int selectedCarIndex;

    int selectedBehaviorIndex;

    Scene currentScene;

    [HorizontalLine]
    [SerializeField]
    private Transform spawnPointDev;

    public static event Action OnPlayerCarUpdate;
    public static event Action OnResetCarFromCustomizationMode;

    public void Awake()
    {
        // In multiplayer without a ready connection, setup is skipped; Start has the same guard,
        // so no timers or spawns start either.
        if (!PhotonNetwork.IsConnectedAndReady && GameManager.SingleMultiPref == GameProperties.MultiPlayer)
        {
            return;
        }

        currentScene = SceneManager.GetActiveScene();

        networkingClient = PhotonNetwork.NetworkingClient;

        playerListEntries = new Dictionary<int, string>();

    }

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }

    private void Start()
    {
        if (!PhotonNetwork.IsConnectedAndReady && GameManager.SingleMultiPref == GameProperties.MultiPlayer)
        {
            return;
        }

        // The first run is at 0.1 s; before that OnGUI draws into an empty rect.
        InvokeRepeating("CalculateGuiElementsSize", .1f, .12f);

        InvokeRepeating("SetCanResetCarTrue", 1f, 1f);

        // PlayerPrefs.GetInt returns 0 when the key is missing, so the first car in the list is
        // used by default.
        selectedCarPref = PlayerPrefs.GetInt(GamePrefs.Selected_Car_Pref);
        selectedCarIndex = selectedCarPref;

        if (behaviorType)
        {
            behaviorType.value = PlayerPrefs.GetInt(GamePrefs.CarBehaviorTypePref, 0);
        }

        // Both are delayed by 0.2 s instead of running inside Start.
        Invoke("SpawnToStart", 0.2f);
        Invoke("UpdatePlayerListEntries", 0.2f);

        if (GameManager.SingleMultiPref == GameProperties.MultiPlayer)
        {
            // The duplicate-car check first runs after 4 s and then every 2 s, and only in
            // multiplayer.
            InvokeRepeating("CarsInRoom", 4f, 2f);
        }
    }
    
    public void CurrentRoom_IsVisible_False()
    {
        // Assumes the client is currently in a room, since it goes straight through CurrentRoom.
        PhotonNetwork.CurrentRoom.IsVisible = false;
    }

    private void CalculateGuiElementsSize()
    {
        // At 1920x1080 this gives x = 1920 - 200 = 1720, y = 302.4, width 160 and height 777.6, a
        // column near the right edge.
        playersListGuiRect = new Rect(Screen.width - (playersListGuiRect_Width + 40), Screen.height * 0.28f, playersListGuiRect_Width, Screen.height * 0.72f);
    }

    public void OnGUI()
    {
        // The list is hidden while disconnected or while the map camera view is active.
        if (!PhotonNetwork.IsConnected || GameManager.MapCamViewActive)
        {
            return;
        }

        GUI.skin = skin2;
        GUILayout.BeginArea(playersListGuiRect);

        if (PhotonNetwork.InRoom)
        {
            GUILayout.Label("  " + PhotonNetwork.CurrentRoom.Name);
            GUILayout.Space(4);
            GUILayout.Label(PhotonNetwork.PlayerList.Length.ToString() + " players in scene.");
            GUILayout.Label("You: " + PhotonNetwork.LocalPlayer.NickName);

            // Shows only other players; the local player is printed separately above.
            foreach (string fixedName in playerListEntries.Values)
            {
                GUILayout.Label(" " + fixedName);
            }
        }

        GUILayout.EndArea();
    }

    private void SpawnToStart()
    {
        selectedCarPref = PlayerPrefs.GetInt(GamePrefs.Selected_Car_Pref);
        selectedCarIndex = selectedCarPref;

        // Random.Range with floats includes both ends and accepts either order, so with
        // pointsTsf[3].x = 10 and pointsTsf[0].x = 20 the x lands in [10, 20]; height and rotation
        // always come from pointsTsf[0].
        Vector3 startPos = new Vector3(UnityEngine.Random.Range(pointsTsf[3].position.x, pointsTsf[0].position.x), pointsTsf[0].position.y,
                                       UnityEngine.Random.Range(pointsTsf[2].position.z, pointsTsf[0].position.z));

        if (GameManager.SingleMultiPref == GameProperties.SinglePlayer)
        {
            singleCarTransformPosition = startPos;
            singleCarTransformRotation = pointsTsf[0].rotation;

            // LoadPlayerCars.PlayerCars holds prefabs, while the multiplayer branch passes a
            // GameProperties.PlayerCars entry to PhotonNetwork.Instantiate, which takes a prefab
            // name.
            singlePlayerCar = Instantiate(LoadPlayerCars.PlayerCars[selectedCarIndex], singleCarTransformPosition, singleCarTransformRotation);
            singlePlayerCar.tag = "Player";

            CanResetCar = false;
            singlePlayerCar.GetComponent<RCC_CarControllerV3>().canControl = true;

            SetPlayerCarFieldToScripts();
        }
        else if(GameManager.SingleMultiPref == GameProperties.MultiPlayer)
        {
            // Outside a room nothing spawns and PlayerCar stays null, which also makes every later
            // reset request return early.
            if (PhotonNetwork.IsConnectedAndReady && PhotonNetwork.InRoom)
            {
                multiplayerCar = PhotonNetwork.Instantiate(GameProperties.PlayerCars[selectedCarIndex], startPos, pointsTsf[0].rotation, 0);
                multiplayerCar.GetComponent<RCC_CarControllerV3>().canControl = true;
                multiplayerCar.tag = "Player";

                CanResetCar = false;

                SetPlayerCarFieldToScripts();
            }
        }
    }

    public void ResetOrSpawnCar()
    {
        // Both a live car and an elapsed throttle are required; otherwise the request is dropped
        // silently.
        if (!CanResetCar || !PlayerCar)
        {
            return;
        }

        lastKnownPos = new Vector3();
        lastKnownRot = new Quaternion();

        Transform pcTsf = PlayerCar.transform;

        // up.y > 0 means the roof points above the horizon. An upright car with up = (0,1,0) gets
        // offset (0,0.2,0); a fully inverted one with up = (0,-1,0) gets offset (0,-0.5,0).
        if (pcTsf.up.y > 0)  // Normal
        {
            lastKnownPos = pcTsf.position + (pcTsf.up + new Vector3(0, -0.8f, 0)); // To prevent car from reset under the ground.
            lastKnownRot = pcTsf.rotation;
        }
        else  // Flipped
        {
            lastKnownPos = pcTsf.position + (pcTsf.up + new Vector3(0, 0.5f, 0)); // To prevent car from reset under the ground.
            // LookRotation uses world up by default, so the car keeps its heading but loses its
            // roll and pitch toward up.
            lastKnownRot = Quaternion.LookRotation(pcTsf.forward); // So that the car sets on flipped up orientation.
        }

        DestroyPlayerCar();

        // Unity's Destroy is deferred to the end of the frame, so the respawn is delayed and runs
        // after the old car has gone.
        Invoke("ReSpawnInPlace", 0.02f);
    }

    public void ResetOrSpawnCarToStart()
    {
        if (!CanResetCar || !PlayerCar)
        {
            return;
        }

        DestroyPlayerCar();

        Invoke("SpawnToStart", 0.02f);
    }

    public void DestroyPlayerCar()
    {
        if (!PlayerCar)
        {
            return;
        }

        if (GameManager.SingleMultiPref == GameProperties.SinglePlayer)
        {
            Destroy(singlePlayerCar);
        }
        else if (GameManager.SingleMultiPref == GameProperties.MultiPlayer)
        {
            // Without a ready connection the networked car is left in place, but the references
            // below are still cleared.
            if (PhotonNetwork.IsConnectedAndReady)
            {
                PhotonNetwork.Destroy(multiplayerCar);
            }
        }

        // Clears every consumer's reference so nothing keeps pointing at the destroyed car;
        // listeners of OnPlayerCarUpdate then see PlayerCar as null.
        PlayerCar = null;
        rccCamera.PlayerCar = null;

        rccDashboardInputs.rcc_CarControllerV3 = null;

        rcc_CustomizerExample.rcc_CarControllerV3 = null;
        rcc_CustomizerExample.RepairBtnCanvasGroup.alpha = 0;

        OnPlayerCarUpdate?.Invoke();
    }

    private void ReSpawnInPlace()
    {
        // Mirrors SpawnToStart but uses the saved pose; the multiplayer branch checks only
        // IsConnectedAndReady, not InRoom.
        selectedCarPref = PlayerPrefs.GetInt(GamePrefs.Selected_Car_Pref);
        selectedCarIndex = selectedCarPref;

        if (GameManager.SingleMultiPref == GameProperties.SinglePlayer)
        {
            singleCarTransformPosition = lastKnownPos;
            singleCarTransformRotation = lastKnownRot;

            singlePlayerCar = Instantiate(LoadPlayerCars.PlayerCars[selectedCarIndex], singleCarTransformPosition, singleCarTransformRotation);
            singlePlayerCar.tag = "Player";

            CanResetCar = false;
            singlePlayerCar.GetComponent<RCC_CarControllerV3>().canControl = true;

            SetPlayerCarFieldToScripts();
        }
        else if (GameManager.SingleMultiPref == GameProperties.MultiPlayer)
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                multiplayerCar = PhotonNetwork.Instantiate(GameProperties.PlayerCars[selectedCarIndex], lastKnownPos, lastKnownRot, 0);
                multiplayerCar.GetComponent<RCC_CarControllerV3>().canControl = true;
                multiplayerCar.tag = "Player";

                CanResetCar = false;

                SetPlayerCarFieldToScripts();
            }
        }
    }

    /// <summary>
    /// Called only after a successful spawn. It points the camera, dashboard and customizer at the
    /// new car's controller before raising OnPlayerCarUpdate, so listeners read the new PlayerCar.
    /// </summary>
    private void SetPlayerCarFieldToScripts()
    {
        if (GameManager.SingleMultiPref == GameProperties.SinglePlayer)
        {
            PlayerCar = singlePlayerCar;

            rccCamera.SetPlayerCar(singlePlayerCar);

            rccDashboardInputs.rcc_CarControllerV3 = singlePlayerCar.GetComponent<RCC_CarControllerV3>();

            rcc_CustomizerExample.rcc_CarControllerV3 = singlePlayerCar.GetComponent<RCC_CarControllerV3>();
            rcc_CustomizerExample.CheckUIs();
        }
        else if (GameManager.SingleMultiPref == GameProperties.MultiPlayer)
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                PlayerCar = multiplayerCar;

                rccCamera.SetPlayerCar(multiplayerCar);

                rccDashboardInputs.rcc_CarControllerV3 = multiplayerCar.GetComponent<RCC_CarControllerV3>();

                rcc_CustomizerExample.rcc_CarControllerV3 = multiplayerCar.GetComponent<RCC_CarControllerV3>();
                rcc_CustomizerExample.CheckUIs();
            }
        }

        OnPlayerCarUpdate?.Invoke();

        GetRearViewCamera();

        UpdatePlayerListEntries();
    }

    private void GetRearViewCamera()
    {
        if (!PlayerCar)
        {
            return;
        }

        // Transform.Find matches a direct child by name, so the camera must sit directly under the
        // car root under this exact name.
        RearViewCamera = PlayerCar.transform.Find("Rear View Camera");

        // The color effect is enabled only at quality level 0 and disabled at every other level.
        if (GameManager.GraphicsQualityLevel == 0)
        {
            RearViewCamera.GetComponent<AmplifyColorEffect>().enabled = true;
        }
        else
        {
            RearViewCamera.GetComponent<AmplifyColorEffect>().enabled = false;
        }
    }

    private void SetCanResetCarTrue()
    {
        CanResetCar = true;
    }

    private void Update()
    {
        // GetKeyUp fires once per release, so holding R does not repeat the reset.
        if (Input.GetKeyUp(KeyCode.R))
        {
            if (!RCC_Customization.InCustomizeMode)
            {
                ResetOrSpawnCar();
            }
            else //In Customize Mode
            {
                // The event is raised while the old car still exists, and it is raised even if the
                // following reset is then rejected by CanResetCar.
                OnResetCarFromCustomizationMode?.Invoke();
                ResetOrSpawnCar();
            }
        }

        if (Input.GetKeyUp(KeyCode.B))
        {
            if (!RCC_Customization.InCustomizeMode)
            {
                ResetOrSpawnCarToStart();
            }
            else //In Customize Mode
            {
                OnResetCarFromCustomizationMode?.Invoke();
                ResetOrSpawnCarToStart();
            }
        }
    }

    private void UpdatePlayerListEntries()
    {
        // Only adds or overwrites entries. For example, actor 3 named "Racer" becomes entries[3] =
        // "racer"; players who leave are removed by OnPlayerLeftRoom.
        foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerListOthers)
        {
            string fixedName = player.NickName.ToLower();

            if (playerListEntries.ContainsKey(player.ActorNumber))
            {
                playerListEntries[player.ActorNumber] = fixedName;
            }
            else
            {
                playerListEntries.Add(player.ActorNumber, fixedName);
            }
        }
    }

    public void ReturnToLobby()
    {
        RCC_Customization.SetCameraModeTPS();
        GameManager.RenderMirrorTex_Visible = false;
        rcc_CustomizerExample.SetOptionsMenuMode(false);

        OnResetCarFromCustomizationMode?.Invoke();

        DestroyPlayerCar();

        // A second click within 0.1 s schedules nothing new, though the teardown lines above still
        // run on every call.
        if (!backBtnClicked)
        {
            backBtnClicked = true;

            // Leaving 0.04 s later lets the car destruction above take effect first.
            Invoke("LeaveScene", 0.04f);
            Invoke("ResetBackBtnClicked", 0.1f);
        }
    }

    private void LeaveScene()
    {
        if (PhotonNetwork.InRoom)
        {
            // When in a room, the scene change happens in OnLeftRoom once Photon confirms the
            // leave.
            PhotonNetwork.LeaveRoom();
        }
        else
        {
            SceneManager.LoadScene(GameProperties.Lobby_Scene_Name);
        }
    }

    public void Call_LoadLevel_CarShowroom()
    {
        RCC_Customization.SetCameraModeTPS();
        GameManager.RenderMirrorTex_Visible = false;
        rcc_CustomizerExample.SetOptionsMenuMode(false);

        OnResetCarFromCustomizationMode?.Invoke();

        DestroyPlayerCar();

        if (!backBtnClicked)
        {
            backBtnClicked = true;

            Invoke("LoadLevel_CarShowroom", 0.04f);
            Invoke("ResetBackBtnClicked", 0.1f);
        }
    }

    private void LoadLevel_CarShowroom()
    {
        SceneManager.LoadScene(GameProperties.CarShowroom_Scene_Name);
    }

    private void ResetBackBtnClicked()
    {
        backBtnClicked = false;
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        UpdatePlayerListEntries();
    }

    public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
    {
        // Removal must happen here because UpdatePlayerListEntries never removes names.
        playerListEntries.Remove(otherPlayer.ActorNumber);
        UpdatePlayerListEntries();
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();

        SceneManager.LoadScene(GameProperties.Lobby_Scene_Name);
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);

        // Every disconnect cause sends the client back to the lobby scene.
        SceneManager.LoadScene(GameProperties.Lobby_Scene_Name);
    }

    public void SetBehaviorTypeFromDropdown()
    {
        SetBehaviorType(behaviorType.value);
    }

    /// <summary>
    /// Stores the choice and saves it, but the car behavior changes only when InitBehavior runs.
    /// </summary>
    private void SetBehaviorType(int index)
    {
        SelectBehavior(index);

        PlayerPrefs.SetInt(GamePrefs.CarBehaviorTypePref, index);
    }

    private void SelectBehavior(int index)
    {
        selectedBehaviorIndex = index;
    }

    public void InitBehavior()
    {
        // Maps 0 to Racing, 1 to Drift and 2 to SemiArcade, then respawns in place; any other
        // index changes nothing. The setting is applied even if the respawn is refused by
        // CanResetCar.
        switch (selectedBehaviorIndex)
        {
            case 0:
                RCC_Settings.Instance.behaviorType = RCC_Settings.BehaviorType.Racing;
                PlayerPrefs.SetInt(GamePrefs.CarBehaviorTypePref, 0);

                ResetOrSpawnCar();
                break;

            case 1:
                RCC_Settings.Instance.behaviorType = RCC_Settings.BehaviorType.Drift;
                PlayerPrefs.SetInt(GamePrefs.CarBehaviorTypePref, 1);

                ResetOrSpawnCar();
                break;

            case 2:
                RCC_Settings.Instance.behaviorType = RCC_Settings.BehaviorType.SemiArcade;
                PlayerPrefs.SetInt(GamePrefs.CarBehaviorTypePref, 2);

                ResetOrSpawnCar();
                break;


            default:
                break;
        }
    }

    private void SetOptionsMenuMode()
    {
        RCC_Customization.SetOptionsMenuMode(true);
    }

    private void CarsInRoom()
    {
        if (!PhotonNetwork.IsConnectedAndReady)
        {
            return;
        }

        if (PhotonNetwork.InRoom)
        {
            // Only root objects of the scene captured in Awake are scanned, so cars parented under
            // another object are not counted.
            var rootObjects = currentScene.GetRootGameObjects();

            List<RCC_CarControllerV3> cars = new List<RCC_CarControllerV3>();

            List<PhotonView> photonViews = new List<PhotonView>();

            List<int> ownerActorNumbers = new List<int>();

            foreach (var item in rootObjects)
            {
                if (item.TryGetComponent<RCC_CarControllerV3>(out var car))
                {
                    cars.Add(car);
                }
            }

            foreach (var car in cars)
            {
                if (car.TryGetComponent<PhotonView>(out var view))
                {
                    photonViews.Add(view);
                    ownerActorNumbers.Add(view.OwnerActorNr);
                }
            }

            // Example: owner actor numbers [1, 2, 2] give duplicates [2], while an owner with a
            // single car is left alone.
            var duplicates = ownerActorNumbers.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();

            if (duplicates.Count() > 0)
            {
                foreach (int ownerActorNumber in duplicates)
                {
                    foreach (var photonView in photonViews)
                    {
                        if (photonView.OwnerActorNr == ownerActorNumber)
                        {
                            // Only the local player's own duplicates are destroyed here, so each
                            // client removes only its own extra cars and keeps the current one.
                            if (photonView.IsMine && photonView.gameObject != PlayerCar)
                            {
                                PhotonNetwork.Destroy(photonView);
                            }
                        }
                    }
                }
            }
        }
    }

}
