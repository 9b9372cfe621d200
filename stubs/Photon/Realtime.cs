// Stand-in for Photon.Realtime (players, rooms, client state, event options and callbacks), written from the mod's calls.
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    /// <summary>
    /// Imitates the Photon Realtime types the mod uses; RaiseEventOptions here holds only
    /// Receivers, while Photon's also carries caching, interest group and target actor settings.
    /// </summary>
    public enum ClientState
    {
        PeerCreated, Authenticating, Authenticated, JoiningLobby, JoinedLobby, DisconnectingFromMasterServer,
        ConnectingToGameServer, ConnectedToGameServer, Joining, Joined, Leaving, DisconnectingFromGameServer,
        ConnectingToMasterServer, Disconnecting, Disconnected, ConnectedToMasterServer, ConnectingToNameServer,
        ConnectedToNameServer, DisconnectingFromNameServer, ConnectWithFallbackProtocol,
    }

    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public class Player
    {
        public int ActorNumber { get; set; }
        public string NickName { get; set; } = "";

        public Player() { }
        /// <summary>
        /// These constructors are public here, while Photon creates players itself through
        /// non-public ones.
        /// </summary>
        public Player(int actorNumber, string nickName = "") { ActorNumber = actorNumber; NickName = nickName; }

        // Follows PhotonNetwork.MasterClient unless a test pins it.
        bool? m_IsMasterClient;
        public bool IsMasterClient
        {
            get => m_IsMasterClient ?? (PhotonNetwork.MasterClient != null && PhotonNetwork.MasterClient.ActorNumber == ActorNumber);
            set => m_IsMasterClient = value;
        }

        // Photon compares players by actor number.
        public override bool Equals(object p) => p is Player other && other.ActorNumber == ActorNumber;
        public override int GetHashCode() => ActorNumber;
        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    public class Room
    {
        public string Name { get; set; } = "";
        public int PlayerCount { get; set; } = 1;
        public int MaxPlayers { get; set; } = 6;
        public override string ToString() => $"Room: '{Name}' {PlayerCount}/{MaxPlayers}";
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }
}
