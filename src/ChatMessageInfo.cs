/*
 * Holds the text and background image of one chat message entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessageInfo : MonoBehaviour
{
    public Text ChatMessageText;
    public Image ChatMessageBackground;

}
