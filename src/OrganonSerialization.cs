/*
 * Converts shared-scene data to and from byte arrays so Photon can send it as custom types. This
 * covers screen notes, feature-map ids, drawn lines, tool artifacts, part states, dissolve and
 * volume-rendering settings, and colors. Start registers a serialize/deserialize pair for each
 * type under its own type code, from 255 down to 238, and Photon calls that pair whenever such a
 * value is sent or received. The byte-array serializers compute a length, resize a per-type static
 * buffer to it, write fields in a fixed order through the Ser* helpers built on
 * Protocol.Serialize, and return that buffer. The matching deserializer points the same field at
 * the received array and reads the fields back in the same order with the Des* helpers. Composite
 * types embed other serializers' output as length-prefixed blocks, CheckAvailable checks lengths
 * read from the wire before bytes are copied, and a fixed-width StreamBuffer pair for screen notes
 * sits beside the registered one.
 */
using System.Text;
using UnityEngine;
using ExitGames.Client.Photon;
using UnityVolumeRendering;
using LanteMex.Anatomy;
using LanteMex.Tools;
using System;
using System.Collections.Generic;

public class OrganonSerialization :MonoBehaviour
{
    /// <summary>
    /// Per-type scratch buffers. Each serializer resizes its own field, fills it and returns it.
    /// Each deserializer replaces the field with the received array and locks on it while reading.
    /// </summary>
    public static byte[] ScreenNotesMem =new byte[3];
    public static byte[] MapInfosMem= new byte[3];
    public static byte[] LineDataMem= new byte[3];
    public static byte[] ToolArtifactsMem= new byte[3];
    public static byte[] ToolArtifactGroupsMem= new byte[3];
    public static byte[] NonVRTransformValuesMem= new byte[3];
    public static byte[] PartStateDataMem= new byte[3];
    public static byte[] ConsPartDataMem= new byte[3];
    public static byte[] FuncDissDataMem= new byte[3];
    public static byte[] DissSceneStateMem= new byte[3];
    public static byte[] ToolsUISceneElMem= new byte[3];
    public static byte[] DissSceneStateVRMem= new byte[3];
    public static byte[] TFColourControlPointMem = new byte[3];
    public static byte[] DicomVolumePresetMem = new byte[3];
    public static byte[] TFAlphaControlPointMem = new byte[3];
    public static byte[] TF1DSerialisationDataMem = new byte[3];
    public static byte[] DicomVolumeSceneMem = new byte[3];
    public static byte[] ColorMem = new byte[3];
    /// <summary>
    /// The type code is what Photon writes on the wire to pick the deserializer, so every peer must
    /// register the same type under the same code before any such value is exchanged.
    /// </summary>
    void Start()
    {
        // Screen notes are registered with the length-prefixed SerializeNData/DeserializeNData
        // pair, not the fixed-width StreamBuffer pair below.
        PhotonPeer.RegisterType(typeof(ScreenNoteData), (byte)255, SerializeNData, DeserializeNData);
        PhotonPeer.RegisterType(typeof(FeatureMapInfo), (byte)254, SerializeMapInfos, DeserializeMapInfos);
        PhotonPeer.RegisterType(typeof(LineData), (byte)253, SerializeLineData, DeserializeLineData);
        PhotonPeer.RegisterType(typeof(ToolArtifact), (byte)252, SerializeToolArtifact, DeserializeToolArtifact);
        PhotonPeer.RegisterType(typeof(ToolArtifactGroup), (byte)251, SerializeToolArtifactGroups, DeserializeToolArtifactGroups);
        PhotonPeer.RegisterType(typeof(ModelHolderNonVRTransformValues), (byte)250, SerializeNonVRTransformValues, DeserializeNonVRTransformValues);
        PhotonPeer.RegisterType(typeof(PartStateData), (byte)249, SerializePartStateData, DeserializePartStateData);
        PhotonPeer.RegisterType(typeof(PartDataCons), (byte)248, SerializeConsPartData, DeserializeConsPartData);
        PhotonPeer.RegisterType(typeof(FunctionDissolvedData), (byte)247, SerializeFunctionDissolvedData, DeserializeFunctionDissolvedData);
        PhotonPeer.RegisterType(typeof(DissolveSceneState), (byte)246, SerializeDissolveSceneState, DeserializeDissolveSceneState);
        PhotonPeer.RegisterType(typeof(ToolsUISceneElement), (byte)245, SerializeToolsUISceneElement,DeserializeToolsUISceneElement );
        PhotonPeer.RegisterType(typeof(DissolveSceneStateVR), (byte)244, SerializeDissolveSceneStateVR,DeserializeDissolveSceneStateVR );
        PhotonPeer.RegisterType(typeof(TFColourControlPoint), (byte)243, SerializeTFColourControlPoint, DeserializeTFColourControlPoint);
        PhotonPeer.RegisterType(typeof(DICOMVolumePreset), (byte)242, SerializeDICOMVolumePreset, DeserializeDICOMVolumePreset);
        PhotonPeer.RegisterType(typeof(TFAlphaControlPoint), (byte)241, SerializeTFAlphaControlPoint, DeserializeTFAlphaControlPoint);
        PhotonPeer.RegisterType(typeof(UnityVolumeRendering.TransferFunctionDatabase.TF1DSerialisationData), (byte)240, SerializeTF1DSerialisationData, DeserializeTF1DSerialisationData);
        PhotonPeer.RegisterType(typeof(DICOMVolumeScene), (byte)239, SerializeDicomVolumeScene, DeserializeDicomVolumeScene);
        PhotonPeer.RegisterType(typeof(UnityEngine.Color), (byte)238, SerializeColor, DeserializeColor);

    }
    /// <summary>
    /// Set to the fixed screen-note record size and logged by SerializeScreenNoteData; nothing else
    /// shown reads it.
    /// </summary>
    public static short BytesSum;
    /// <summary>
    /// Writes a screen note as a fixed-width record: two Vector2 as four floats at offset 0, the
    /// part id as 9 ASCII bytes at 16, the text as 200 bytes at 25, the mode as a 4-byte int at 225
    /// and the color index as one byte at 229.
    /// </summary>
    public static short SerializeScreenNoteData(StreamBuffer outStream, object customobject)
    {
        ScreenNoteData sn = (ScreenNoteData)customobject;
        float[] v2 = v2a(sn._LocalPosition);
        float[] v3 = v2a(sn._SizeDelta);
        // Shorter text is padded with spaces to 200 characters, e.g. "hi" plus 198 spaces. Longer
        // text is left as is here, but only its first 200 bytes are copied below, so it is cut off
        // in the record.
        if (sn._Text.Length<200)
        {
            sn._Text = sn._Text.PadRight(200);
        }
        byte[] t = System.Text.Encoding.ASCII.GetBytes(sn._Text);
        // Same padding rule for the part id at width 9; longer ids are cut to 9 bytes by the copy
        // below.
        if (sn._PartId.Length <9)
        {
            sn._PartId = sn._PartId.PadRight(9);
        }
        byte[] s = System.Text.Encoding.ASCII.GetBytes(sn._PartId);
        int m = (int)sn._Mode;
        byte c = sn._ColorIndex;
        
        // BytesSum and the Tester.Log calls only record sizes and offsets; they do not change the
        // bytes written.
        BytesSum = Convert.ToInt16(238);
        Tester.Log(BytesSum, "white");//was wird gesendet?
        lock(ScreenNotesMem)
        {
            byte[] data = ScreenNotesMem;
            int index = 0;
            for (int i = 0; i < v2.Length; i++)
            {
                Protocol.Serialize(v2[i], data, ref index);
            }
            Tester.Log(index, "white");//wie weit?

            for (int i = 0; i < v3.Length; i++)
            {
                Protocol.Serialize(v3[i], data, ref index);
            }
            Tester.Log(index, "white");

            // Fixed-width copies with no length prefix, so the reader must use the same widths 9
            // and 200; after both, index is 225.
            Array.Copy(s, 0, data, index, 9);
            index += 9;
            Tester.Log(index, "white");

            Array.Copy(t, 0, data, index, 200);
            index += 200;
            Tester.Log(index, "white");

            Protocol.Serialize(m, data, ref index);
            Tester.Log(index, "white");

            // The color index is stored as a single raw byte, not a 4-byte int like the mode.
            data[index] = c;
            index++;
            Tester.Log(index, "white");

            // 238 bytes of the buffer go to the stream, and 238 is also the length returned to
            // Photon.
            outStream.Write(data, 0, 238);
        }

        return 238;


    }


