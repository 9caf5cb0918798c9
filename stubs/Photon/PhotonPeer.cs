// Stand-in for the Photon .NET client (ExitGames.Client.Photon): the client peer. Nothing is dialled: it talks to
// the in-process PhotonPeer.Server; replies are queued and delivered by Service(), in order.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class PhotonPeer
    {
        private enum PeerState
        {
            Disconnected,
            Connected
        }

        private static volatile IPhotonServer server;

        private readonly IPhotonPeerListener listener;
        private readonly object stateLock = new object();
        private readonly Queue<Action> incoming = new Queue<Action>();
        private PeerState state = PeerState.Disconnected;
        private bool encryptionEstablished;
        private IPhotonServer connectedServer;

        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
        {
            this.listener = listener;
            DisconnectTimeout = 10000;
            ChannelCount = 2;
            TimePingInterval = 1000;
        }

        public static IPhotonServer Server
        {
            get { return server; }
            set { server = value; }
        }

        public int DisconnectTimeout { get; set; }

        public byte ChannelCount { get; set; }

        public int TimePingInterval { get; set; }

        public string ServerAddress { get; private set; }

        public string ApplicationName { get; private set; }

        public bool Connect(string serverAddress, string applicationName)
        {
            IPhotonServer target = server;
            lock (stateLock)
            {
                if (state != PeerState.Disconnected)
                {
                    return false;
                }
                ServerAddress = serverAddress;
                ApplicationName = applicationName;
                encryptionEstablished = false;
                if (target == null)
                {
                    Enqueue(() => listener.DebugReturn(DebugLevel.ERROR, "No server answers at " + serverAddress));
                    QueueStatus(StatusCode.Disconnect);
                    return true;
                }
                state = PeerState.Connected;
                connectedServer = target;
                QueueStatus(StatusCode.Connect);
            }
            target.OnConnect(this);
            return true;
        }

        public void Disconnect()
        {
            IPhotonServer target;
            lock (stateLock)
            {
                if (state == PeerState.Disconnected)
                {
                    return;
                }
                state = PeerState.Disconnected;
                encryptionEstablished = false;
                target = connectedServer;
                connectedServer = null;
                QueueStatus(StatusCode.Disconnect);
            }
            target.OnDisconnect(this);
        }

        public bool EstablishEncryption()
        {
            lock (stateLock)
            {
                if (state != PeerState.Connected)
                {
                    return false;
                }
                encryptionEstablished = true;
                // Encryption counts as established at once, with none of the key exchange with the
                // server that the Photon client performs. The status change still waits for
                // Service.
                QueueStatus(StatusCode.EncryptionEstablished);
                return true;
            }
        }

        public bool OpCustom(OperationRequest operationRequest, bool sendReliable, byte channelId, bool encrypt)
        {
            IPhotonServer target;
            lock (stateLock)
            {
                if (state != PeerState.Connected)
                {
                    return false;
                }
                if (encrypt && !encryptionEstablished)
                {
                    Enqueue(() => listener.DebugReturn(DebugLevel.ERROR, "Can't send encrypted: encryption is not established"));
                    return false;
                }
                target = connectedServer;
            }
            // The server gets the request inside this call, whereas the Photon client queues an
            // operation until Service or SendOutgoingCommands sends it.
            target.OnOperationRequest(this, operationRequest);
            return true;
        }

        public void SendOperationResponse(OperationResponse operationResponse)
        {
            Enqueue(() => listener.OnOperationResponse(operationResponse));
        }

        public void SendEvent(EventData eventData)
        {
            Enqueue(() => listener.OnEvent(eventData));
        }

        public void Service()
        {
            while (true)
            {
                Action next;
                lock (incoming)
                {
                    if (incoming.Count == 0)
                    {
                        return;
                    }
                    next = incoming.Dequeue();
                }
                next();
            }
        }

        private void QueueStatus(StatusCode statusCode)
        {
            Enqueue(() => listener.OnStatusChanged(statusCode));
        }

        private void Enqueue(Action callback)
        {
            lock (incoming)
            {
                incoming.Enqueue(callback);
            }
        }
    }
}
