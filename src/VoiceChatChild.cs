using Photon;
using UnityEngine;

/// <summary>
/// Controls state of every voicechat member
/// </summary>
public class VoiceChatChild : Photon.MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        if (ChatController.Instance)
        {           
            // Renamed only when a ChatController exists; an owner named "Player1" gives
            // "Player1_Voice".
            transform.name = GetComponent<PhotonView>().owner.NickName+"_Voice";
        }     
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame, so leaving the room destroys this voice object.
        if (!PhotonNetwork.inRoom)
            Destroy(this.gameObject);
    }
}
