/*
 * Groups nine public string fields describing a room; none is initialised, so each starts null.
 */
using UnityEngine;

public class RoomData
{
    public string RoomName;
    public string RoomTitle;
    public string RoomHost;
    public string RoomModule;
    public string RoomMaxClients;
    public string RoomAccess;
    public string RoomPassword;
    public string RoomClients;
    public string RoomVR;
}