    /// <summary>
    /// Length-prefixed form of a screen note: the two Vector2 (16 bytes), then the part id and the
    /// text each as a 4-byte length plus ASCII bytes, then the mode as a 4-byte int and one
    /// trailing color byte. Example: a 9-character part id and 5-character text write 16 + 13 + 9 +
    /// 4 + 1 = 43 bytes.
    /// </summary>
    public static byte[] SerializeNData(object customobject)
    {
        ScreenNoteData sn = (ScreenNoteData)customobject;
        Tester.Log(sn._Text, "white");

        // Lengths are counted in characters and match what SerString writes for ASCII text. The
        // computed size can exceed the bytes written, and DeserializeNData stops after the color
        // byte, so trailing zero bytes are ignored.
        Int16 ln = (short)(4 * 6 + sn._PartId.Length + 4 + sn._Text.Length + 4 + 4 + 1);

        // Array.Resize allocates a new array only when the length changes; with an unchanged
        // length the previous array is reused and overwritten.
        Array.Resize<byte>(ref ScreenNotesMem, ln);
        lock (ScreenNotesMem)
        {
            byte[] data = ScreenNotesMem;
            int index = 0;
            SerVector2(sn._LocalPosition, data, ref index);
            SerVector2(sn._SizeDelta, data, ref index);
            SerString(sn._PartId, data, ref index);
            SerString(sn._Text, data, ref index);
            Protocol.Serialize((int)sn._Mode, data, ref index);
            data[index] = sn._ColorIndex;
            index++;
            Tester.Log(index, "white");
            return data;
        }


    }

    /// <summary>
    /// Reads one 238-byte record into ScreenNotesMem and parses it at the offsets
    /// SerializeScreenNoteData uses. Part id and text keep their space padding, so a 5-character
    /// note comes back as 200 characters.
    /// </summary>
    public static object DeserializeScreenNoteData(StreamBuffer inStream, short length)
    {
        Tester.Log("DESE", "white");
        ScreenNoteData nd = new ScreenNoteData();


        float[] v2 = new float[2];
        float[] v3 = new float[2];

        lock(ScreenNotesMem)
        {
            Tester.Log(ScreenNotesMem.Length, "white");
            // Reads into the shared static buffer, which must already hold at least 238 bytes for
            // this call to succeed.
            inStream.Read(ScreenNotesMem, 0, 238);
            int index = 0;

            for (int i = 0; i < v2.Length; i++)
            {
                Protocol.Deserialize(out v2[i], ScreenNotesMem, ref index);
            }
            nd._LocalPosition = a2v(v2);

            for (int i = 0; i < v3.Length; i++)
            {
                Protocol.Deserialize(out v3[i], ScreenNotesMem, ref index);
            }
            nd._SizeDelta = a2v(v3);

            byte[] t = new byte[9];
            Array.Copy(ScreenNotesMem, index, t, 0, 9);
            nd._PartId = ASCIIEncoding.ASCII.GetString(t);
            index += 9;

            byte[] k = new byte[200];
            Array.Copy(ScreenNotesMem, index, k, 0, 200);
            nd._Text = ASCIIEncoding.ASCII.GetString(k);
            index += 200;

            Protocol.Deserialize(out int mode, ScreenNotesMem, ref index);
            nd._Mode = (ModelModes)mode;
            nd._ColorIndex = ScreenNotesMem[index];
        }

        Tester.Log(nd._LocalPosition, "white");
        Tester.Log(nd._SizeDelta, "white");
        Tester.Log(nd._PartId, "white");
        Tester.Log(nd._Text, "white");
        Tester.Log((int)nd._Mode, "white");
        return nd;

    }

    /// <summary>
    /// Reads fields in exactly the order SerializeNData wrote them. DesString checks each length
    /// prefix against the remaining bytes, and the color byte after the mode int is read without
    /// advancing index because nothing follows.
    /// </summary>
    public static ScreenNoteData DeserializeNData(byte[] input)
    {
        Tester.Log("DESE", "white");
        ScreenNoteData nd = new ScreenNoteData();

        // The field is rebound to the incoming array rather than copied into the old buffer.
        ScreenNotesMem = input;
        lock (ScreenNotesMem)
        {
            Tester.Log(ScreenNotesMem.Length, "white");

            int index = 0;

            nd._LocalPosition = DesVector2(ScreenNotesMem, ref index);
            nd._SizeDelta = DesVector2(ScreenNotesMem, ref index);

            nd._PartId = DesString(ScreenNotesMem, ref index);

            nd._Text = DesString(ScreenNotesMem, ref index);

            nd._Mode = (ModelModes)DesEnum(ScreenNotesMem, ref index);
            nd._ColorIndex = ScreenNotesMem[index];

        }

        return nd;

    }


    /// <summary>
    /// Layout is the id as length-prefixed ASCII followed by the map mode as a 4-byte int, so a
    /// 6-character id gives 6 + 8 = 14 bytes.
    /// </summary>
    public static byte[] SerializeMapInfos(object customobject)
    {
        FeatureMapInfo mapInfo = (FeatureMapInfo)customobject;

        Int16 ln = (short)(mapInfo._Id.Length + 4 + 4);

        Array.Resize<byte>(ref MapInfosMem, ln);
        lock (MapInfosMem)
        {
            byte[]data = MapInfosMem;
            int index = 0;

            Tester.Log(data.Length, "white");
            SerString(mapInfo._Id, data, ref index);
            Protocol.Serialize((int)mapInfo._FeatureMapMode, data, ref index);
            Tester.Log(index, "white");
            return data;
        }


    }


    /// <summary>
    /// Reverses SerializeMapInfos; the mode int is cast back to FeatureMapModes without a range
    /// check.
    /// </summary>
    public static FeatureMapInfo DeserializeMapInfos(byte[] input)
    {
        Tester.Log("DESE", "white");
        FeatureMapInfo mapInfo = new FeatureMapInfo();


        MapInfosMem = input;
        lock (MapInfosMem)
        {
            int index = 0;


            mapInfo._Id = DesString(MapInfosMem, ref index);
            mapInfo._FeatureMapMode = (FeatureMapModes)DesEnum(MapInfosMem, ref index);

        }
        return mapInfo;
    }


