// Stand-in for Photon PUN and the Photon cloud: an in-process server with one local client.
// Operations answer on later frames, one network event a frame, through callbacks to every
// enabled MonoBehaviourPunCallbacks. PhotonServer is the host's side of the server.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        /// <summary>
        /// Null for a missing key.
        /// </summary>
        public new object this[object key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }
}

namespace Photon.Realtime
{
    using Photon.Pun;

    public enum LobbyType { Default, SqlLobby, AsyncRandomLobby }
    public enum DisconnectCause { None, DisconnectByClientLogic }
    public enum ClientState { PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, JoiningLobby, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }

    public class LoadBalancingClient { }

    public class TypedLobby
    {
        public readonly string Name;
        public readonly LobbyType Type;

        public TypedLobby(string name, LobbyType type) => (Name, Type) = (name, type);
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true, IsOpen = true;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class Player
    {
        public string NickName = "";
        public int ActorNumber { get; internal set; } = -1;
    }

    public class RoomInfo
    {
        internal bool isOpen = true, isVisible = true;

        public string Name { get; internal set; }
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;
        public bool RemovedFromList { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        public int PlayerCount { get; internal set; }
        public int MaxPlayers { get; internal set; }
    }

    /// <summary>
    /// A room on the server; the lobby sees RoomInfo copies of it.
    /// </summary>
    public class Room : RoomInfo
    {
        internal string lobby, version, sceneKey;
        internal string[] lobbyProperties;
        internal readonly List<Player> players = new List<Player>();
        internal int masterActor, nextActor = 1;

        public new bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                PhotonNetwork.RoomChanged(this, false);
            }
        }

        internal RoomInfo Listed(bool removed)
        {
            var properties = new Hashtable();
            foreach (var p in CustomProperties.Where(p => lobbyProperties == null || lobbyProperties.Contains(p.Key))) properties[p.Key] = p.Value;
            return new RoomInfo { Name = Name, isOpen = isOpen, isVisible = isVisible, RemovedFromList = removed, CustomProperties = properties, PlayerCount = players.Count, MaxPlayers = MaxPlayers };
        }

        internal void Add(Player player)
        {
            player.ActorNumber = nextActor++;
            players.Add(player);
            if (players.Count == 1) masterActor = player.ActorNumber;
        }

        internal void Remove(Player player)
        {
            players.Remove(player);
            if (players.Count == 0) PhotonNetwork.rooms.Remove(this);
            else if (masterActor == player.ActorNumber) masterActor = players.Min(p => p.ActorNumber);
            PhotonNetwork.RoomChanged(this, players.Count == 0);
        }
    }
}

namespace Photon.Pun
{
    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public class AppSettings
    {
        /// <summary>
        /// Clients see only the rooms made with their own version.
        /// </summary>
        public string AppVersion = "1.0";
    }

    public class PhotonView : MonoBehaviour
    {
        internal int ownerActor;

        /// <summary>
        /// A view with no owner is the master client's.
        /// </summary>
        public int OwnerActorNr => ownerActor != 0 ? ownerActor : PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom.masterActor : PhotonNetwork.LocalPlayer.ActorNumber;
        public bool IsMine => OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        /// <summary>
        /// The view on the component's object or its nearest parent.
        /// </summary>
        public static PhotonView Get(Component component)
        {
            for (var t = component.transform; t; t = t.parent)
                if (t.TryGetComponent(out PhotonView view)) return view;
            return null;
        }
    }

