/*
 * Synchronizes VR player avatars over the network. InitializeFeature picks the local avatar id and
 * subscribes AssignSyncObjects to room joins, which collects the local controllers and main camera
 * as the objects to send. SendAvatar announces the local avatar and its visibility, while
 * SpawnAvatarFromNet builds or toggles a remote user's avatar with one child per local sync
 * object. Update sends the sync objects' poses on a frame counter, and SyncObjectMoveListenerEnum
 * moves a remote object toward the shared TargetPos and TargetRot lists. Avatar id, visibility and
 * the remote avatar dictionary are static, so every instance shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using TMPro;
public class AvatarController : MonoBehaviour
{
    public GameObject LeftController;
    public GameObject RightController;
    public GameObject LeftNetController;
    public GameObject RightNetController;
    public GameObject NetControllerPrefab;
    [SerializeField]
    public List<AvatarObj> AvatarObjectsToSync;
    public List<AvatarObj> AvatarObjectsFromNet;
    public GameObject VRController;
    public List<GameObject> AvailableAvatarModels;
    /// <summary>
    /// Role of a synced object. SpawnAvatarFromNet gives Headset entries the avatar model and all
    /// other roles the controller prefab.
    /// </summary>
    public enum SyncedObjects
    {

       LeftController,
       RightController,
       Headset
    }

    public class AvatarObj
    {
        public SyncedObjects ObjType;
        public GameObject Obj;
        public AvatarObj()
        {

        }
        public AvatarObj(SyncedObjects _objtype, GameObject _obj)
        {
            ObjType = _objtype;
            Obj = _obj;

        }
    }



    /// <summary>
    /// Frames counted since the last send. Update sends once this reaches 15 and then resets it.
    /// </summary>
    int NetCounter;
    /// <summary>
    /// Seconds each remote interpolation lasts. At zero or below, the loop in
    /// SyncObjectMoveListenerEnum never runs and the object jumps straight to its target.
    /// </summary>
    public float OverTime;
    public int AvIndex;


    List<Vector3> syncpositions;
    List<Quaternion> syncrotations;

    List<SyncedObjects> syncobjectsname;



    public static string ActiveAvatarID;
    public static string MasterAvatarID;
    public static Dictionary<string, NetAvatar> AllNetAvatars;
    public static bool AvatarVisible;
    /// <summary>
    /// Resets the sync list and the static avatar dictionary. The avatar id comes from the
    /// PlayerPrefs key NetUserAvatar, and an empty saved string counts as no preference. With no
    /// preference and an empty AvailableAvatarModels, indexing element 0 throws.
    /// </summary>
    public IEnumerator InitializeFeature(Action<NetworkUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        NetworkManager.Instance._OnJoinedRoom += AssignSyncObjects;
        AvatarObjectsToSync = new List<AvatarObj>();
        AllNetAvatars = new Dictionary<string, NetAvatar>();
        //Check PlayerPrefs User Avatar
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("NetUserAvatar")))
        {
            ActiveAvatarID = PlayerPrefs.GetString("NetUserAvatar");
        }
        //Use first avatar if no preference
        else
        {
            ActiveAvatarID = AvailableAvatarModels[0].name;
        }

        AvatarVisible = false;
        yield return null;
    }
    /// <summary>
    /// Rebuilds the list on each room join in a fixed order: left controller, right controller,
    /// then headset. The Dicom module uses its own controller pair, and each case takes the parent
    /// of the interactor controller object. Update's position arrays and the remote avatars built
    /// in SpawnAvatarFromNet follow this same order.
    /// </summary>
    public void AssignSyncObjects()
    {
        AvatarObjectsToSync = new List<AvatarObj>();
        if (AppManager.Instance._AppModule != AppModule.Dicom)
        {
            AvatarObjectsToSync.Add(new AvatarObj(SyncedObjects.LeftController, VRControllerManager.Instance.LeftControllerOrg_VRInteractorController.transform.parent.gameObject));
            AvatarObjectsToSync.Add(new AvatarObj(SyncedObjects.RightController, VRControllerManager.Instance.RightControllerOrg_VRInteractorController.transform.parent.gameObject));
        }

        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            AvatarObjectsToSync.Add(new AvatarObj(SyncedObjects.LeftController, VRControllerManager.Instance.LeftControllerOrg_VRInteractorControllerDicom.transform.parent.gameObject));
            AvatarObjectsToSync.Add(new AvatarObj(SyncedObjects.RightController, VRControllerManager.Instance.RightControllerOrg_VRInteractorControllerDicom.transform.parent.gameObject));
        }

        AvatarObjectsToSync.Add(new AvatarObj(SyncedObjects.Headset, Camera.main.gameObject));

    }
    private void OnDisable()
    {
        NetworkManager.Instance._OnJoinedRoom -= AssignSyncObjects;
    }

    /// <summary>
    /// The static flag set here also gates Update's sending. The packet carries the avatar id, user
    /// id, the flag and an incremented order counter.
    /// </summary>
    public void SendAvatar(bool isVisible)
    {
        Tester.Log("SEND AVATAR", "white");
        Tester.Log(NetworkManager.UserID, "white");
        Tester.Log(ActiveAvatarID, "white");
        AvatarVisible = isVisible;
        Dictionary<string, object> objDict = new Dictionary<string, object>()
                 {
                 { "AvatarID", ActiveAvatarID },
                  { "UserID", NetworkManager.UserID },
                  { "AvatarVisible", AvatarVisible },
                  { "Order", NetworkManager.IncStateCounter() }
        };

        NetworkManager.OnModeAction?.Invoke((int)NetworkManager.PacketType.SendNetAvatar, objDict, null);
    }
    /// <summary>
    /// An empty user id is ignored. A new user gets a root object under this controller, with one
    /// child per current local sync object, so before any room join the avatar has no children. The
    /// headset child is the first model whose name equals the avatar id, and First throws if none
    /// matches. For a known user, only the root's active state follows isVisible and the avatar id
    /// is left unchanged; isVisible is not applied at creation.
    /// </summary>
    public void SpawnAvatarFromNet(string userid,string avatarid,bool isVisible)
    {
        if (userid == "")
        {
            return;
        }
        Tester.Log(userid, "white");
        Tester.Log(avatarid, "white");
        if (!AllNetAvatars.ContainsKey(userid))
        {
            GameObject go = new GameObject("Avatar_" + userid);
            go.transform.SetParent(this.transform);
            NetAvatar newnetavatar = go.AddComponent<NetAvatar>();
            newnetavatar.AvatarID = avatarid;
            newnetavatar.AvatarMainObj = go;
            
            //spawn avatar objects equal to the required sync objects
            foreach(AvatarController.AvatarObj obj in AvatarObjectsToSync)
            {
                if (obj.ObjType != AvatarController.SyncedObjects.Headset)
                {
                    newnetavatar.AvatarObjects.Add(new AvatarController.AvatarObj(obj.ObjType, Instantiate(NetControllerPrefab, go.transform)));
                }
                else
                {
                    newnetavatar.AvatarObjects.Add(new AvatarController.AvatarObj(obj.ObjType, Instantiate(AvailableAvatarModels.First(x=> x.name==newnetavatar.AvatarID), go.transform)));
                }
            }
            Tester.Log(userid, "white");
            Tester.Log(newnetavatar.AvatarObjects.Count, "white");

            AllNetAvatars.Add(userid, newnetavatar);
            
        }

        else
        {
            Tester.Log("SET AVATAR TO: " + isVisible, "white");
            AllNetAvatars[userid].AvatarMainObj.SetActive(isVisible);
        }

    }
    /// <summary>
    /// Latest targets, indexed like the sync object list but not by user, so every user's
    /// interpolation reads the same entries.
    /// </summary>
    public List<Vector3> TargetPos = new List<Vector3>();
    public List<Quaternion> TargetRot = new List<Quaternion>();
    /// <summary>
    /// Captures the object's starting pose, then lerps toward the targets over OverTime seconds.
    /// The targets are re-read each frame, so an update mid-lerp moves the endpoint. Example: with
    /// OverTime 0.2, 0.05 s after start the fraction is 0.25, a quarter of the way. Afterwards it
    /// sets the exact target.
    /// </summary>
    public IEnumerator SyncObjectMoveListenerEnum(int index,string userid)
    {
        float startTime = Time.time;

        Vector3 PosSource = AllNetAvatars[userid].AvatarObjects[index].Obj.transform.position;
        Quaternion RotSource = AllNetAvatars[userid].AvatarObjects[index].Obj.transform.rotation;

        while (Time.time < startTime + OverTime)
        {
            AllNetAvatars[userid].AvatarObjects[index].Obj.transform.position = Vector3.Lerp(PosSource, TargetPos[index], (Time.time - startTime) / OverTime);
            AllNetAvatars[userid].AvatarObjects[index].Obj.transform.rotation = Quaternion.Lerp(RotSource, TargetRot[index], (Time.time - startTime) / OverTime);
            yield return null;
        }
        //Set once lerp is complete
        AllNetAvatars[userid].AvatarObjects[index].Obj.transform.position = TargetPos[index];
        AllNetAvatars[userid].AvatarObjects[index].Obj.transform.rotation = TargetRot[index];


        yield return null;
    }
    /// <summary>
    /// Waits one frame per destroyed avatar. Each avatar is taken out of the dictionary before it
    /// is destroyed, so no enumeration spans a wait. Clearing AvatarObjectsToSync stops Update sending until
    /// the next room join.
    /// </summary>
    public IEnumerator ClearNetAvatars()
    {
        //Loop through and destroy all avatars, clear dictionary
        if (AllNetAvatars.Count>0)
        {
            while (AllNetAvatars.Count > 0)
            {
                KeyValuePair<string, NetAvatar> netavatar = AllNetAvatars.First();
                AllNetAvatars.Remove(netavatar.Key);
                netavatar.Value.StopAllCoroutines();
                Destroy(netavatar.Value.AvatarMainObj);
                yield return new WaitForEndOfFrame();
            }
            AllNetAvatars.Clear();
            AvatarObjectsToSync.Clear();
        }
    }

    /// <summary>
    /// Destroys one user's root object and removes the entry, then waits for end of frame. Unknown
    /// ids do nothing.
    /// </summary>
    public IEnumerator ClearNetAvatar(string userid)
    {

        if (AllNetAvatars.Count > 0 && AllNetAvatars.ContainsKey(userid))
        {
                Destroy(AllNetAvatars[userid].AvatarMainObj);
            AllNetAvatars.Remove(userid);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Finds the first avatar whose user id is absent from the Photon player list and enlists its
    /// removal as a sequenced coroutine feature. The break ends the loop there, so each call clears
    /// at most one departed user.
    /// </summary>
    public void RefreshAvatars()
    {
        //Check through all netavatar ids for users that are no longer in the room
        foreach(KeyValuePair<string,NetAvatar> netavatar in AllNetAvatars)
        {
            if(PhotonNetwork.playerList.Any(a=>a.UserId == netavatar.Key) == false)
            {
                //user is no longer here, clear avatar
                CoroutineInvoker.Instance.EnlistSequenceFeature(new LanteMex.Scheduling.Coroutines.Feature(ClearNetAvatar(netavatar.Key)));
                break;
            }
        }
    }

    /// <summary>
    /// Sends only in VR, when the avatar is visible and at least two players are in the room. A
    /// failing CheckNet(true) also stops sending, except in the Dicom module.
    /// </summary>
    private void Update()
    {

        if (!AppManager.Instance._IsVR)
        {

            return;
        }
        if (!NetworkManager.Instance.CheckNet(true) && AppManager.Instance._AppModule != AppModule.Dicom)
        {
          
            return;
        }
        if (!AvatarVisible)
        {
            return;
        }

        if(PhotonNetwork.room.PlayerCount<2)
        {
            return;
        }

        // Counts frames that passed the checks above. Starting from 0, frames with counter values
        // 0 to 14 only increment, so a send happens on every 16th such frame.
        if (NetCounter < 15)
        {
            NetCounter++;
            return;
        }

        if (AvatarObjectsToSync is not null && AvatarObjectsToSync.Count > 0)
        {

            // The arrays follow the list order, so index i matches the same role on the receiving
            // avatar.
            Vector3[] Locpositions = new Vector3[AvatarObjectsToSync.Count];
            Quaternion[] Locrotations = new Quaternion[AvatarObjectsToSync.Count];
            for (int i=0;i< AvatarObjectsToSync.Count;i++)
            {
                Locpositions[i] = AvatarObjectsToSync[i].Obj.transform.position;
                Locrotations[i] = AvatarObjectsToSync[i].Obj.transform.rotation;
            }

            Dictionary<string, object> objDict = new Dictionary<string, object>()
                 {
                { "UserID", NetworkManager.UserID },
                { "ObjPositions", Locpositions },
                  { "ObjRotations", Locrotations },

                  {"Order",NetworkManager.IncStateCounter()}
             };

            NetworkManager.OnModeAction?.Invoke((int)NetworkManager.PacketType.SendNetAvatarRefresh, objDict, null);

        }

        // The counter resets even when there was nothing to send, so the next send is another 16
        // frames away.
        NetCounter = 0;
    }

}
