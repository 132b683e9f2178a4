using Photon;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;

/// <summary>
/// Manages voicechat members
/// and editor controls
/// </summary>
public class VoiceChatManager : Photon.MonoBehaviour
{
    public PhotonVoiceRecorder Recorder;
    public PhotonVoiceSpeaker Speaker;
    public VoiceChatChild LocalVoice;
    public bool MicIsOn = false;
    private int CurrentTargetGroup;
    // Start is called before the first frame update
    void Start()
    {
        //Reset state
        MicIsOn = false;

        //Update mic statis
        ExitGames.Client.Photon.Hashtable MicStatus = PhotonNetwork.player.CustomProperties;
        // Hashtable.Add throws if "MicIsOn" is already present; ToggleMic uses the indexer, which
        // overwrites.
        MicStatus.Add("MicIsOn", MicIsOn);
        PhotonNetwork.player.SetCustomProperties(MicStatus);
    }
    /// <summary>
    /// Only the local flag is reset here; the player property keeps its last published value.
    /// </summary>
    void OnEnable()
    {
        //Reset state
        MicIsOn = false;
    }
    #region VOICE INSTANTIATE

    //Create the remote voice for a new player
    public void CreateNewClientVoice()
    {
        // PUN loads the "ClientVoice" prefab by name from a Resources folder, here in group 0.
        GameObject NewLocalClient = PhotonNetwork.Instantiate("ClientVoice", transform.position, Quaternion.identity, 0);
        LocalVoice = NewLocalClient.GetComponent<VoiceChatChild>();
        Recorder = NewLocalClient.GetComponent<PhotonVoiceRecorder>();
        Speaker = NewLocalClient.GetComponent<PhotonVoiceSpeaker>();
        //Requires an audio listener to transmit
        //Retreive player's audio listener if available to trasmit correctly,
        // if not, player can't hear any others
        if (LanteMex.AppManager.Instance._PlayerController.GetComponentInChildren<CaptureAudioFromAudioListener>())
            LanteMex.AppManager.Instance._PlayerController.GetComponentInChildren<CaptureAudioFromAudioListener>().enabled = true;
    }
    #endregion
    #region EDITOR FUNCTIONS
    //Turn echo on or off for debug
    [ContextMenu("Toggle Echo")]
    public void TurnEchoOn()
    {
        Recorder.DebugEchoMode = !Recorder.DebugEchoMode;
    }

    //Manual toggle of microphone
    [ContextMenu("ToggleMIC")]
    public void ToggleMic(bool status)
    {
        MicIsOn = status;
        Tester.Log("MIC TURNED: " + status, "white");
        // The state is published through player custom properties so other clients can read it.
        ExitGames.Client.Photon.Hashtable MicStatus = PhotonNetwork.player.CustomProperties;
        MicStatus["MicIsOn"] = MicIsOn;
        PhotonNetwork.player.SetCustomProperties(MicStatus);
    }
    #endregion
    void Update()
    {
        // Outside a room nothing is polled or toggled.
        if (!PhotonNetwork.inRoom)
            return;
        #region SOUND PACKET DEBUG
        if (Recorder && Recorder.IsTransmitting == true)
            Tester.Log("IS TRANSMITTING", "white");

        if (Speaker && Speaker.IsPlaying == true)
            Tester.Log("IS PLAYING", "white");
        #endregion

        //6. - 7. Handle microphone status

        if (MicIsOn)
            StartRecording();
        else
            StopRecording();
    }
    /// <summary>
    /// Transmit is written only when it differs, so Update can call this every frame and the log
    /// fires once per change.
    /// </summary>
    void StartRecording()
    {
        if (Recorder != null && Recorder.Transmit == false)
        {
            Tester.Log("START TRANSMITTING", "white");
            Recorder.Transmit = true;
        }
    }

    void StopRecording()
    {
        if (Recorder != null && Recorder.Transmit == true)
        {
            Tester.Log("STOP TRANSMITTING", "white");
            Recorder.Transmit = false;
        }
    }
}