    /// <summary>
    /// Empty here; PUN's MonoBehaviourPun offers a photonView property for the view on the same
    /// object.
    /// </summary>
    public class MonoBehaviourPun : MonoBehaviour { }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() => PhotonNetwork.targets.Add(this);
        public virtual void OnDisable() => PhotonNetwork.targets.Remove(this);
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    }

    public static class PhotonNetwork
    {
        static readonly Queue<Action> events = new Queue<Action>();
        internal static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        internal static readonly List<Room> rooms = new List<Room>();
        internal static int othersOnline;
        static TypedLobby lobby;

        public static bool AutomaticallySyncScene;
        public static Player LocalPlayer { get; private set; } = new Player();
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();
        public static ServerSettings PhotonServerSettings { get; private set; } = new ServerSettings();
        public static ClientState NetworkClientState { get; private set; }
        public static Room CurrentRoom { get; private set; }
        public static AsyncOperationHandle<SceneInstance> PhotonSceneLoadHandle { get; private set; }

        public static bool IsConnected => NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected;
        public static bool IsConnectedAndReady => NetworkClientState == ClientState.ConnectedToMasterServer || InLobby || InRoom;
        public static bool InLobby => NetworkClientState == ClientState.JoinedLobby;
        public static bool InRoom => NetworkClientState == ClientState.Joined;
        public static Player[] PlayerList => CurrentRoom?.players.OrderBy(p => p.ActorNumber).ToArray() ?? new Player[0];
        public static Player[] PlayerListOthers => PlayerList.Where(p => p != LocalPlayer).ToArray();

        /// <summary>
        /// Every player on the server: the local one and the others online.
        /// </summary>
        public static int CountOfPlayers => (IsConnected ? 1 : 0) + othersOnline;

        static string AppVersion => PhotonServerSettings.AppSettings.AppVersion;

        /// <summary>
        /// Hands the next network event to the callbacks; the engine calls it once a frame.
        /// </summary>
        internal static void Dispatch()
        {
            if (events.Count > 0) events.Dequeue()();
        }

        internal static void Enqueue(Action networkEvent) => events.Enqueue(networkEvent);

        internal static void Call(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (var target in targets.ToArray())
            {
                if (!target) continue;
                try
                {
                    callback(target);
                }
                catch (Exception e)
                {
                    Debug.LogError($"{e.GetType().Name}: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Tells a client in the room's lobby that the room appeared, changed or went.
        /// </summary>
        internal static void RoomChanged(Room room, bool removed)
        {
            if (InLobby) Enqueue(() => ListRooms(new[] { room }, removed, false));
        }

        static void ListRooms(IEnumerable<Room> list, bool removed, bool always)
        {
            if (!InLobby) return;
            var infos = list.Where(r => r.lobby == lobby.Name && r.version == AppVersion).Select(r => r.Listed(removed)).ToList();
            if (always || infos.Count > 0) Call(t => t.OnRoomListUpdate(infos));
        }

        public static bool ConnectUsingSettings()
        {
            if (IsConnected) return false;
            NetworkClientState = ClientState.ConnectingToMasterServer;
            Enqueue(OnMaster);
            return true;
        }

        static void OnMaster()
        {
            NetworkClientState = ClientState.ConnectedToMasterServer;
            Call(t => t.OnConnectedToMaster());
        }

        public static bool JoinLobby(TypedLobby typedLobby)
        {
            if (NetworkClientState != ClientState.ConnectedToMasterServer) return false;
            NetworkClientState = ClientState.JoiningLobby;
            Enqueue(() =>
            {
                lobby = typedLobby;
                NetworkClientState = ClientState.JoinedLobby;
                Call(t => t.OnJoinedLobby());
            });
            Enqueue(() => ListRooms(rooms.ToList(), false, true));
            return true;
        }

        /// <summary>
        /// A null roomName makes a room named null here, where PUN has the server choose a name; a
        /// null roomOptions throws in the queued event, where PUN uses default options.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions)
        {
            if (!IsConnectedAndReady || InRoom) return false;
            var before = NetworkClientState;
            NetworkClientState = ClientState.Joining;
            Enqueue(() =>
            {
                if (rooms.Any(r => r.Name == roomName))
                {
                    NetworkClientState = before;
                    Call(t => t.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
                    return;
                }
                var room = new Room
                {
                    Name = roomName, MaxPlayers = roomOptions.MaxPlayers, isOpen = roomOptions.IsOpen, isVisible = roomOptions.IsVisible,
                    CustomProperties = roomOptions.CustomRoomProperties ?? new Hashtable(), lobbyProperties = roomOptions.CustomRoomPropertiesForLobby ?? new string[0],
                    lobby = lobby?.Name, version = AppVersion,
                };
                rooms.Add(room);
                Enter(room);
                Call(t => t.OnCreatedRoom());
                Enqueue(() => Call(t => t.OnJoinedRoom()));
            });
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (!IsConnectedAndReady || InRoom) return false;
            var before = NetworkClientState;
            NetworkClientState = ClientState.Joining;
            Enqueue(() =>
            {
                var room = rooms.FirstOrDefault(r => r.Name == roomName);
                var (code, message) = room == null ? (32758, "Game does not exist") : !room.IsOpen ? (32764, "Game closed")
                    : room.MaxPlayers > 0 && room.players.Count >= room.MaxPlayers ? (32765, "Game full") : (0, null);
                if (code != 0)
                {
                    NetworkClientState = before;
                    Call(t => t.OnJoinRoomFailed((short)code, message));
                    return;
                }
                Enter(room);
                Call(t => t.OnJoinedRoom());
                if (AutomaticallySyncScene && room.sceneKey != null) PhotonSceneLoadHandle = Addressables.LoadSceneAsync(room.sceneKey, LoadSceneMode.Single);
            });
            return true;
        }

        static void Enter(Room room)
        {
            room.Add(LocalPlayer);
            CurrentRoom = room;
            NetworkClientState = ClientState.Joined;
            RoomChanged(room, false);
        }

        static void Vacate()
        {
            CurrentRoom?.Remove(LocalPlayer);
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
        }

        /// <summary>
        /// OnLeftRoom, then back on the master server in a later frame.
        /// </summary>
        public static bool LeaveRoom()
        {
            if (!InRoom) return false;
            NetworkClientState = ClientState.Leaving;
            Enqueue(() =>
            {
                Vacate();
                NetworkClientState = ClientState.ConnectingToMasterServer;
                Call(t => t.OnLeftRoom());
                Enqueue(OnMaster);
            });
            return true;
        }

        public static void Disconnect()
        {
            if (!IsConnected) return;
            NetworkClientState = ClientState.Disconnecting;
            Enqueue(() =>
            {
                Vacate();
                NetworkClientState = ClientState.Disconnected;
                Call(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        /// <summary>
        /// Clones the prefab from Resources with its view owned by the local player, set before it wakes.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            // Works here without a room and ignores group, and a name missing from Resources
            // throws; PUN's Instantiate logs an error and returns null outside a room or for a
            // missing prefab, and uses group as the interest group.
            var prefab = (GameObject)Resources.Load(prefabName);
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            var clone = Object.Instantiate(prefab, position, rotation);
            prefab.SetActive(wasActive);
            if (clone.TryGetComponent(out PhotonView view)) view.ownerActor = LocalPlayer.ActorNumber;
            clone.SetActive(wasActive);
            return clone;
        }

        /// <summary>
        /// Destroys any object here, networked or not and whoever owns it, on this client only; PUN
        /// removes only objects with a PhotonView that the client may destroy, for every client in
        /// the room.
        /// </summary>
        public static void Destroy(GameObject targetGo) => Object.Destroy(targetGo);
        public static void Destroy(PhotonView targetView) => Object.Destroy(targetView.gameObject);

        internal static void Reset()
        {
            events.Clear();
            targets.Clear();
            rooms.Clear();
            (othersOnline, lobby, AutomaticallySyncScene, CurrentRoom, PhotonSceneLoadHandle) = (0, null, false, null, default);
            (LocalPlayer, PhotonServerSettings, NetworkClientState) = (new Player(), new ServerSettings(), ClientState.PeerCreated);
        }
    }

    /// <summary>
    /// The host's side of the stand-in server: other players, their rooms, and players entering and
    /// leaving the local client's room.
    /// </summary>
    public static class PhotonServer
    {
        public static void SetOthersOnline(int count) => PhotonNetwork.othersOnline = count;

        /// <summary>
        /// A room made by another player, whose master has the scene of sceneKey loaded.
        /// </summary>
        public static void AddRoom(string name, string lobby, string appVersion, int maxPlayers, Hashtable properties, string sceneKey, params string[] players)
        {
            var room = new Room { Name = name, lobby = lobby, version = appVersion, MaxPlayers = maxPlayers, CustomProperties = properties, sceneKey = sceneKey };
            foreach (var nick in players) room.Add(new Player { NickName = nick });
            PhotonNetwork.rooms.Add(room);
            PhotonNetwork.RoomChanged(room, false);
        }

        static Room Find(string name) => PhotonNetwork.rooms.First(r => r.Name == name);

        public static void CloseRoom(string name)
        {
            var room = Find(name);
            room.isOpen = false;
            PhotonNetwork.RoomChanged(room, false);
        }

        public static void RemoveRoom(string name)
        {
            var room = Find(name);
            PhotonNetwork.rooms.Remove(room);
            PhotonNetwork.RoomChanged(room, true);
        }

        /// <summary>
        /// Another player enters the local client's room, on a later frame.
        /// </summary>
        public static void Enter(string nickName) => PhotonNetwork.Enqueue(() =>
        {
            if (!PhotonNetwork.InRoom) return;
            var player = new Player { NickName = nickName };
            PhotonNetwork.CurrentRoom.Add(player);
            PhotonNetwork.RoomChanged(PhotonNetwork.CurrentRoom, false);
            PhotonNetwork.Call(t => t.OnPlayerEnteredRoom(player));
        });

        public static void Leave(string nickName) => PhotonNetwork.Enqueue(() =>
        {
            var player = PhotonNetwork.PlayerListOthers.FirstOrDefault(p => p.NickName == nickName);
            if (player == null) return;
            PhotonNetwork.CurrentRoom.Remove(player);
            PhotonNetwork.Call(t => t.OnPlayerLeftRoom(player));
        });
    }
}
