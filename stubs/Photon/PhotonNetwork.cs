// Stand-in for Photon PUN classic's PhotonNetwork (global namespace): the game service kept in process, not rebuilt.
// Rooms and their properties live in a static registry shared by the process; the only client run here is this one
// (a test may play another: StandInOtherClientCreatesRoom, StandInOtherClientJoins).
// Connecting, joining and leaving complete on the next frame and call PUN's by-name callbacks on the active
// MonoBehaviours (OnConnectedToPhoton, OnJoinedLobby, OnCreatedRoom, OnJoinedRoom, OnLeftRoom, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

/// <summary>
/// PUN's TypedLobby also has a name and a lobby type; this one has neither, so every room goes into
/// one shared lobby.
/// </summary>
public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
    /// <summary>
    /// PublishUserId is never read here; in PUN it decides whether the players in a room see each
    /// other's UserId.
    /// </summary>
    public bool PublishUserId;
}

/// <summary>
/// PUN's ServerSettings also holds the realtime and voice app ids, the region and the host type;
/// only the chat app id is kept here.
/// </summary>
public class ServerSettings : ScriptableObject
{
    public string ChatAppID;
}

public static class PhotonNetwork
{
    static readonly List<Room> Rooms = new List<Room>();
    static ServerSettings _settings;
    static bool _busy;
    static int _viewIds;

    static PhotonNetwork()
    {
        UnityPlayer.Resetting += () =>
        {
            Rooms.Clear();
            room = null;
            player = new PhotonPlayer();
            connectionState = ConnectionState.Disconnected;
            insideLobby = _busy = false;
            _viewIds = 0;
            _settings = null;
        };
    }

