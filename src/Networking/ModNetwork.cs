using ExitGames.Client.Photon;
using IncreaseHardMod.Gear;
using IncreaseHardMod.Monsters;
using IncreaseHardMod.Skills;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace IncreaseHardMod.Networking
{
    /// <summary>
    /// The mod's Photon event hub. Every own event is host-authoritative, so receivers accept it
    /// only from the current master client.
    /// </summary>
    internal sealed class ModNetwork : MonoBehaviour, IOnEventCallback
    {
        // 151 belongs to UpgradeShelfRack and 157 to StickyRoot; the mod's own codes avoid both.
        internal const byte RepairCode = 158, PlayerFreezeCode = 159, BrainStateCode = 160, BrainExtraCode = 161,
            AdrenalineCode = 162, AfflictionCode = 163;

        internal static ModNetwork? Instance { get; private set; }

        private void OnEnable()
        {
            Instance = this;
            PhotonNetwork.AddCallbackTarget(this);
        }

        private void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
            if (Instance == this) Instance = null;
        }

        /// <summary>Sends to the other clients; nothing to send outside a room.</summary>
        internal static void SendOthers(byte code, object[] data)
        {
            if (!PhotonNetwork.InRoom) return;
            PhotonNetwork.RaiseEvent(code, data, new RaiseEventOptions { Receivers = ReceiverGroup.Others },
                SendOptions.SendReliable);
        }

        /// <summary>The host has already set the value; the others copy it.</summary>
        internal void BroadcastRepair(ValuableObject valuable, float newValue)
        {
            PhotonView view = valuable != null ? valuable.GetComponent<PhotonView>() : null;
            if (view == null || view.ViewID <= 0) return;
            SendOthers(RepairCode, new object[] { view.ViewID, newValue });
        }

        /// <summary>Same on every client and new with every level, so a stale freeze or root is dropped.</summary>
        internal static string FreezeLevelKey()
        {
            RunManager run = RunManager.instance;
            if (run == null || run.levelCurrent == null) return "none";
            return $"{run.levelsCompleted}:{run.levelCurrent.name}";
        }

        public void OnEvent(EventData photonEvent)
        {
            byte code = photonEvent.Code;
            if (code == StickyRoot.EventCode) { StickyRoot.Receive(photonEvent); return; }
            if (code < RepairCode || code > AfflictionCode) return;
            if (PhotonNetwork.MasterClient == null || photonEvent.Sender != PhotonNetwork.MasterClient.ActorNumber) return;
            object[] data = photonEvent.CustomData as object[];
            switch (code)
            {
                case RepairCode:
                    if (data is { Length: 2 } && data[0] is int id && data[1] is float value)
                    {
                        ValuableObject valuable = PhotonView.Find(id)?.GetComponent<ValuableObject>();
                        if (valuable != null) valuable.dollarValueCurrent = value;
                    }
                    break;
                case PlayerFreezeCode: PlayerFreezeEffect.Receive(photonEvent.CustomData); break;
                case BrainStateCode:
                case BrainExtraCode: MonsterBrain.Receive(code == BrainStateCode, data); break;
                case AdrenalineCode: BuffPerks.Receive(data); break;
                case AfflictionCode: MonsterAfflictions.Receive(data); break;
            }
        }
    }
}