    /// <summary>
    /// Layout is color as four floats, line width, point count as a 4-byte int, then three floats
    /// per point. The buffer reserves 16 bytes per point plus 28, e.g. 76 bytes for three points.
    /// </summary>
    public static byte[] SerializeLineData(object customobject)
    {

        LineData ld = (LineData)customobject;

        short ln = (short)(4 * ld._LinePoints.Length * 4 + 4 * 4 + 4 + 4 + 4);

        Array.Resize<byte>(ref LineDataMem, ln);
        lock (LineDataMem)
        {
            byte[] data = LineDataMem;
            int index = 0;

            SerColor(ld._LineColor, data, ref index);
            Protocol.Serialize(ld._LineWidth, data, ref index);
            Protocol.Serialize(ld._LinePoints.Length, data, ref index);

            for (int i = 0; i < ld._LinePoints.Length; i++)
            {
                SerVector3(ld._LinePoints[i], data, ref index);
            }

            Tester.Log(index, "white");
            return data;
        }


    }

    /// <summary>
    /// Reads color, width and count in write order, then the points.
    /// </summary>
    public static LineData DeserializeLineData(byte[] input)
    {
        Tester.Log("DESE", "white");
        LineData ld = new LineData();

        LineDataMem = input;
        lock (LineDataMem)
        {
            int index = 0;

            ld._LineColor = Descolor(LineDataMem, ref index);
            Protocol.Deserialize(out ld._LineWidth, LineDataMem, ref index);
            Protocol.Deserialize(out int count, LineDataMem, ref index);
            Tester.Log(count, "white");
            // Rejects a negative count, or one the remaining bytes cannot hold at 12 bytes per
            // point, before allocating. For example, 40 bytes left allows at most 3 points.
            if (count < 0 || count > (LineDataMem.Length - index) / 12)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            Vector3[] points = new Vector3[count];

            for (int i = 0; i < points.Length; i++)
            {
                points[i] = DesVector3(LineDataMem, ref index);
            }
            ld._LinePoints = points;


        }
        return ld;
    }

    /// <summary>
    /// Layout is pool type, part id (length-prefixed), local position, rotation and scale as three
    /// Vector3, color as four floats, then artifact id (length-prefixed). The buffer length is 80 +
    /// PartId.Length + ArtId.Length. The whole buffer, including any bytes past the last field, is
    /// what groups and part states embed as one block.
    /// </summary>
    public static byte[] SerializeToolArtifact(object customobject)
    {

        ToolArtifact ta = (ToolArtifact)customobject;
        short ln = (short)(4 + 4 + ta._PartId.Length + 3 * 4 * 4 + 4 * 5 + ta._ArtId.Length + 4);
        Array.Resize<byte>(ref ToolArtifactsMem, ln);
        lock (ToolArtifactsMem)
        {
            byte[] data = ToolArtifactsMem;
            int index = 0;

            Protocol.Serialize(ta._PoolType, data, ref index);
            SerString(ta._PartId, data, ref index);
            SerVector3(ta._LocalPosition, data, ref index);
            SerVector3(ta._LocalRotation, data, ref index);
            SerVector3(ta._LocalScale, data, ref index);
            SerColor(ta._Color, data, ref index);
            SerString(ta._ArtId, data, ref index);
            Tester.Log(index, "white");


            return data;
        }


    }

    /// <summary>
    /// Reads in SerializeToolArtifact's order and ignores any bytes after the artifact id. Photon
    /// calls it directly, and the group and part-state deserializers call it once per embedded
    /// block, each time rebinding ToolArtifactsMem to that block.
    /// </summary>
    public static ToolArtifact DeserializeToolArtifact(byte[] input)
    {
        Tester.Log("DESE", "white");
        ToolArtifact ta = new ToolArtifact();
        ToolArtifactsMem = input;

        lock (ToolArtifactsMem)
        {
            int index = 0;

            Protocol.Deserialize(out ta._PoolType, ToolArtifactsMem, ref index);
            ta._PartId = DesString(ToolArtifactsMem, ref index);
            ta._LocalPosition = DesVector3(ToolArtifactsMem, ref index);
            ta._LocalRotation = DesVector3(ToolArtifactsMem, ref index);
            ta._LocalScale = DesVector3(ToolArtifactsMem, ref index);
            ta._Color = Descolor(ToolArtifactsMem, ref index);
            ta._ArtId = DesString(ToolArtifactsMem, ref index);

        }

        return ta;
    }

    /// <summary>
    /// An empty group is sent as a zero-length array, which DeserializeToolArtifactGroups turns
    /// back into an empty group. Otherwise the layout is a 4-byte count followed by each artifact
    /// as a 4-byte length and its block.
    /// </summary>
    public static byte[] SerializeToolArtifactGroups(object customobject)
    {

        ToolArtifactGroup tag = (ToolArtifactGroup)customobject;

        if (tag.Group.Count == 0)
        {
            byte[] result = new byte[0];
            return result;
        }

        // Each artifact costs its block length (80 + both id lengths) plus a 4-byte prefix. Two
        // artifacts with a 9-character and a 3-character id each give 4 + 2 × 96 = 196.
        short ln = 4;
        foreach (ToolArtifact ta in tag.Group)
        {
            ln += (short)(4 + 4 + ta._PartId.Length + 3 * 4 * 4 + 5 * 4 + ta._ArtId.Length + 4 + 4);
        }

        Array.Resize<byte>(ref ToolArtifactGroupsMem, ln);

        Tester.Log(ToolArtifactGroupsMem.Length, "white");
        lock (ToolArtifactGroupsMem)
        {
            byte[] data = ToolArtifactGroupsMem;
            int index = 0;
            Protocol.Serialize(tag.Group.Count, data, ref index);

            for (int i = 0; i < tag.Group.Count; i++)
            {
                // The block must be copied before the next iteration, because the next
                // SerializeToolArtifact call writes into the same static ToolArtifactsMem buffer.
                byte[] subdata = SerializeToolArtifact(tag.Group[i]);
                Protocol.Serialize(subdata.Length, data, ref index);
                Array.Copy(subdata, 0, data, index, subdata.Length);
                index += subdata.Length;
            }
            Tester.Log(index, "white");
            return data;
        }


    }

    /// <summary>
    /// Each embedded block is length-checked, copied out and decoded on its own. The outer index
    /// jumps by the prefix length, so bytes a block does not read never shift later fields.
    /// </summary>
    public static ToolArtifactGroup DeserializeToolArtifactGroups(byte[] input)
    {
        Tester.Log("DESE", "white");
        ToolArtifactGroup tag = new ToolArtifactGroup();
        // Mirrors the zero-length array SerializeToolArtifactGroups sends for an empty group.
        if (input.Length == 0)
        {
            return tag;
        }

        ToolArtifactGroupsMem = input;

        lock (ToolArtifactGroupsMem)
        {
            int index = 0;

            Protocol.Deserialize(out int count, ToolArtifactGroupsMem, ref index);
            for (int i = 0; i < count; i++)
            {
                ToolArtifact ta = new ToolArtifact();

                Protocol.Deserialize(out int length, ToolArtifactGroupsMem, ref index);
                CheckAvailable(ToolArtifactGroupsMem, index, length);
                byte[] subdata = new byte[length];
                Array.Copy(ToolArtifactGroupsMem, index, subdata, 0, length);
                index += length;

                ta = DeserializeToolArtifact(subdata);
                tag.Group.Add(ta);
            }
        }
        return tag;
    }

