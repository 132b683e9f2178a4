/*
 * Registers custom Photon serializers for eight app data types and offers RPCs to check them end
 * to end. Start registers each type under its own byte code, from 255 down to 248, which has to
 * happen before any RPC carries those types. SendData, run from the component's context menu,
 * builds two screen notes and sends them as one array to the other players, whose TestMulti logs
 * each field. Awake puts the most recently awakened instance in the static Instance field.
 */
using ExitGames.Client.Photon;
using LanteMex.Anatomy;
using LanteMex.Tools;
using UnityEngine;

public class SerializationTest : MonoBehaviour
{

    public static SerializationTest Instance;
    private PhotonView photonView;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        photonView = GetComponent<PhotonView>();
        // Each code must be unique among registered types and identical on every client, and each
        // serialize method must mirror its deserialize method, or receivers cannot decode the
        // payload.
        PhotonPeer.RegisterType(typeof(ScreenNoteData), 255, new SerializeMethod(OrganonSerialization.SerializeNData), new DeserializeMethod(OrganonSerialization.DeserializeNData));

        PhotonPeer.RegisterType(typeof(LanteMex.Anatomy.FeatureMapInfo), 254, new SerializeMethod(OrganonSerialization.SerializeMapInfos), new DeserializeMethod(OrganonSerialization.DeserializeMapInfos));
        PhotonPeer.RegisterType(typeof(LanteMex.Tools.LineData), 253, new SerializeMethod(OrganonSerialization.SerializeLineData), new DeserializeMethod(OrganonSerialization.DeserializeLineData));
        PhotonPeer.RegisterType(typeof(LanteMex.Anatomy.ToolArtifact), 252, new SerializeMethod(OrganonSerialization.SerializeToolArtifact), new DeserializeMethod(OrganonSerialization.DeserializeToolArtifact));
        PhotonPeer.RegisterType(typeof(LanteMex.Anatomy.ToolArtifactGroup), 251, new SerializeMethod(OrganonSerialization.SerializeToolArtifactGroups), new DeserializeMethod(OrganonSerialization.DeserializeToolArtifactGroups));
        PhotonPeer.RegisterType(typeof(ModelHolderNonVRTransformValues), 250, new SerializeMethod(OrganonSerialization.SerializeNonVRTransformValues), new DeserializeMethod(OrganonSerialization.DeserializeNonVRTransformValues));

        PhotonPeer.RegisterType(typeof(PartStateData), 249, new SerializeMethod(OrganonSerialization.SerializePartStateData), new DeserializeMethod(OrganonSerialization.DeserializePartStateData));
        PhotonPeer.RegisterType(typeof(PartDataCons), 248, new SerializeMethod(OrganonSerialization.SerializeConsPartData), new DeserializeMethod(OrganonSerialization.DeserializeConsPartData));
    }

    [ContextMenu("Test Serialization")]
    public void SendData()
    {


        ScreenNoteData SND_1 = new ScreenNoteData();
        ScreenNoteData SND_2 = new ScreenNoteData();

        SND_1._Mode = ModelModes.Action;
        SND_1._LocalPosition = new Vector2(1, 2);
        SND_1._SizeDelta = new Vector2(11, 22);
        SND_1._PartId = "n1234567";
        SND_1._Text = "firstnote";

        SND_2._Mode = ModelModes.Micro;
        SND_2._LocalPosition = new Vector2(501, 502);
        SND_2._SizeDelta = new Vector2(5011, 5022);
        SND_2._PartId = "987654321";
        // SND_1 gets colour index 2 while SND_2 keeps the default, so the receiver's log shows
        // whether that field survives the round trip.
        SND_1._ColorIndex = 2;
        SND_2._Text = "secondnote";

        ScreenNoteData[] data = new ScreenNoteData[] { SND_1, SND_2 };

        // The cast to object makes the array a single RPC argument; without it the array would
        // itself become the params array and each note would travel as a separate argument,
        // matching no TestMulti signature.
        photonView.RPC("TestMulti", PhotonTargets.Others, (object)data);
    }

    [PunRPC]
    public void TestMulti(ScreenNoteData[] snds)
    {
        foreach (ScreenNoteData SND in snds)
        {
            Debug.Log(SND._LocalPosition);
            Debug.Log(SND._SizeDelta);
            Debug.Log(SND._PartId);
            Debug.Log(SND._Text);
            Debug.Log((int)SND._Mode);
            Debug.Log(SND._ColorIndex);
        }
    }

    [PunRPC]
    public void TestSingle(ScreenNoteData snd)
    {
        // Logs every field except the colour index.
        Debug.Log("RECEIVE DATA NOTES");
        Debug.Log(snd._LocalPosition);
        Debug.Log(snd._SizeDelta);
        Debug.Log(snd._PartId);
        Debug.Log(snd._Text);
        Debug.Log((int)snd._Mode);
    }

    #region XML TRANSFER
    [PunRPC]
    public void XMLTransfer(byte[] bytes)
    {
        // ASCII decoding turns any byte above 127 into a question mark.
        Debug.Log(System.Text.Encoding.ASCII.GetString(bytes));
    }
    #endregion
}
