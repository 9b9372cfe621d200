// Stand-in for Photon's ExitGames.Client.Photon transport types (EventData, SendOptions), written from the mod's calls.
namespace ExitGames.Client.Photon
{
    public class EventData
    {
        // Settable so a test can build the event it hands to PhotonNetwork.Deliver.
        public byte Code { get; set; }
        public int Sender { get; set; }
        public object CustomData { get; set; }
        public override string ToString() => "Event " + Code + " from " + Sender;
    }

    public struct SendOptions
    {
        public bool Reliability;
        public static SendOptions SendReliable => new SendOptions { Reliability = true };
    }
}