    /// <summary>
    /// Position, rotation and scale are written as 3, 4 and 3 floats in that order.
    /// </summary>
    public static byte[] SerializeNonVRTransformValues(object customobject)
    {

        ModelHolderNonVRTransformValues tf = (ModelHolderNonVRTransformValues)customobject;

        short ln = 4 * 13;

        Array.Resize<byte>(ref NonVRTransformValuesMem, ln);
        lock (NonVRTransformValuesMem)
        {
            byte[] data = NonVRTransformValuesMem;
            int index = 0;
            SerVector3(tf._Position, data, ref index);
            SerQuaternion(tf._Rotation, data, ref index);
            SerVector3(tf._Scale, data, ref index);
            Tester.Log(index, "white");
            return data;
        }


    }

    /// <summary>
    /// Reads position, quaternion and scale back in the order they were written.
    /// </summary>
    public static ModelHolderNonVRTransformValues DeserializeNonVRTransformValues(byte[] input)
    {
        Tester.Log("DESE", "white");
        ModelHolderNonVRTransformValues tf = new ModelHolderNonVRTransformValues();

        NonVRTransformValuesMem = input;
        lock (NonVRTransformValuesMem)
        {

            int index = 0;
            tf._Position = DesVector3(NonVRTransformValuesMem, ref index);
            tf._Rotation = DesQuaternion(NonVRTransformValuesMem, ref index);
            tf._Scale = DesVector3(NonVRTransformValuesMem, ref index);
        }
        return tf;
    }

    /// <summary>
    /// The id is sent without its first character and without a length prefix.
    /// DeserializePartStateData reads exactly 8 characters and puts "N" back in front, so an id
    /// survives the round trip only if it has 9 characters and starts with N. For example,
    /// "N12345678" is sent as "12345678".
    /// </summary>
    public static byte[] SerializePartStateData(object customobject)
    {

        PartStateData psd = (PartStateData)customobject;

        // The fixed part is the trimmed id plus 44 bytes: position 12, rotation 12, and the three
        // flags, artifact count and final flag at 4 each. Each artifact adds its block length plus
        // a 4-byte prefix, the same sum SerializeToolArtifactGroups uses.
        short ln = (short)(psd._Id.Substring(1, psd._Id.Length - 1).Length + 4 + 4 + 3 * 4 + 3 * 4 + 4 + 4 + 4);
        foreach (ToolArtifact ta in psd._toolArtifacts)
        {
            ln += (short)(4 + 4 + ta._PartId.Length + 3 * 4 * 4 + 5 * 4 + ta._ArtId.Length + 4 + 4);
        }
        Array.Resize<byte>(ref PartStateDataMem, ln);
        lock (PartStateDataMem)
        {
            byte[] data = PartStateDataMem;
            int index = 0;
            SerStringConstant(psd._Id.Substring(1, psd._Id.Length - 1), data, ref index);
            SerVector3(psd._LocalPositon, data, ref index);
            // Flags are written as 4-byte ints, 1 or 0, through SerBool.
            SerBool(psd._IsHidden, data, ref index);
            SerBool(psd._IsFaded, data, ref index);
            SerVector3(psd._LocalRotation, data, ref index);
            SerBool(psd._IsFeatureMap, data, ref index);
            Protocol.Serialize(psd._toolArtifacts.Count, data, ref index);
            for (int i = 0; i < psd._toolArtifacts.Count; i++)
            {
                // Copied immediately because the next SerializeToolArtifact call reuses the shared
                // ToolArtifactsMem buffer.
                byte[] subdata = SerializeToolArtifact(psd._toolArtifacts[i]);
                Protocol.Serialize(subdata.Length, data, ref index);
                Array.Copy(subdata, 0, data, index, subdata.Length);
                index += subdata.Length;

            }
            // The starting-position flag comes after the artifact list, so the reader must consume
            // every block before it can read this flag.
            SerBool(psd._isAtStartingPosition, data, ref index);
            return data;
        }


    }

    /// <summary>
    /// Reads in SerializePartStateData's order; each artifact block is length-checked and decoded
    /// separately, as in DeserializeToolArtifactGroups.
    /// </summary>
    public static PartStateData DeserializePartStateData(byte[] input)
    {
        PartStateData psd = new PartStateData();

        PartStateDataMem = input;

        lock (PartStateDataMem)
        {
            int index = 0;

            // Reads 1 + 7 = 8 bytes, matching the 8-character trimmed id, and restores the leading
            // "N".
            psd._Id = "N" + DesStringConstant(1 + 7, PartStateDataMem, ref index);
            psd._LocalPositon = DesVector3(PartStateDataMem, ref index);
            psd._IsHidden = DesBool(PartStateDataMem, ref index);
            psd._IsFaded = DesBool(PartStateDataMem, ref index);
            psd._LocalRotation = DesVector3(PartStateDataMem, ref index);
            psd._IsFeatureMap = DesBool(PartStateDataMem, ref index);
            Protocol.Deserialize(out int taCount, PartStateDataMem, ref index);
            psd._toolArtifacts = new List<ToolArtifact>();
            for (int i = 0; i < taCount; i++)
            {
                ToolArtifact ta = new ToolArtifact();

                Protocol.Deserialize(out int length, PartStateDataMem, ref index);
                CheckAvailable(PartStateDataMem, index, length);
                byte[] subdata = new byte[length];
                Array.Copy(PartStateDataMem, index, subdata, 0, length);
                index += length;

                ta = DeserializeToolArtifact(subdata);
                psd._toolArtifacts.Add(ta);
            }
            psd._isAtStartingPosition = DesBool(PartStateDataMem, ref index);


        }
        return psd;
    }

    /// <summary>
    /// Uses the same id trimming as SerializePartStateData, followed by the offset, so StartC must
    /// also be 9 characters starting with N to round-trip.
    /// </summary>
    public static byte[] SerializeConsPartData(object customobject)
    {

        PartDataCons psd = (PartDataCons)customobject;

        short ln = (short)(psd.StartC.Substring(1, psd.StartC.Length - 1).Length + 4);

        Array.Resize<byte>(ref ConsPartDataMem, ln);
        lock (ConsPartDataMem)
        {
            byte[] data = ConsPartDataMem;
            int index = 0;
            SerStringConstant(psd.StartC.Substring(1, psd.StartC.Length - 1), data, ref index);
            Protocol.Serialize(psd.offset, data, ref index);

            return data;
        }


    }

    public static PartDataCons DeserializeConsPartData(byte[] input)
    {
        PartDataCons psd = new PartDataCons();

        ConsPartDataMem = input;

        lock (ConsPartDataMem)
        {
            int index = 0;

            // Reads the fixed 8 characters and prefixes "N", then the offset.
            psd.StartC = "N" + DesStringConstant(1 + 7, ConsPartDataMem, ref index);
            Protocol.Deserialize(out psd.offset, ConsPartDataMem, ref index);

        }
        return psd;
    }

    /// <summary>
    /// The id is written length-prefixed, then the dissolved flag as a 4-byte int, giving exactly
    /// FunctionId.Length + 8 bytes.
    /// </summary>
    public static byte[] SerializeFunctionDissolvedData(object customobject)
    {

        FunctionDissolvedData psd = (FunctionDissolvedData)customobject;

        short ln = (short)(psd._FunctionId.Length + 4 + 4);

        Array.Resize<byte>(ref FuncDissDataMem, ln);
        lock (FuncDissDataMem)
        {
            byte[] data = FuncDissDataMem;
            int index = 0;
            SerString(psd._FunctionId, data, ref index);
            SerBool(psd._IsDissolved, data, ref index);
            return data;
        }


    }

