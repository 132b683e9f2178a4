/*
 * Connects the app's three module UIs (Anatomy, Ultrasound, Dicom) to a Photon Chat channel for
 * the current Photon room. Update services the chat client every frame while in a room and sends
 * the typed text when Enter is pressed. SendTextMessage reads the active module's chat input and
 * publishes it to the channel. OnGetMessages passes each received message to that same module's
 * NetworkUIManager. OnConnected must run before sending, because it sets the channel name and
 * subscribes to it.
 */
using System;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Ultrasound;
using Newtonsoft.Json;
using UnityEngine;
using ExitGames.Client.Photon.Chat;
using UnityEngine.UI;

public class ChatController : MonoBehaviour, IChatClientListener
{
    /// <summary>
    /// Set in Awake, so the most recently awakened controller is the one other code reaches.
    /// </summary>
    public static ChatController Instance;
    public ChatClient chatClient;
    /// <summary>
    /// Empty until OnConnected builds it from the room name, and used as the publish target in
    /// SendTextMessage.
    /// </summary>
    public string normalChatName;
    public bool isConnected;
    public List<GameObject> AllMessages;

    void Awake()
    {
        Instance = this;
    }

    public void PrepareTextMessage(string mssg)
    {

    }

    [ContextMenu ("SEND TEXT")]
    public void SendTextMessage()
    {

        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            if (ModelUIManager.s_Instance.NetworkUIManager.ChatInput.text == "")
                return;
            string text = "<COLOR=BLUE>" + PhotonNetwork.playerName + ":</color> " + ModelUIManager.s_Instance.NetworkUIManager.ChatInput.text;
            Tester.Log("SEND: " + text);
            chatClient.PublishMessage(normalChatName, text);
            ModelUIManager.s_Instance.NetworkUIManager.ChatInput.text = "";
        }

        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            if (UltrasoundManager.Instance.NetworkUIManager.ChatInput.text == "")
                return;
            string text = "<COLOR=BLUE>" + PhotonNetwork.playerName + ":</color> " + UltrasoundManager.Instance.NetworkUIManager.ChatInput.text;
            Tester.Log("SEND: " + text);
            chatClient.PublishMessage(normalChatName, text);
            UltrasoundManager.Instance.NetworkUIManager.ChatInput.text = "";
        }

        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            if (DICOMUIManager.instance.NetworkUIManager.ChatInput.text == "")
                return;
            string text = "<COLOR=BLUE>" + PhotonNetwork.playerName + ":</color> " + DICOMUIManager.instance.NetworkUIManager.ChatInput.text;
            Tester.Log("SEND: " + text);
            chatClient.PublishMessage(normalChatName, text);
            DICOMUIManager.instance.NetworkUIManager.ChatInput.text = "";
        }
    }

    #region PhotonCallback

    /// <summary>
    /// senders and messages are parallel arrays, so each index pairs a sender with its message.
    /// Only the message text is shown, because SendTextMessage already embeds the sender's name in
    /// it.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        Tester.Log("CHAT MESSAGE: " + messages[0].ToString());

        for (int i = 0; i < senders.Length; i++)
        {
            if (AppManager.Instance._AppModule == AppModule.Anatomy)
            {
                ModelUIManager.s_Instance.NetworkUIManager.CreateChatMessage(messages[i].ToString());
            }

            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                UltrasoundManager.Instance.NetworkUIManager.CreateChatMessage(messages[i].ToString());
            }

            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                DICOMUIManager.instance.NetworkUIManager.CreateChatMessage(messages[i].ToString());
            }
        }
    }
    /// <summary>
    /// Required by IChatClientListener. Photon's debug output is ignored here.
    /// </summary>
    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {

    }

    /// <summary>
    /// The if test relies on UnityEngine.Object's bool conversion, so entries already destroyed or
    /// null are skipped. A fresh list then replaces the old one.
    /// </summary>
    public void ClearAllMessages()
    {
        for (int i = 0; i < AllMessages.Count; i++)
        {
            if (AllMessages[i])
                Destroy(AllMessages[i]);
        }
        AllMessages = new List<GameObject>();
    }

    /// <summary>
    /// Clearing isConnected keeps OnApplicationQuit from calling Disconnect on a client that is no
    /// longer connected.
    /// </summary>
    public void OnDisconnected()
    {
        ClearAllMessages();
        isConnected = false;
    }

    public void OnConnected()
    {
        // Requires being in a room. Room "A1" gives channel "LanteMex_Organon_A1", so only users in
        // the same room share messages.
        normalChatName = "LanteMex_Organon_" + PhotonNetwork.room.Name;
        chatClient.Subscribe(new[] { normalChatName });
        // Servicing straight away sends the subscribe request now instead of waiting for the next
        // Update.
        chatClient.Service();
        isConnected = true;
        AllMessages = new List<GameObject>();
    }

    void Update()
    {
        // Photon Chat only sends, receives and dispatches the listener callbacks when Service is
        // called, so it runs each frame. Outside a room, neither servicing nor Enter-to-send
        // happens.
        if (chatClient != null && PhotonNetwork.inRoom)
        {
            chatClient.Service();
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                SendTextMessage();
            }
        }
    }

    /// <summary>
    /// These listener callbacks are required by the interface and are left empty, so these events
    /// are ignored.
    /// </summary>
    public void OnChatStateChange(ChatState state)
    {

    }
    public void OnPrivateMessage(string sender, object message, string channelName)
    {

    }
    public void OnSubscribed(string[] channels, bool[] results)
    {

    }
    public void OnUnsubscribed(string[] channels)
    {

    }
    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {

    }

    #endregion

    void OnApplicationQuit()
    {
        // Only disconnects when OnConnected has run and OnDisconnected has not run since.
        if (isConnected)
            chatClient.Disconnect();
    }

}
