// Stand-in for Photon Voice (classic, global namespace): no microphone and no audio; the components keep their switches.
using UnityEngine;

public class PhotonVoiceRecorder : MonoBehaviour
{
    public bool Transmit;
    public bool DebugEchoMode;
    public bool IsTransmitting => Transmit && isActiveAndEnabled;
}

public class PhotonVoiceSpeaker : MonoBehaviour
{
    // Nothing is ever received to play.
    public bool IsPlaying => false;
}