    /// <summary>
    /// Called directly by Photon and once per filter block by both dissolve-scene deserializers,
    /// each time rebinding FuncDissDataMem.
    /// </summary>
    public static FunctionDissolvedData DeserializeFunctionDissolvedData(byte[] input)
    {
        FunctionDissolvedData psd = new FunctionDissolvedData();

        FuncDissDataMem = input;

        lock (FuncDissDataMem)
        {
            int index = 0;

            psd._FunctionId = DesString(FuncDissDataMem, ref index);
            psd._IsDissolved = DesBool(FuncDissDataMem, ref index);


        }
        return psd;
    }



    /// <summary>
    /// Layout is two flags, start and end positions, the filter count, then each filter as a 4-byte
    /// length plus its SerializeFunctionDissolvedData block.
    /// </summary>
    public static byte[] SerializeDissolveSceneState(object customobject)
    {

        DissolveSceneState dss = (DissolveSceneState)customobject;

        // Each filter adds FunctionId.Length + 8 for its block plus 4 for its prefix. Filters with
        // 5- and 7-character ids add 17 + 19 = 36 to the base of 44.
        short ln = (short)(4 + 4 + 3 * 4 + 3 * 4 + 4 + 4 + 4);
        foreach (FunctionDissolvedData fd in dss._Filters)
        {
            ln += (short)(fd._FunctionId.Length + 4 + 4 + 4);
        }

        Array.Resize<byte>(ref DissSceneStateMem, ln);
        lock (DissSceneStateMem)
        {
            byte[] data = DissSceneStateMem;
            int index = 0;

            SerBool(dss._IsActive, data, ref index);
            SerBool(dss._IsVisible, data, ref index);
            SerVector3(dss._StartPos, data, ref index);
            SerVector3(dss._EndPos, data, ref index);
            Protocol.Serialize(dss._Filters.Count, data, ref index);

            for (int i = 0; i < dss._Filters.Count; i++)
            {
                // Must be copied before the next call, which rewrites the shared FuncDissDataMem
                // buffer.
                byte[] subdata = SerializeFunctionDissolvedData(dss._Filters[i]);
                Protocol.Serialize(subdata.Length, data, ref index);
                Array.Copy(subdata, 0, data, index, subdata.Length);
                index += subdata.Length;

            }
            return data;
        }


    }

    /// <summary>
    /// Reads the flags and positions, then length-checks and decodes each filter block in turn.
    /// </summary>
    public static DissolveSceneState DeserializeDissolveSceneState(byte[] input)
    {
        DissolveSceneState dss = new DissolveSceneState();

        DissSceneStateMem = input;
        lock (DissSceneStateMem)
        {
            int index = 0;

            dss._IsActive = DesBool(DissSceneStateMem, ref index);
            dss._IsVisible = DesBool(DissSceneStateMem, ref index);
            dss._StartPos = DesVector3(DissSceneStateMem, ref index);
            dss._EndPos = DesVector3(DissSceneStateMem, ref index);
            dss._Filters = new List<FunctionDissolvedData>();
            Protocol.Deserialize(out int dsCount, DissSceneStateMem, ref index);
            for (int i = 0; i < dsCount; i++)
            {
                FunctionDissolvedData fd = new FunctionDissolvedData();
                Protocol.Deserialize(out int length, DissSceneStateMem, ref index);
                CheckAvailable(DissSceneStateMem, index, length);
                byte[] subdata = new byte[length];
                Array.Copy(DissSceneStateMem, index, subdata, 0, length);
                index += length;

                // The nested call rebinds FuncDissDataMem, not DissSceneStateMem, so the outer
                // buffer and index stay valid across iterations.
                fd = DeserializeFunctionDissolvedData(subdata);
                dss._Filters.Add(fd);
            }
        }
        return dss;
    }



    
    /// <summary>
    /// Four 4-byte values, 16 bytes: tool id as an int, then three flags.
    /// </summary>
    public static byte[] SerializeToolsUISceneElement(object customobject)
    {

        ToolsUISceneElement myElement = (ToolsUISceneElement)customobject;

        short ln = (short)( 4 + 3*4 );

        Array.Resize<byte>(ref ToolsUISceneElMem, ln);
        lock (ToolsUISceneElMem)
        {
            byte[] data = ToolsUISceneElMem;
            int index = 0;

            Protocol.Serialize((int)myElement._ToolId, data, ref index);
            SerBool( myElement._IsActive, data, ref index);
            SerBool( myElement._IsVisible, data, ref index);
            SerBool( myElement._IsSettingsOpen, data, ref index);


            return data;
        }


    }

    /// <summary>
    /// The tool id int is cast back to ToolsIds without a range check.
    /// </summary>
    public static object DeserializeToolsUISceneElement(byte[] input)
    {
        ToolsUISceneElement myElement = new ToolsUISceneElement();

        ToolsUISceneElMem = input;
        lock (ToolsUISceneElMem)
        {
            int index = 0;

            myElement._ToolId = (ToolsIds)DesEnum(ToolsUISceneElMem, ref index);
            myElement._IsActive = DesBool(ToolsUISceneElMem, ref index);
            myElement._IsVisible = DesBool(ToolsUISceneElMem, ref index);
            myElement._IsSettingsOpen = DesBool(ToolsUISceneElMem, ref index);
        }
        return myElement;
    }
    
    /// <summary>
    /// Same layout and sizing as SerializeDissolveSceneState, with plane position and rotation as
    /// Vector3 in place of start and end positions. Each of the two serializers must stay in step
    /// with its own deserializer.
    /// </summary>
    public static byte[] SerializeDissolveSceneStateVR(object customobject)
    {

        DissolveSceneStateVR dss = (DissolveSceneStateVR)customobject;

        short ln = (short)(4 + 4 + 3 * 4 + 3 * 4 + 4 + 4 + 4);
        foreach (FunctionDissolvedData fd in dss._Filters)
        {
            ln += (short)(fd._FunctionId.Length + 4 + 4 + 4);
        }

        Array.Resize<byte>(ref DissSceneStateVRMem, ln);
        lock (DissSceneStateVRMem)
        {
            byte[] data = DissSceneStateVRMem;
            int index = 0;

            SerBool(dss._IsActive, data, ref index);
            SerBool(dss._IsVisible, data, ref index);
            SerVector3(dss._PlanePosition, data, ref index);
            SerVector3(dss._PlaneRotation, data, ref index);
            Protocol.Serialize(dss._Filters.Count, data, ref index);

            for (int i = 0; i < dss._Filters.Count; i++)
            {
                byte[] subdata = SerializeFunctionDissolvedData(dss._Filters[i]);
                Protocol.Serialize(subdata.Length, data, ref index);
                Array.Copy(subdata, 0, data, index, subdata.Length);
                index += subdata.Length;

            }
            return data;
        }


    }

