using System;

/// <summary>
/// Setters are protected internal, so only this assembly or subclasses fill it in.
/// </summary>
public class FriendInfo
{
    /// <summary>Use UserId.</summary>
    [Obsolete("Use UserId.")]
    public string Name
    {
        get { return this.UserId; }
    }
    /// <summary>UserId of the user in this lobby server.</summary>
    public string UserId { get; protected internal set; }
    /// <summary>If the user is online.</summary>
    public bool IsOnline { get; protected internal set; }
    /// <summary>The room the user is in. Empty if not known. Null if they are not in a room.</summary>
    public string Room { get; protected internal set; }

    /// <summary>If the user is known to be online and in a room.</summary>
    public bool IsInRoom
    {
        // An empty Room, meaning not known, also counts as not in a room.
        get { return IsOnline && !string.IsNullOrEmpty(this.Room); }
    }

    public override string ToString()
    {
        // For example, an online user with no room prints "abc\t is: on master".
        return $"{UserId}\t is: {((!IsOnline) ? "offline" : (IsInRoom) ? "playing" : "on master")}";
    }
}
