// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): the chat service kept in process. Channels are shared
// by every ChatClient of the process; a published message reaches each subscribed client (the sender too).
// As with Photon Chat, the listener is called back only from Service().
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnected }

    public class AuthenticationValues
    {
        public string UserId { get; set; }
        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public class ChatClient
    {
        static readonly Dictionary<string, List<ChatClient>> Channels = new Dictionary<string, List<ChatClient>>();
        readonly IChatClientListener _listener;
        readonly Queue<Action> _inbox = new Queue<Action>();

        static ChatClient() => UnityEngine.UnityPlayer.Resetting += Channels.Clear;

        public string ChatRegion { get; set; } = "EU";
        public ChatState State { get; private set; }
        public string UserId { get; private set; }

        /// <summary>
        /// The protocol argument is ignored in this stub; in Photon Chat it chooses the transport
        /// used to reach the chat server.
        /// </summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            _listener = listener;
        }

        /// <summary>
        /// appId and appVersion are ignored here, unlike Photon Chat, which sends them to its
        /// servers; no server is contacted, and the connection completes on the next Service()
        /// call.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (State == ChatState.ConnectingToFrontEnd || State == ChatState.ConnectedToFrontEnd) return false;
            UserId = authValues?.UserId ?? Guid.NewGuid().ToString();
            State = ChatState.ConnectingToFrontEnd;
            _inbox.Enqueue(() =>
            {
                State = ChatState.ConnectedToFrontEnd;
                _listener.OnChatStateChange(State);
                _listener.OnConnected();
            });
            return true;
        }

        public void Service()
        {
            while (_inbox.Count > 0) _inbox.Dequeue()();
        }

        public bool Subscribe(string[] channels)
        {
            if (State != ChatState.ConnectedToFrontEnd || channels == null) return false;
            foreach (var name in channels)
            {
                if (!Channels.TryGetValue(name, out var members)) Channels[name] = members = new List<ChatClient>();
                if (!members.Contains(this)) members.Add(this);
            }
            // Each channel is reported as subscribed here, while Photon Chat passes on the
            // server's own result for each channel.
            _inbox.Enqueue(() => _listener.OnSubscribed(channels, channels.Select(c => true).ToArray()));
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (State != ChatState.ConnectedToFrontEnd || !Channels.TryGetValue(channelName, out var members)) return false;
            foreach (var member in members)
            {
                member._inbox.Enqueue(() => member._listener.OnGetMessages(channelName, new[] { UserId }, new[] { message }));
            }
            return true;
        }

        public void Disconnect()
        {
            if (State == ChatState.Disconnected || State == ChatState.Uninitialized) return;
            foreach (var members in Channels.Values) members.Remove(this);
            State = ChatState.Disconnected;
            _inbox.Enqueue(() =>
            {
                _listener.OnChatStateChange(State);
                _listener.OnDisconnected();
            });
        }
    }
}
