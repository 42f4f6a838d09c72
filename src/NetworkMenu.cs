/*
 * Runs the multiplayer lobby menu over Photon PUN. Awake restores the player and scene names from
 * PlayerPrefs and fetches an online settings document; when that request finishes, whether it
 * succeeds or not, it starts the Photon connection. The master-server callback then joins a typed
 * lobby, where room list updates fill a cache keyed by room name. OnGUI draws an immediate-mode
 * panel to rename the player, regenerate the scene name, create a room or join a cached one, with
 * a shared flag blocking repeat requests until a callback clears it. Creating a room loads the
 * selected map through Addressables, and two repeating timers resize the panel and refresh the
 * loading and error text.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.AddressableAssets;

/// <summary>
/// Lobby menu: lets the player create a multiplayer scene or join a scene created by other players.
/// </summary>
public class NetworkMenu : MonoBehaviourPunCallbacks
{
    [Space(10), SerializeField] GUISkin _skin = default;
    [SerializeField] GUISkin _skin2 = default;
    /// <summary>
    /// Panel size; CalculateGuiElementsSize replaces it from the screen size, so this starting
    /// value only applies before its first run.
    /// </summary>
    Vector2 WidthAndHeight = new Vector2(570f, 590f);

    float SceneNamePropsWidth = 0f, JoinSceneButtonWidth = 0f;

    string btnCreateText = "Create Scene";
    string btnJoinText = "Join";

    readonly byte maxPlayers = 10;

    readonly string _localPlayerNamePref = "localPlayerNamePref";
    string _localPlayerName;

    string _sceneName = "srp3m scene 2453";
    readonly string _sceneNamePref = "sceneNamePref";

    Vector2 scrollPos = Vector2.zero;

    public static bool JoinRoomException = false;
    /// <summary>
    /// Set when a create or join request is sent, and cleared on enable, on lobby join, on
    /// disconnect and in both failure callbacks; while it is set, the create and join buttons are
    /// disabled and ignore clicks.
    /// </summary>
    bool _create_Join_Buttons_Pressed = false;

    readonly string _pathToJsonFolder = "https://games.example/wp-content/uploads/games";
    /// <summary>
    /// Default limit for the full-server check, used until a successful settings request replaces
    /// it.
    /// </summary>
    int maxNumberOfConnectedPlayers = 300;
    /// <summary>
    /// Starts true, but each lobby join sets it false, and only the parent-location check sets it
    /// true again; together with serverIsFull it decides whether GUI controls are disabled or
    /// re-enabled.
    /// </summary>
    bool is_on_seldeliagames_com = true;
    static string RoomNameToJoin;

    /// <summary>
    /// Lobby joined after connecting; its name comes from GameProperties, and its room list feeds
    /// the cache.
    /// </summary>
    readonly TypedLobby Game_Lobby = new TypedLobby(GameProperties.Lobby_Scene_Name, LobbyType.Default);

    [HorizontalLine(Thickness = 1, Padding = 16f), SerializeField] Texture _regenSceneNrTex = default;

    MaxConnectedPlayers maxConnectedObject;

    int connectedPlayersToApp = 0;
    bool serverIsFull = false;

    #region ErrorDialog
    string errorDialog;
    double timeToClearDialog;
    public string ErrorDialog
    {
        get { return errorDialog; }
        private set
        {
            errorDialog = value;
            if (!string.IsNullOrEmpty(value))
            {
                // A non-empty message stays about six seconds: set at Time.time 10, it is cleared
                // by the first OptimizedUpdate after 16, which runs every 0.1 s.
                timeToClearDialog = Time.time + 6.0f;
            }
        }
    }
    #endregion

    #region Loading Text Channel
    [HorizontalLine(Thickness = 1, Padding = 16f), SerializeField] TMP_Text loadingText = default;
    [SerializeField] TMP_Text messageText = default;
    #endregion

    #region Addressables
    AsyncOperationHandle<SceneInstance> m_SceneLoadOpHandle = default;
    #endregion

    /// <summary>
    /// Rooms shown in the menu, keyed by room name and kept current from the lobby's incremental
    /// room list updates.
    /// </summary>
    Dictionary<string, RoomInfo> cachedRoomList;
    /// <summary>
    /// Zero-based map index from PlayerPrefs; scene and map numbers add one, so 0 selects
    /// "SRP3M_scene1Game".
    /// </summary>
    int selectedMapPref = 0;

    /// <summary>
    /// Asks the hosting web page for its parent location.
    /// </summary>
    [DllImport("__Internal")]
    private static extern int CheckParentLocation();

    #region UNITY
    public void Awake()
    {
        // The request coroutine connects to Photon when it finishes, so the connection always
        // waits for the settings fetch.
        GetDocJson();

        cachedRoomList = new Dictionary<string, RoomInfo>();

        // This client will automatically load the game scene if the Master Client loads it.
        PhotonNetwork.AutomaticallySyncScene = true;

        // Every app user gets a random player name
        _localPlayerName = "player " + RandomNumber();
        // A saved name wins over the random one, which therefore only survives on first run;
        // writing it back keeps it for later sessions.
        _localPlayerName = PlayerPrefs.GetString(_localPlayerNamePref, _localPlayerName);

        PhotonNetwork.LocalPlayer.NickName = _localPlayerName;

        PlayerPrefs.SetString(_localPlayerNamePref, _localPlayerName);

        // Every app user has a random scene name
        _sceneName = "srp3m scene " + RandomNumber();
        // Same pattern as the player name; Start saves the result in lowercase.
        _sceneName = PlayerPrefs.GetString(_sceneNamePref, _sceneName);

        selectedMapPref = PlayerPrefs.GetInt(GamePrefs.Selected_Map_Pref, 0);

        // Set game mode to multiplayer
        PlayerPrefs.SetString(GamePrefs.Single_Multi_Pref, GameProperties.MultiPlayer);
        GameManager.SingleMultiPref = GameProperties.MultiPlayer;

        loadingText.text = string.Empty;
        messageText.text = string.Empty;
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Reset_Create_Join_Buttons_Pressed();
    }
    public override void OnDisable()
    {
        base.OnDisable();
    }

    void Start()
    {
        // Layout is recomputed every 0.08 s, and the loading and error text is refreshed every 0.1
        // s, rather than every frame.
        InvokeRepeating(nameof(CalculateGuiElementsSize), 0f, 0.08f);
        InvokeRepeating(nameof(OptimizedUpdate), 0f, 0.1f);

        PlayerPrefsSetSceneName();
    }

    void CalculateGuiElementsSize()
    {
        // Widths between 900 and 1200 exclusive get 60% of the screen width and wider screens a
        // fixed 600; everything else, including exactly 1200, gets 70%. So 1000 gives 600, 1200
        // gives 840 and 800 gives 560.
        if (Screen.width > 900 && Screen.width < 1200)
        {
            WidthAndHeight = new Vector2(Screen.width * 0.6f, Screen.height * 0.99f);
        }
        else if (Screen.width > 1200)
        {
            WidthAndHeight = new Vector2(600, Screen.height * 0.99f);
        }
        else
        {
            WidthAndHeight = new Vector2(Screen.width * 0.7f, Screen.height * 0.99f);
        }

        // Room labels take 70% of the panel width and each join button 20%.
        SceneNamePropsWidth = WidthAndHeight.x * 0.7f;
        JoinSceneButtonWidth = WidthAndHeight.x * 0.2f;
    }

    public void OnGUI()
    {
        GUI.skin = _skin;
        GUILayout.Space(10f);

        // Until the client is connected and ready, only the Photon client state is drawn.
        if (!PhotonNetwork.IsConnectedAndReady)
        {
            GUILayout.Label("   " + PhotonNetwork.NetworkClientState.ToString());
            return;
        }
        GUILayout.Label("   " + PhotonNetwork.NetworkClientState.ToString());

        Rect center = new Rect((Screen.width - WidthAndHeight.x) / 2, (Screen.height - WidthAndHeight.y) / 2, WidthAndHeight.x, WidthAndHeight.y);
        GUI.Box(center, "");
        GUILayout.BeginArea(center);

        GUILayout.Space(40f);

        // Disable buttons if the server is full
        if (serverIsFull && !is_on_seldeliagames_com)
        {
            // GUI.enabled is a global GUI flag, so disabling it here affects every following
            // control until a later check restores it, which needs the server not to be full and
            // the parent-location flag to be set.
            GUI.enabled = false;
        }

        // Player name
        GUILayout.BeginHorizontal();
        GUILayout.Label("Player name:", GUILayout.Width(120f));
        // The nickname passes through ChatFilter.Filter on each GUI pass before it is displayed,
        // and the field limits input to 14 characters.
        PhotonNetwork.LocalPlayer.NickName = GUILayout.TextField(ChatFilter.Filter(PhotonNetwork.LocalPlayer.NickName), 14);
        GUILayout.Space(158f);
        if (GUI.changed)
        {
            // Remember in PlayerPrefs
            PlayerPrefs.SetString(_localPlayerNamePref, PhotonNetwork.LocalPlayer.NickName);
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(5f);

        // Scene name
        GUILayout.BeginHorizontal();
        GUILayout.Label("Scene name:", GUILayout.Width(120f));
        GUILayout.Label(_sceneName, GUILayout.Width(140f));
        GUI.skin = _skin2;
        // The icon button is drawn with the second skin and makes a new random scene name, which
        // the change check below saves in lowercase.
        if (GUILayout.Button(_regenSceneNrTex, GUILayout.Width(24f), GUILayout.Height(24f)))
        {
            _sceneName = "srp3m scene " + RandomNumber();
        }
        GUI.skin = _skin;
        GUILayout.FlexibleSpace();
        if (GUI.changed)
        {
            // Remember in PlayerPrefs
            PlayerPrefsSetSceneName();
        }
        // Start multi player
        if (_create_Join_Buttons_Pressed)
        {
            GUI.enabled = false;
        }
        if (GUILayout.Button(btnCreateText, GUILayout.Width(150f)))
        {
            // Reads the map selection fresh from PlayerPrefs, so a choice made after Awake is
            // used.
            selectedMapPref = PlayerPrefs.GetInt(GamePrefs.Selected_Map_Pref, 0);
            int currentMapNumber = selectedMapPref + 1;

            // Guards against sending a second request while one is pending.
            if (_create_Join_Buttons_Pressed == false)
            {
                _create_Join_Buttons_Pressed = true;
                btnCreateText = "Creating Scene...";

                // Lists the property keys exposed in lobby room lists; the "map" key holds the
                // value shown next to each room, such as "map 3" for index 2.
                string[] propertiesForLobby = new string[]
                {
                    "map",
                    "map" + currentMapNumber.ToString()
                };

                ExitGames.Client.Photon.Hashtable selectedMap = new ExitGames.Client.Photon.Hashtable() { { "map", "map " + currentMapNumber.ToString() } };
                // The room name is lowercased to match the saved scene name; success triggers
                // OnCreatedRoom, which loads the scene, and failure triggers OnCreateRoomFailed.
                PhotonNetwork.CreateRoom(_sceneName.ToLower(), new RoomOptions { MaxPlayers = maxPlayers, IsVisible = true, CustomRoomProperties = selectedMap, CustomRoomPropertiesForLobby = propertiesForLobby });
            }
        }
        // Enable buttons if the server is not full
        if (!serverIsFull && is_on_seldeliagames_com)
        {
            GUI.enabled = true;
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(5f);

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        // Disable buttons while a create or join request is in progress
        if (_create_Join_Buttons_Pressed)
        {
            GUI.enabled = false;
        }
        // Enable buttons if the server is not full
        if (!serverIsFull && is_on_seldeliagames_com)
        {
            GUI.enabled = true;
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(5f);

        if (serverIsFull && !is_on_seldeliagames_com)
        {
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            GUILayout.Space(20f);
            GUILayout.Label("Server is full");
            GUILayout.EndHorizontal();
            GUILayout.Space(20f);
        }

        GUILayout.BeginHorizontal();
        // CountOfPlayers is the same online count that OnJoinedLobby compares with the limit.
        GUILayout.Label(PhotonNetwork.CountOfPlayers.ToString() + " users are online.", GUILayout.Width(200f));
        GUILayout.Label(cachedRoomList.Values.Count.ToString() + " scenes available:");
        GUILayout.EndHorizontal();
        GUILayout.Space(20f);

        scrollPos = GUILayout.BeginScrollView(scrollPos);
        foreach (RoomInfo info in this.cachedRoomList.Values)
        {
            GUILayout.BeginHorizontal();
            // Shows the name, the map property and the occupancy, for example "srp3m scene 1234  (
            // map 2 )     3/10".
            GUILayout.Label(info.Name + "  ( " + info.CustomProperties["map"] + " )     " + info.PlayerCount + "/" + info.MaxPlayers, GUILayout.Width(SceneNamePropsWidth));
            GUILayout.FlexibleSpace();

            // Disable buttons while a create or join request is in progress
            if (_create_Join_Buttons_Pressed)
            {
                GUI.enabled = false;
            }
            if (GUILayout.Button(btnJoinText, GUILayout.Width(JoinSceneButtonWidth)))
            {
                if (_create_Join_Buttons_Pressed == false)
                {
                    _create_Join_Buttons_Pressed = true;
                    LoadingText_Loading();
                    messageText.text = string.Empty;

                    // The name is stored in a static field before joining; OnJoinRoomFailed
                    // reports the error and resets the buttons, and OnJoinedRoom does nothing
                    // here.
                    RoomNameToJoin = info.Name;
                    PhotonNetwork.JoinRoom(RoomNameToJoin);
                }
            }
            // Enable buttons if the server is not full
            if (!serverIsFull && is_on_seldeliagames_com)
            {
                GUI.enabled = true;
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(5f);
        }
        GUILayout.Space(160f);
        GUILayout.EndScrollView();

        GUILayout.EndArea();
    }
    #endregion

    void PlayerPrefsSetSceneName()
    {
        // The scene name is stored in lowercase
        PlayerPrefs.SetString(_sceneNamePref, _sceneName.ToLower());
    }

    /// <summary>
    /// Queries and releases the download size first; only when content must be downloaded is the
    /// handle kept, so progress between 10% and 90% can be shown; otherwise the load starts with
    /// just the loading message.
    /// </summary>
    IEnumerator LoadScene_MultiPlayer(string sceneName)
    {
        var getDownloadSize = Addressables.GetDownloadSizeAsync(sceneName);
        yield return getDownloadSize;
        long downloadSize = getDownloadSize.Result;
        Addressables.Release(getDownloadSize);

        if (downloadSize > 0)
        {
            m_SceneLoadOpHandle = Addressables.LoadSceneAsync(sceneName, LoadSceneMode.Single, activateOnLoad : true, 100);

            while (!m_SceneLoadOpHandle.IsDone)
            {
                float progress = m_SceneLoadOpHandle.PercentComplete;

                if (progress > 0.1f && progress < 0.9f)
                {
                    loadingText.text = string.Format("Loading: {0}%", (int)(progress * 100));
                }
                else
                {
                    LoadingText_Loading();
                }
                yield return null;
            }
        }
        else
        {
            LoadingText_Loading();
            Addressables.LoadSceneAsync(sceneName, LoadSceneMode.Single, activateOnLoad : true, 100);
        }
    }

    public void StartLoadingScene()
    {
        // Loads nothing unless connected; the scene number comes from the saved map index plus
        // one.
        if (PhotonNetwork.IsConnectedAndReady)
        {
            selectedMapPref = PlayerPrefs.GetInt(GamePrefs.Selected_Map_Pref, 0);
            StartCoroutine(LoadScene_MultiPlayer($"SRP3M_scene{selectedMapPref + 1}Game"));
        }
    }

#region Optimized Update
    void OptimizedUpdate()
    {
        // Mirrors the progress of a scene load held by PhotonNetwork.PhotonSceneLoadHandle, using
        // the same 10% to 90% percentage window.
        if (PhotonNetwork.PhotonSceneLoadHandle.IsValid() && !PhotonNetwork.PhotonSceneLoadHandle.IsDone)
        {
            float progress = PhotonNetwork.PhotonSceneLoadHandle.PercentComplete;

            if (progress > 0.1f && progress < 0.9f)
            {
                loadingText.text = string.Format("Loading: {0}%", (int)(progress * 100));
            }
            else
            {
                LoadingText_Loading();
            }
        }

        // Shows the error message until its six-second deadline passes, then clears both the text
        // and the deadline.
        if (!string.IsNullOrEmpty(ErrorDialog))
        {
            messageText.text = ErrorDialog;

            if (timeToClearDialog < Time.time)
            {
                timeToClearDialog = 0.0f;
                ErrorDialog = string.Empty;
            }
        }
        else
        {
            messageText.text = string.Empty;
        }
    }
    void LoadingText_Loading()
    {
        loadingText.text = "Loading ...";
    }
#endregion

    #region Callbacks
    public override void OnConnectedToMaster()
    {
        // Joins the typed lobby only when not already in one.
        if (!PhotonNetwork.InLobby)
        {
            PhotonNetwork.JoinLobby(Game_Lobby);
        }
    }

    public override void OnJoinedLobby()
    {
        this.cachedRoomList.Clear();
        Reset_Create_Join_Buttons_Pressed();

        // Compared once per lobby join: with a limit of 300, 301 online players marks the server
        // full, and nothing here sets it back to false.
        connectedPlayersToApp = PhotonNetwork.CountOfPlayers;
        if (connectedPlayersToApp > maxNumberOfConnectedPlayers)
        {
            serverIsFull = true;
        }

        // Reset on every lobby join; only Check_If_Seldelia_Games_Com sets it true again.
        is_on_seldeliagames_com = false;
    }

    /// <summary>
    /// The creating client starts the scene load here, after Photon confirms the room.
    /// </summary>
    public override void OnCreatedRoom()
    {
        StartLoadingScene();
    }

    public override void OnJoinedRoom()
    { 
    }
    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);

        // Empties the cached rooms and re-enables the buttons so the menu is usable again after
        // reconnecting.
        this.cachedRoomList.Clear();
        Reset_Create_Join_Buttons_Pressed();
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        // Photon sends only changed rooms, so the list is merged into the cache rather than
        // replacing it.
        UpdateCachedRoomList(roomList);
    }

    public override void OnLeftLobby()
    {
        this.cachedRoomList.Clear();
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        base.OnCreateRoomFailed(returnCode, message);

        // Assigning through the property starts the six-second display.
        ErrorDialog = message;
        loadingText.text = string.Empty;

        // Prepare for the next create attempt by the current player
        string tmpSceneName = "srp3m scene " + RandomNumber();
        // A new random name replaces the one that failed and is saved so it survives a restart.
        _sceneName = tmpSceneName;

        PlayerPrefs.SetString(_sceneNamePref, tmpSceneName);
        Reset_Create_Join_Buttons_Pressed();
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        base.OnJoinRoomFailed(returnCode, message);

        ErrorDialog = "Joining scene failed: " + message;
        loadingText.text = string.Empty;
        Reset_Create_Join_Buttons_Pressed();
    }
    #endregion

    public void DisconnectFromServer()
    {
        if (PhotonNetwork.IsConnectedAndReady)
        {
            PhotonNetwork.Disconnect();
        }
    }

    void GetDocJson()
    {
        // Fetches the online settings document from the configured folder.
        StartCoroutine(GetRequest(_pathToJsonFolder + "/webgl/docs/cars-multiplayer.json"));
    }

    /// <summary>
    /// Gets the maximum number of users that can connect to this app from the online settings document,
    /// then connects to the Photon master server.
    /// </summary>
    IEnumerator GetRequest(string uri)
    {
        // Both outcomes connect if not yet connected; only a successful response updates
        // maxNumberOfConnectedPlayers from the document's maxConnectedPlayersToApp field.
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                if (PhotonNetwork.IsConnected == false)
                {
                    PhotonNetwork.ConnectUsingSettings();
                }
            }
            else
            {
                maxConnectedObject = JsonUtility.FromJson<MaxConnectedPlayers>(webRequest.downloadHandler.text);
                maxNumberOfConnectedPlayers = maxConnectedObject.maxConnectedPlayersToApp;

                if (PhotonNetwork.IsConnected == false)
                {
                    PhotonNetwork.ConnectUsingSettings();
                }
            }
        }
    }

    /// <summary>
    /// Check if the parent location of the hosting web page is the publisher's website.
    /// </summary>
    public void Check_If_Seldelia_Games_Com()
    {
        // CheckParentLocation comes from the WebGL page through the __Internal import; a result of
        // 0 or above sets the flag, and -1 or below clears it.
        if (CheckParentLocation() > -1)
        {
            is_on_seldeliagames_com = true;
        }
        else
        {
            is_on_seldeliagames_com = false;
        }
    }

    private void UpdateCachedRoomList(List<RoomInfo> roomList)
    {
        foreach (RoomInfo info in roomList)
        {
            // Remove room from cached room list if it got closed, became invisible or was marked as removed
            if (!info.IsOpen || !info.IsVisible || info.RemovedFromList)
            {
                // Closed, hidden or removed rooms are dropped from the cache if present and are
                // never added.
                if (this.cachedRoomList.ContainsKey(info.Name))
                {
                    this.cachedRoomList.Remove(info.Name);
                }
                    
                continue;
            }

            // Update cached room info
            if (this.cachedRoomList.ContainsKey(info.Name))
            {
                this.cachedRoomList[info.Name] = info;
            }
            // Add new room info to cache
            else
            {
                string roomName = info.Name;
                // New rooms are added only if the name contains "srp3m scene" and is under 18
                // characters; a generated name like "srp3m scene 1234" has 16. The match is
                // case-sensitive, and a known room's info is replaced without this check.
                if (roomName.Contains("srp3m scene") && roomName.Length < 18)
                {
                    this.cachedRoomList.Add(roomName, info);
                }
            }
        }
    }

    void Reset_Create_Join_Buttons_Pressed()
    {
        _create_Join_Buttons_Pressed = false;

        btnCreateText = "Create Scene";
        btnJoinText = "Join";
    }

    string RandomNumber()
    {
        // Random.Range with int bounds excludes the maximum, so this yields 1001 to 9998, always
        // four digits.
        return UnityEngine.Random.Range(1001, 9999).ToString();
    }
}
