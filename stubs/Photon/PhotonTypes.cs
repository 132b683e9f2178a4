// Stand-in for Photon PUN classic's players, rooms and views (global namespace, and Photon.MonoBehaviour):
// PhotonView.RPC calls the [PunRPC] method on the views with that viewID that exist here, for the targets that
// include this client. What goes to the room's other clients (played by a test, see PhotonNetwork) is printed, as
// "[Photon] Method to #2 'Name': args", since no other client runs in this process. Via-server targets go through
// Protocol.Serialize/Deserialize and arrive on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour { }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public struct PhotonMessageInfo
{
    public PhotonPlayer sender;
    public PhotonView photonView;
}

public class PhotonPlayer
{
    public int ID { get; internal set; } = -1;
    public string UserId { get; internal set; }
    public string NickName { get; set; } = "";
    public Hashtable CustomProperties { get; } = new Hashtable();

    /// <summary>
    /// webForward is ignored here and in Room.SetCustomProperties; PUN also forwards such changes
    /// to the app's webhooks.
    /// </summary>
    public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null || !CustomProperties.Matches(expectedValues)) return false;
        CustomProperties.Merge(propertiesToSet);
        if (PhotonNetwork.inRoom) UnityPlayer.Post(() => PhotonNetwork.Send("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { this, propertiesToSet } }));
        return true;
    }

    public override string ToString() => "#" + ID + " '" + NickName + "'";
}

public class RoomInfo
{
    public string Name { get; }
    public byte MaxPlayers { get; }
    public int PlayerCount { get; internal set; }
    public Hashtable CustomProperties { get; }

    internal RoomInfo(string name, byte maxPlayers, int playerCount, Hashtable properties)
    {
        Name = name;
        MaxPlayers = maxPlayers;
        PlayerCount = playerCount;
        CustomProperties = properties;
    }
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    internal PhotonPlayer Master;
    internal int NextActor = 1;
    internal readonly bool IsOpen, IsVisible;
    readonly string[] _lobbyProperties;

    internal Room(string name, RoomOptions options) : base(name, options.MaxPlayers, 0, new Hashtable())
    {
        if (options.CustomRoomProperties != null) CustomProperties.Merge(options.CustomRoomProperties);
        IsOpen = options.IsOpen;
        IsVisible = options.IsVisible;
        _lobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0];
    }

    public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null || !CustomProperties.Matches(expectedValues)) return false;
        CustomProperties.Merge(propertiesToSet);
        UnityPlayer.Post(() => PhotonNetwork.Send("OnPhotonCustomRoomPropertiesChanged", propertiesToSet));
        return true;
    }

    internal RoomInfo Listing()
    {
        var listed = new Hashtable();
        foreach (var key in _lobbyProperties)
        {
            if (CustomProperties.ContainsKey(key)) listed[key] = CustomProperties[key];
        }
        return new RoomInfo(Name, MaxPlayers, PlayerCount, listed);
    }
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    public int viewID;
    public PhotonPlayer owner;

    /// <summary>
    /// Ownership passes at once without a request; PUN sends a request to the current owner, and
    /// with the default fixed ownership option the owner does not change.
    /// </summary>
    public void RequestOwnership() => owner = PhotonNetwork.player;

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogWarning("RPC " + methodName + " not sent: not in a room.");
            return;
        }
        foreach (var other in PhotonNetwork.room.Players.Where(p => p != PhotonNetwork.player && (target != PhotonTargets.MasterClient || p == PhotonNetwork.room.Master)))
            ToOther(methodName, other, parameters);
        switch (target)
        {
            case PhotonTargets.All:
            // Buffered targets act as unbuffered here: a player who joins later through
            // StandInOtherClientJoins is never given the call, while PUN's server keeps buffered
            // RPCs for later joiners.
            case PhotonTargets.AllBuffered:
                Deliver(methodName, parameters);
                break;
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
            case PhotonTargets.MasterClient when PhotonNetwork.isMasterClient:
                var sent = Protocol.Serialize(parameters);
                UnityPlayer.Post(() => Deliver(methodName, (object[])Protocol.Deserialize(sent)));
                break;
        }
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (PhotonNetwork.inRoom && targetPlayer == PhotonNetwork.player) Deliver(methodName, parameters);
        else if (PhotonNetwork.inRoom && PhotonNetwork.room.Players.Contains(targetPlayer)) ToOther(methodName, targetPlayer, parameters);
    }

    static void ToOther(string methodName, PhotonPlayer other, object[] parameters) =>
        Console.WriteLine("[Photon] " + methodName + " to " + other + ": " + string.Join(", ", (parameters ?? new object[0]).Select(Show)));

    static string Show(object value) => value is Dictionary<string, object> d
        ? "{" + string.Join(", ", d.Select(kv => kv.Key + "=" + Show(kv.Value))) + "}"
        : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

    void Deliver(string methodName, object[] args)
    {
        args ??= new object[0];
        var info = new PhotonMessageInfo { sender = PhotonNetwork.player, photonView = this };
        bool found = false;
        foreach (var view in FindObjectsOfType<PhotonView>().Where(v => v.viewID == viewID))
        {
            foreach (var behaviour in view.GetComponents<UnityEngine.MonoBehaviour>())
            {
                var method = PhotonNetwork.FindMethod(behaviour.GetType(), methodName, m => m.IsDefined(typeof(PunRPC), true) && Fits(m.GetParameters(), args.Length));
                if (method == null) continue;
                found = true;
                var call = method.GetParameters().Length == args.Length ? args : args.Append(info).ToArray();
                try
                {
                    method.Invoke(behaviour, call);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
        if (!found) Debug.LogError("PhotonView " + viewID + ": no [PunRPC] method " + methodName + " taking " + args.Length + " arguments.");
    }

    static bool Fits(ParameterInfo[] ps, int count) =>
        ps.Length == count || ps.Length == count + 1 && ps[count].ParameterType == typeof(PhotonMessageInfo);
}