    /// <summary>
    /// Reverses SerializeDissolveSceneStateVR field by field.
    /// </summary>
    public static DissolveSceneStateVR DeserializeDissolveSceneStateVR(byte[] input)
    {
        DissolveSceneStateVR dss = new DissolveSceneStateVR();

        DissSceneStateVRMem = input;
        lock (DissSceneStateVRMem)
        {
            int index = 0;

            dss._IsActive = DesBool(DissSceneStateVRMem, ref index);
            dss._IsVisible = DesBool(DissSceneStateVRMem, ref index);
            dss._PlanePosition = DesVector3(DissSceneStateVRMem, ref index);
            dss._PlaneRotation = DesVector3(DissSceneStateVRMem, ref index);
            dss._Filters = new List<FunctionDissolvedData>();
            Protocol.Deserialize(out int dsCount, DissSceneStateVRMem, ref index);
            for (int i = 0; i < dsCount; i++)
            {
                FunctionDissolvedData fd = new FunctionDissolvedData();
                Protocol.Deserialize(out int length, DissSceneStateVRMem, ref index);
                CheckAvailable(DissSceneStateVRMem, index, length);
                byte[] subdata = new byte[length];
                Array.Copy(DissSceneStateVRMem, index, subdata, 0, length);
                index += length;

                fd = DeserializeFunctionDissolvedData(subdata);
                dss._Filters.Add(fd);
            }
        }
        return dss;
    }

    
    
        /// <summary>
        ///         /// ///////////3D DICOM AND VR-Stuff
        /// </summary>

    public static byte[] SerializeTFColourControlPoint(object customobject)
    {

        // Writes the data value followed by the colour as four floats. The 24-byte buffer length
        // is what SerializeTF1DSerialisationData relies on when it reserves 28 bytes per colour
        // point.
        TFColourControlPoint tf = (TFColourControlPoint)customobject;

        short ln = (short)(4 * 6 );
        Array.Resize<byte>(ref TFColourControlPointMem, ln);
        lock (TFColourControlPointMem)
        {
            byte[] data = TFColourControlPointMem;
            int index = 0;

            Protocol.Serialize(tf.dataValue, data, ref index);
            SerColor(tf.colourValue, data, ref index);
           
            return data;
        }
    }

    /// <summary>
    /// Reads the data value, then four colour floats.
    /// </summary>
    public static object DeserializeTFColourControlPoint(byte[] input)
    {
        TFColourControlPoint tf = new TFColourControlPoint();

        TFColourControlPointMem = input;
        lock (TFColourControlPointMem)
        {
            int index = 0;

            Protocol.Deserialize(out tf.dataValue,TFColourControlPointMem , ref index);
            tf.colourValue = Descolor(TFColourControlPointMem, ref index);
            
        }
        return tf;
    }

    /// <summary>
    /// The 100-byte length follows the fields written: render mode 4, three Vector3 36, rotation
    /// 16, density and both range bounds 12, camera position 12, camera rotation 16 and scale
    /// modifier 4.
    /// </summary>
    public static byte[] SerializeDICOMVolumePreset(object customobject)
    {

        DICOMVolumePreset dvp = (DICOMVolumePreset)customobject;

        short ln = (short)(4 + 3 * 4 + 3 * 4 + 3 * 4 + 4 * 4 + 4 + 4 + 4 + 3 * 4 + 4 * 4 + 4);
        Array.Resize<byte>(ref DicomVolumePresetMem, ln);
        lock (DicomVolumePresetMem)
        {
            byte[] data = DicomVolumePresetMem;
            int index = 0;

            Protocol.Serialize((int)dvp._RenderMode, data, ref index);
            SerVector3(dvp._Position, data, ref index);
            SerVector3(dvp._Scale, data, ref index);
            SerVector3(dvp._ParentPosition, data, ref index);
            SerQuaternion(dvp._Rotation, data, ref index);
            Protocol.Serialize(dvp._Density, data, ref index);
            Protocol.Serialize(dvp._VisibleRangeMin, data, ref index);
            Protocol.Serialize(dvp._VisibleRangeMax, data, ref index);
            SerVector3(dvp._CameraPositionPC, data, ref index);
            SerQuaternion(dvp._CameraRotationPC, data, ref index);
            Tester.Log(dvp._CameraPositionPC, "white");
            Tester.Log(dvp._CameraRotationPC, "white");
            Protocol.Serialize(dvp._ScaleModifier, data, ref index);

            return data;
        }


    }

    /// <summary>
    /// Reads in the same order; the render mode int is cast to VolumeRenderMode without a range
    /// check.
    /// </summary>
    public static object DeserializeDICOMVolumePreset(byte[] input)
    {
        DICOMVolumePreset dvp = new DICOMVolumePreset();

        DicomVolumePresetMem = input;

        lock (DicomVolumePresetMem)
        {
            int index = 0;
            
            dvp._RenderMode = (VolumeRenderMode)DesEnum(DicomVolumePresetMem, ref index);
            dvp._Position = DesVector3(DicomVolumePresetMem, ref index);
            dvp._Scale = DesVector3(DicomVolumePresetMem, ref index);
            dvp._ParentPosition = DesVector3(DicomVolumePresetMem, ref index);
            dvp._Rotation = DesQuaternion(DicomVolumePresetMem, ref index);
            Protocol.Deserialize(out dvp._Density, DicomVolumePresetMem, ref index);
            Protocol.Deserialize(out dvp._VisibleRangeMin, DicomVolumePresetMem, ref index);
            Protocol.Deserialize(out dvp._VisibleRangeMax, DicomVolumePresetMem, ref index);
            dvp._CameraPositionPC = DesVector3(DicomVolumePresetMem, ref index);
            dvp._CameraRotationPC = DesQuaternion(DicomVolumePresetMem, ref index);
            Protocol.Deserialize(out dvp._ScaleModifier, DicomVolumePresetMem, ref index);


        }
        return dvp;
    }

    /// <summary>
    /// Two 4-byte values: data value, then alpha.
    /// </summary>
    public static byte[] SerializeTFAlphaControlPoint(object customobject)
    {

        TFAlphaControlPoint tf = (TFAlphaControlPoint)customobject;

        short ln = (short)(4 * 2);

        Array.Resize<byte>(ref TFAlphaControlPointMem, ln);
        lock (TFAlphaControlPointMem)
        {
            byte[] data = TFAlphaControlPointMem;
            int index = 0;
            Protocol.Serialize(tf.dataValue, data, ref index);
            Protocol.Serialize(tf.alphaValue, data, ref index);

            return data;
        }


    }

    /// <summary>
    /// Reads data value, then alpha.
    /// </summary>
    public static object DeserializeTFAlphaControlPoint(byte[] input)
    {
        TFAlphaControlPoint tf = new TFAlphaControlPoint();

        TFAlphaControlPointMem = input;
        lock (TFAlphaControlPointMem)
        {
            int index = 0;
            Protocol.Deserialize(out tf.dataValue, TFAlphaControlPointMem, ref index);
            Protocol.Deserialize(out tf.alphaValue, TFAlphaControlPointMem, ref index);
            
        }
        return tf;
    }