    public static PhotonPlayer player { get; private set; } = new PhotonPlayer();
    public static ConnectionState connectionState { get; private set; }
    public static bool connected => connectionState == ConnectionState.Connected;
    public static bool insideLobby { get; private set; }
    public static Room room { get; private set; }
    public static bool inRoom => room != null;
    public static PhotonPlayer masterClient => room?.Master;
    public static bool isMasterClient => inRoom && room.Master == player;
    public static bool isNonMasterClientInRoom => inRoom && !isMasterClient;
    public static PhotonPlayer[] playerList => inRoom ? room.Players.ToArray() : new[] { player };
    public static string playerName { get => player.NickName; set => player.NickName = value; }
    public static ServerSettings PhotonServerSettings =>
        _settings ??= Resources.Load<ServerSettings>("PhotonServerSettings") ?? ScriptableObject.CreateInstance<ServerSettings>();

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connectionState != ConnectionState.Disconnected) return false;
        connectionState = ConnectionState.Connecting;
        UnityPlayer.Post(() =>
        {
            if (connectionState != ConnectionState.Connecting) return;
            connectionState = ConnectionState.Connected;
            player.UserId ??= Guid.NewGuid().ToString();
            Send("OnConnectedToPhoton");
            insideLobby = true;
            Send("OnJoinedLobby");
            Send("OnReceivedRoomListUpdate");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (connectionState == ConnectionState.Disconnected) return;
        bool wasInRoom = inRoom;
        Exit();
        insideLobby = false;
        connectionState = ConnectionState.Disconnected;
        UnityPlayer.Post(() =>
        {
            if (wasInRoom) Send("OnLeftRoom");
            Send("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>
    /// The typed lobby argument is ignored here, unlike PUN, which lists the new room in the given
    /// lobby.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || inRoom || _busy) return false;
        roomName ??= Guid.NewGuid().ToString();
        if (Rooms.Any(r => r.Name == roomName))
        {
            UnityPlayer.Post(() => Send("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A room with this name exists" }));
            return true;
        }
        // The server makes the room at once (lobby lists show it); this client enters it after the round trip to the
        // game server, two frames later, and stays in the lobby until then.
        var created = new Room(roomName, roomOptions ?? new RoomOptions());
        Rooms.Add(created);
        _busy = true;
        int frames = 2;
        Action enter = null;
        enter = () =>
        {
            if (--frames > 0) return;
            UnityPlayer.FrameStarted -= enter;
            if (!_busy) return;
            _busy = false;
            Enter(created);
            Send("OnCreatedRoom");
            Send("OnJoinedRoom");
        };
        UnityPlayer.FrameStarted += enter;
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!connected || inRoom || _busy) return false;
        _busy = true;
        UnityPlayer.Post(() =>
        {
            _busy = false;
            var target = Rooms.FirstOrDefault(r => r.Name == roomName);
            if (target == null || !target.IsOpen || target.MaxPlayers > 0 && target.PlayerCount >= target.MaxPlayers)
            {
                Send("OnPhotonJoinRoomFailed", new object[] { (short)(target == null ? 32758 : 32765), target == null ? "Room does not exist" : "Room full or closed" });
                return;
            }
            Enter(target);
            Send("OnJoinedRoom");
        });
        return true;
    }

    /// <summary>
    /// becomeInactive is ignored: the player always leaves for good, while PUN keeps it as an
    /// inactive member when the room allows inactive players.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!inRoom) return false;
        Exit();
        UnityPlayer.Post(() =>
        {
            Send("OnLeftRoom");
            if (!connected || inRoom) return;
            insideLobby = true;
            Send("OnJoinedLobby");
        });
        return true;
    }

    // What the lobby lists: the visible rooms, with only the properties published for the lobby.
    public static RoomInfo[] GetRoomList()
    {
        if (!connected) return new RoomInfo[0];
        return Rooms.Where(r => r.IsVisible).Select(r => r.Listing()).ToArray();
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!isMasterClient || !room.Players.Contains(masterClientPlayer)) return false;
        if (room.Master != masterClientPlayer)
        {
            room.Master = masterClientPlayer;
            UnityPlayer.Post(() => Send("OnMasterClientSwitched", masterClientPlayer));
        }
        return true;
    }

    /// <summary>
    /// The group, PUN's interest group for the instantiation event, is ignored, and unlike PUN
    /// nothing about the new object goes to the room's other clients.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        if (!inRoom)
        {
            Debug.LogError("PhotonNetwork.Instantiate(" + prefabName + ") needs a room.");
            return null;
        }
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null || prefab.GetComponent<PhotonView>() == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab with a PhotonView in Resources named " + prefabName);
            return null;
        }
        var go = UnityEngine.Object.Instantiate(prefab, position, rotation);
        foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
        {
            view.viewID = Math.Max(player.ID, 0) * 1000 + ++_viewIds;
            view.owner = player;
        }
        return go;
    }

    // Another client of the service, which this process doesn't run (a test plays it): it creates a room and stays in it
    // as its master, or joins the room this client is in. The room (every property listed in the lobby) and the other
    // client's player carry the given properties, as that client's program would set them.
    public static void StandInOtherClientCreatesRoom(string nickName, int maxPlayers, Dictionary<string, object> properties)
    {
        var created = new Room(Guid.NewGuid().ToString(), new RoomOptions
        {
            MaxPlayers = (byte)maxPlayers, CustomRoomProperties = Table(properties), CustomRoomPropertiesForLobby = properties.Keys.ToArray(),
        });
        Rooms.Add(created);
        Add(created, Other(nickName, properties));
    }

    public static void StandInOtherClientJoins(string nickName, Dictionary<string, object> properties)
    {
        if (!inRoom) return;
        var other = Other(nickName, properties);
        Add(room, other);
        UnityPlayer.Post(() => Send("OnPhotonPlayerConnected", other));
    }

    static PhotonPlayer Other(string nickName, Dictionary<string, object> properties)
    {
        var other = new PhotonPlayer { NickName = nickName, UserId = nickName };
        other.CustomProperties.Merge(Table(properties));
        return other;
    }

    static Hashtable Table(Dictionary<string, object> properties)
    {
        var table = new Hashtable();
        foreach (var kv in properties) table[kv.Key] = kv.Value;
        return table;
    }

    static void Add(Room target, PhotonPlayer joining)
    {
        target.Players.Add(joining);
        target.PlayerCount = target.Players.Count;
        joining.ID = target.NextActor++;
        target.Master ??= joining;
    }

    static void Enter(Room target)
    {
        Add(target, player);
        room = target;
        insideLobby = false;
    }

    static void Exit()
    {
        if (room == null) return;
        room.Players.Remove(player);
        room.PlayerCount = room.Players.Count;
        if (room.PlayerCount == 0) Rooms.Remove(room);
        else if (room.Master == player) room.Master = room.Players[0];
        room = null;
        player.ID = -1;
    }

    // PUN's way of calling back: every active MonoBehaviour with a method of that name gets it.
    internal static void Send(string methodName, params object[] args)
    {
        foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (!behaviour.isActiveAndEnabled) continue;
            var method = FindMethod(behaviour.GetType(), methodName, m => m.GetParameters().Length == 0 || m.GetParameters().Length == args.Length);
            if (method == null) continue;
            try
            {
                method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    internal static MethodInfo FindMethod(Type type, string name, Func<MethodInfo, bool> accept)
    {
        for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == name && accept(m)) return m;
            }
        }
        return null;
    }
}