    /// <summary>
    /// Layout is version, colour-point count, each colour point as a length-prefixed block, then
    /// alpha-point count and each alpha point likewise. The alpha section starts wherever the last
    /// colour block ends.
    /// </summary>
    public static byte[] SerializeTF1DSerialisationData(object customobject)
    {

        UnityVolumeRendering.TransferFunctionDatabase.TF1DSerialisationData tf = (UnityVolumeRendering.TransferFunctionDatabase.TF1DSerialisationData)customobject;
        // The base of 12 covers the version and both counts. Each colour point adds its 24-byte
        // block plus a 4-byte prefix, and each alpha point its 8-byte block plus 4. So 2 colour
        // and 3 alpha points give 12 + 56 + 36 = 104.
        short ln = 4 * 3;
        foreach (TFColourControlPoint item in tf.colourPoints)
        {
            ln += 28;
        }

        foreach (TFAlphaControlPoint item in tf.alphaPoints)
        {
            ln += 12;
        }

        Array.Resize<byte>(ref TF1DSerialisationDataMem, ln);
        Tester.Log(ln, "white");
        lock (TF1DSerialisationDataMem)
        {
            byte[] data = TF1DSerialisationDataMem;
            int index = 0;

            Protocol.Serialize(tf.version, data, ref index);
            Tester.Log("CP: " + tf.colourPoints.Count, "white");
            Tester.Log("AP: " + tf.alphaPoints.Count, "white");
            Protocol.Serialize(tf.colourPoints.Count, data, ref index);
            for (int i = 0; i < tf.colourPoints.Count; i++)
            {
                // Copied immediately because the next call reuses TFColourControlPointMem; the
                // alpha loop below relies on the same rule for TFAlphaControlPointMem.
                byte[] subdata = SerializeTFColourControlPoint(tf.colourPoints[i]);
                Protocol.Serialize(subdata.Length, data, ref index);
                Array.Copy(subdata, 0, data, index, subdata.Length);
                index += subdata.Length;
            }

            Protocol.Serialize(tf.alphaPoints.Count, data, ref index);
            for (int i = 0; i < tf.alphaPoints.Count; i++)
            {
                byte[] subdata = SerializeTFAlphaControlPoint(tf.alphaPoints[i]);
                Protocol.Serialize(subdata.Length, data, ref index);
                Array.Copy(subdata, 0, data, index, subdata.Length);
                index += subdata.Length;
            }
            

            return data;
        }


    }

    /// <summary>
    /// Rebuilds both lists from scratch, reading the colour section completely before the alpha
    /// count.
    /// </summary>
    public static object DeserializeTF1DSerialisationData(byte[] input)
    {
        UnityVolumeRendering.TransferFunctionDatabase.TF1DSerialisationData tf = new UnityVolumeRendering.TransferFunctionDatabase.TF1DSerialisationData();

        TF1DSerialisationDataMem = input;

        lock (TF1DSerialisationDataMem)
        {
            int index = 0;
            
            Protocol.Deserialize(out tf.version, TF1DSerialisationDataMem, ref index);
            tf.colourPoints = new List<TFColourControlPoint>();
            Protocol.Deserialize(out int cpcount, TF1DSerialisationDataMem, ref index);
            for (int i = 0; i < cpcount; i++)
            {
                TFColourControlPoint point = new TFColourControlPoint();
                Protocol.Deserialize(out int length, TF1DSerialisationDataMem, ref index);
                // Stops a forged length from copying past the end of the received array.
                CheckAvailable(TF1DSerialisationDataMem, index, length);
                byte[] subdata = new byte[length];
                
                Array.Copy(TF1DSerialisationDataMem, index, subdata, 0, length);
                index += length;
                
                point = (TFColourControlPoint)DeserializeTFColourControlPoint(subdata);
                tf.colourPoints.Add(point);
            }
            tf.alphaPoints = new List<TFAlphaControlPoint>();
            Protocol.Deserialize(out int apcount, TF1DSerialisationDataMem, ref index);
            for (int i = 0; i < apcount; i++)
            {
                TFAlphaControlPoint point = new TFAlphaControlPoint();
                Protocol.Deserialize(out int length, TF1DSerialisationDataMem, ref index);
                CheckAvailable(TF1DSerialisationDataMem, index, length);
                byte[] subdata = new byte[length];

                Array.Copy(TF1DSerialisationDataMem, index, subdata, 0, length);
                index += length;

                point = (TFAlphaControlPoint)DeserializeTFAlphaControlPoint(subdata);
                tf.alphaPoints.Add(point);
            }
        }
        return tf;
    }

    /// <summary>
    /// Writes 84 bytes: slicing flag, panel position and rotation, slice angle, cutoff flag,
    /// cut-out box position, rotation and scale, then the cut-out mode as an int.
    /// </summary>
    public static byte[] SerializeDicomVolumeScene(object customobject)
    {
        DICOMVolumeScene vs = (DICOMVolumeScene)customobject;
        Int16 ln = (short)(4 + 3 * 4 + 4 * 4 + 4 + 4 + 3 * 4 + 4 * 4 + 3 * 4 + 4);

        Array.Resize<byte>(ref DicomVolumeSceneMem, ln);
        lock (DicomVolumeSceneMem)
        {
            byte[] data = DicomVolumeSceneMem;
            int index = 0;

            SerBool(vs._SlicingEnabled, data, ref index);
            SerVector3(vs._SlicingPanelPosition, data, ref index);
            SerQuaternion(vs._SlicingPanelRotation, data, ref index);
            Protocol.Serialize(vs._SliceAngle, data, ref index);
            SerBool(vs._CutoffEnabled, data, ref index);
            SerVector3(vs._CutOutBoxPosition, data, ref index);
            SerQuaternion(vs._CutOutBoxRotation, data, ref index);
            SerVector3(vs._CutOutBoxScale, data, ref index);
            Protocol.Serialize((int)vs._CutOutMode, data, ref index);

            return data;
        }

    }

    /// <summary>
    /// Reads in the same order; the cut-out mode int is cast to CutoutType without a range check.
    /// </summary>
    public static object DeserializeDicomVolumeScene(byte[] input)
    {
        DICOMVolumeScene vs = new DICOMVolumeScene();

        DicomVolumeSceneMem = input;
        lock (DicomVolumeSceneMem)
        {
            int index = 0;

            vs._SlicingEnabled = DesBool(DicomVolumeSceneMem, ref index);
            vs._SlicingPanelPosition = DesVector3(DicomVolumeSceneMem, ref index);
            vs._SlicingPanelRotation = DesQuaternion(DicomVolumeSceneMem, ref index);
            Protocol.Deserialize(out vs._SliceAngle, DicomVolumeSceneMem, ref index);
            vs._CutoffEnabled = DesBool(DicomVolumeSceneMem, ref index);
            vs._CutOutBoxPosition = DesVector3(DicomVolumeSceneMem, ref index);
            vs._CutOutBoxRotation = DesQuaternion(DicomVolumeSceneMem, ref index);
            vs._CutOutBoxScale = DesVector3(DicomVolumeSceneMem, ref index);
            vs._CutOutMode = (CutoutType)DesEnum(DicomVolumeSceneMem, ref index);

        }
        return vs;
    }

    /// <summary>
    /// Registered for UnityEngine.Color itself: r, g, b, a as four floats, 16 bytes, the same
    /// encoding SerColor uses inside other types.
    /// </summary>
    public static byte[] SerializeColor(object customobject)
    {
        Color c = (Color)customobject;
        Int16 ln = 4 * 4;
        Array.Resize<byte>(ref ColorMem, ln);
        lock (ColorMem)
        {
            byte[] data = ColorMem;
            int index = 0;
            float[] carr = new float[4];
            carr[0] = c.r;
            carr[1] = c.g;
            carr[2] = c.b;
            carr[3] = c.a;
            for (int i = 0; i < carr.Length; i++)
            {
                Protocol.Serialize(carr[i], data, ref index);
            }
            return data;
        }
    }

    /// <summary>
    /// Reads four floats back into r, g, b, a.
    /// </summary>
    public static object DeserializeColor(byte[] input)
    {
        Color c = new Color();
        ColorMem = input;
        lock (ColorMem)
        {
            int index = 0;
            float[] carr = new float[4];

            for (int i = 0; i < carr.Length; i++)
            {
                Protocol.Deserialize(out carr[i], ColorMem, ref index);
            }
            c.r = carr[0];
            c.g = carr[1];
            c.b = carr[2];
            c.a = carr[3];
        }
        return c;
    }





    /// <summary>
    /// Copies up to length bytes starting at index into a new array. If fewer bytes remain, only
    /// those are returned, and a start at or past the end gives an empty array.
    /// </summary>
    private byte[] subarray(byte[] array, int index, int length)
    {
        byte[] outarray = new byte[length];
        List<byte> bytelist = new List<byte>();
        int num = 0;

        for (int i = index; i < array.Length; i++)
        {
            if (num == length) { break; }

            bytelist.Add(array[i]);
            num++;
        }

        return bytelist.ToArray();
    }
    /// <summary>
    /// a2v and a3v read only the first 2 or 3 elements, so their input must have at least that
    /// many.
    /// </summary>
    public static float[] v2a(Vector2 input)
    {
        return new float[2] { input.x, input.y };
    }
    public static Vector2 a2v(float[] input)
    {
        return new Vector2
        {
            x = input[0],
            y = input[1]
        };
    }

    public static float[] v3a(Vector3 input)
    {
        return new float[3] { input.x, input.y, input.z };
    }
    public static Vector3 a3v(float[] input)
    {
        return new Vector3
        {
            x = input[0],
            y = input[1],
            z = input[2]
        };
    }

    
    /// <summary>
    /// Writes x then y as two floats, 8 bytes; DesVector2 reads them back in the same order.
    /// </summary>
    static void SerVector2(Vector2 v2, byte[] bytearr, ref int index)
    {
        float[] v2float = v2a(v2);
        foreach (float f in v2float)
        {
            Protocol.Serialize(f, bytearr, ref index);
        }
    }

    static Vector2 DesVector2(byte[] bytearr, ref int index)
    {
        float[] v2float = new float[2];
        for (int i = 0; i < v2float.Length; i++)
        {
            Protocol.Deserialize(out v2float[i], bytearr, ref index);
        }
        return a2v(v2float);
    }

    /// <summary>
    /// Writes x, y, z as three floats, 12 bytes; DesVector3 reverses it.
    /// </summary>
    static void SerVector3(Vector3 v3, byte[] bytearr, ref int index)
    {
        float[] v3float = v3a(v3);
        foreach (float f in v3float)
        {
            Protocol.Serialize(f, bytearr, ref index);
        }
    }

    static Vector3 DesVector3(byte[] bytearr, ref int index)
    {
        float[] v3float = new float[3];
        for (int i = 0; i < v3float.Length; i++)
        {
            Protocol.Deserialize(out v3float[i], bytearr, ref index);
        }
        return a3v(v3float);
    }

    /// <summary>
    /// Writes the character count as a 4-byte int, then the ASCII bytes. Callers size their buffers
    /// with str.Length for these bytes.
    /// </summary>
    static void SerString(string str, byte[] bytearr, ref int index)
    {
        Protocol.Serialize(str.Length, bytearr, ref index);
        byte[] t = System.Text.Encoding.ASCII.GetBytes(str);
        Array.Copy(t, 0, bytearr, index, t.Length);
        index += t.Length;
    }

    /// <summary>
    /// Reads the 4-byte length, checks it against the remaining bytes, then decodes that many ASCII
    /// bytes and advances past them.
    /// </summary>
    static string DesString(byte[] bytearr, ref int index)
    {
        Protocol.Deserialize(out int len, bytearr, ref index);
        CheckAvailable(bytearr, index, len);
        byte[] t = new byte[len];
        Array.Copy(bytearr, index, t, 0, len);
        string ret = ASCIIEncoding.ASCII.GetString(t);
        index += len;
        return ret;
    }

    /// <summary>
    /// No length prefix is written, so the reader must already know the byte count, as
    /// DesStringConstant's callers do with 8.
    /// </summary>
    static void SerStringConstant(string str, byte[] bytearr, ref int index)
    {
        byte[] t = System.Text.Encoding.ASCII.GetBytes(str);
        Array.Copy(t, 0, bytearr, index, t.Length);
        index += t.Length;
    }

    /// <summary>
    /// Throws unless index..index+length lies inside the array. With 10 bytes, index 6 and length
    /// 5, only 4 bytes remain, so it throws.
    /// </summary>
    private static void CheckAvailable(byte[] bytearr, int index, int length)
    {
        if (length < 0 || index < 0 || index > bytearr.Length || length > bytearr.Length - index)
        {
            throw new ArgumentOutOfRangeException(nameof(length));
        }
    }

    /// <summary>
    /// Reads exactly length ASCII bytes after checking they are available.
    /// </summary>
    static string DesStringConstant(int length, byte[] bytearr, ref int index)
    {
        CheckAvailable(bytearr, index, length);
        byte[] t = new byte[length];
        Array.Copy(bytearr, index, t, 0, length);
        string ret = ASCIIEncoding.ASCII.GetString(t);
        index += length;
        return ret;
    }

    /// <summary>
    /// Enums travel as 4-byte ints; callers cast the result to their enum type.
    /// </summary>
    static int DesEnum(byte[] bytearr, ref int index)
    {
        Protocol.Deserialize(out int res, bytearr, ref index);
        return res;
    }

    /// <summary>
    /// Writes r, g, b, a in that order as four floats.
    /// </summary>
    static void SerColor(Color clr, byte[] bytearr, ref int index)
    {
        float[] carr = new float[4];
        carr[0] = clr.r;
        carr[1] = clr.g;
        carr[2] = clr.b;
        carr[3] = clr.a;
        for (int i = 0; i < carr.Length; i++)
        {
            Protocol.Serialize(carr[i], bytearr, ref index);
        }
    }

    /// <summary>
    /// All four components are assigned before return, which the struct local requires.
    /// </summary>
    static Color Descolor(byte[] bytearr, ref int index)
    {
        Color c;
        float[] carr = new float[4];
        for (int i = 0; i < carr.Length; i++)
        {
            Protocol.Deserialize(out carr[i], bytearr, ref index);
        }
        c.r = carr[0];
        c.g = carr[1];
        c.b = carr[2];
        c.a = carr[3];
        return c;
    }

    /// <summary>
    /// Writes x, y, z, w in that order; DesQuaternion assigns them back the same way.
    /// </summary>
    static void SerQuaternion(Quaternion quat, byte[] bytearr, ref int index)
    {
        float[] carr = new float[4];
        carr[0] = quat.x;
        carr[1] = quat.y;
        carr[2] = quat.z;
        carr[3] = quat.w;
        for (int i = 0; i < carr.Length; i++)
        {
            Protocol.Serialize(carr[i], bytearr, ref index);
        }
    }

    static Quaternion DesQuaternion(byte[] bytearr, ref int index)
    {
        Quaternion c;
        float[] carr = new float[4];
        for (int i = 0; i < carr.Length; i++)
        {
            Protocol.Deserialize(out carr[i], bytearr, ref index);
        }
        c.x = carr[0];
        c.y = carr[1];
        c.z = carr[2];
        c.w = carr[3];
        return c;
    }
    /// <summary>
    /// A flag takes 4 bytes, written as 1 or 0. DesBool treats any nonzero value as true.
    /// </summary>
    static void SerBool(bool b, byte[] bytearr, ref int index)
    {
        Protocol.Serialize(Convert.ToInt32(b), bytearr, ref index);
    }

    static bool DesBool(byte[] bytearr, ref int index)
    {
        Protocol.Deserialize(out int b, bytearr, ref index);
        return Convert.ToBoolean(b);
    }

}
