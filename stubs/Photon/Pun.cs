// Stand-in for Photon.Pun (PhotonNetwork, PhotonView, RPCs): offline single-player by default, with setters and records for tests.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public Player Sender;
        public double SentServerTime;
        /// <summary>
        /// PUN's PhotonMessageInfo keeps the view it is given as its photonView field; this stub
        /// drops that argument.
        /// </summary>
        public PhotonMessageInfo(Player player, double sentServerTime, PhotonView view)
        {
            Sender = player;
            SentServerTime = sentServerTime;
        }
        public override string ToString() => $"[PhotonMessageInfo: Sender='{Sender}' Senttime={SentServerTime}]";
    }

    public static class PhotonNetwork
    {
        /// <summary>
        /// These setters exist only in this stub. In PUN, InRoom, IsConnected, IsMasterClient,
        /// LocalPlayer, CurrentRoom, CloudRegion and NetworkClientState are read-only and come from
        /// the network client.
        /// </summary>
        public static bool InRoom { get; set; }
        public static bool IsConnected { get; set; }
        /// <summary>
        /// This starts true even outside a room, where PUN reports false unless offline mode is on.
        /// </summary>
        public static bool IsMasterClient { get; set; } = true;
        public static Player LocalPlayer { get; set; } = new Player(1, "Player");
        public static Room CurrentRoom { get; set; }
        public static string CloudRegion { get; set; }
        public static ClientState NetworkClientState { get; set; } = ClientState.PeerCreated;
        public static int Ping;

        // Unless a test sets one, the master is the local player while it is master.
        static Player s_MasterClient;
        /// <summary>
        /// PUN's MasterClient is read-only and null outside a room (offline mode aside); here it
        /// falls back to the local player whenever IsMasterClient is true.
        /// </summary>
        public static Player MasterClient
        {
            get => s_MasterClient ?? (IsMasterClient ? LocalPlayer : null);
            set => s_MasterClient = value;
        }

        // Server time follows the engine clock unless a test sets it.
        public static double? TimeOverride;
        public static double Time
        {
            get => TimeOverride ?? UnityEngine.Time.time;
            set => TimeOverride = value;
        }

        public static int GetPing() => Ping;

        // Every event this client sent, in order.
        public static readonly List<(byte Code, object Content, RaiseEventOptions Options)> RaisedEvents =
            new List<(byte Code, object Content, RaiseEventOptions Options)>();

        static readonly List<object> CallbackTargets = new List<object>();

        /// <summary>
        /// Changes take effect at once here, where PUN queues them until its next dispatch.
        /// </summary>
        public static void AddCallbackTarget(object target)
        {
            if (target != null && !CallbackTargets.Contains(target)) CallbackTargets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => CallbackTargets.Remove(target);

        // Refused outside a room or with a reserved code (200+); ReceiverGroup.All also comes back here.
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom || eventCode >= 200) return false;
            RaisedEvents.Add((eventCode, eventContent, raiseEventOptions));
            // sendOptions and every option but Receivers are ignored. An event for All, or for the
            // master while this client is master, reaches local callbacks inside this call, where
            // PUN hands it back later during dispatch.
            var to = raiseEventOptions?.Receivers ?? ReceiverGroup.Others;
            if (to == ReceiverGroup.All || (to == ReceiverGroup.MasterClient && IsMasterClient))
                Deliver(new EventData { Code = eventCode, Sender = LocalPlayer?.ActorNumber ?? 0, CustomData = eventContent });
            return true;
        }

        // Hands an incoming event to every IOnEventCallback target (what a test does to simulate receiving).
        public static void Deliver(EventData e)
        {
            foreach (var target in CallbackTargets.ToArray())
                if (target is IOnEventCallback callback)
                {
                    if (target is UnityEngine.Object o && o == null) continue;
                    callback.OnEvent(e);
                }
        }

        // Test hook: back to offline single-player with nothing recorded; the plug-in's callback targets stay registered.
        public static void Reset()
        {
            InRoom = false;
            IsConnected = false;
            IsMasterClient = true;
            LocalPlayer = new Player(1, "Player");
            s_MasterClient = null;
            CurrentRoom = null;
            CloudRegion = null;
            NetworkClientState = ClientState.PeerCreated;
            Ping = 0;
            TimeOverride = null;
            RaisedEvents.Clear();
            PhotonView.SentRpcs.Clear();
        }
    }

    public partial class PhotonView : MonoBehaviour
    {
        static int s_NextViewId = 1001;
        static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();

        // Every RPC sent through any view, in order.
        public static readonly List<(PhotonView View, string Method, RpcTarget Target, object[] Args)> SentRpcs =
            new List<(PhotonView View, string Method, RpcTarget Target, object[] Args)>();

        int m_ViewId;
        public int ViewID
        {
            get => m_ViewId;
            set
            {
                if (m_ViewId != 0 && Views.TryGetValue(m_ViewId, out var old) && ReferenceEquals(old, this)) Views.Remove(m_ViewId);
                m_ViewId = value;
                if (value != 0) Views[value] = this;
            }
        }

        /// <summary>
        /// In PUN, IsMine is a read-only property taken from the owner; here it is a plain field
        /// starting true.
        /// </summary>
        public bool IsMine = true;

        // A copy made by Instantiate carries its original's id: it gets a fresh one.
        void Awake()
        {
            // PUN gives a plain Object.Instantiate copy no new view id; this stub assigns one.
            if (m_ViewId == 0 || (Views.TryGetValue(m_ViewId, out var other) && !ReferenceEquals(other, this) && other != null))
            {
                m_ViewId = 0;
                ViewID = s_NextViewId++;
            }
            else Views[m_ViewId] = this;
        }

        void OnDestroy()
        {
            if (Views.TryGetValue(m_ViewId, out var v) && ReferenceEquals(v, this)) Views.Remove(m_ViewId);
        }

        public static PhotonView Find(int viewID)
        {
            if (!Views.TryGetValue(viewID, out var view)) return null;
            return view == null ? null : view;
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            parameters ??= new object[0];
            SentRpcs.Add((this, methodName, target, parameters));
            // The ViaServer targets run locally at once here, where PUN waits for the server's
            // echo.
            bool local = target == RpcTarget.All || target == RpcTarget.AllBuffered || target == RpcTarget.AllViaServer
                || target == RpcTarget.AllBufferedViaServer || (target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient);
            if (local) InvokeLocal(methodName, parameters);
        }

        // Runs the named method on every component of this object that has it, like PUN's local call.
        void InvokeLocal(string methodName, object[] parameters)
        {
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, PhotonNetwork.Time, this);
            foreach (var component in gameObject.GetComponents<MonoBehaviour>())
            {
                var method = FindRpc(component.GetType(), methodName, parameters, out var args, info);
                if (method == null) continue;
                try { method.Invoke(component, args); }
                catch (TargetInvocationException e) { Messages.LogException(e.InnerException ?? e); }
            }
        }

        static MethodInfo FindRpc(Type type, string name, object[] parameters, out object[] args, PhotonMessageInfo info)
        {
            args = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    bool withInfo = ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                    if (ps.Length != parameters.Length && !withInfo) continue;
                    var a = new object[ps.Length];
                    bool fits = true;
                    for (int i = 0; i < parameters.Length && fits; i++) fits = TryArg(parameters[i], ps[i].ParameterType, out a[i]);
                    if (!fits) continue;
                    if (withInfo) a[ps.Length - 1] = info;
                    args = a;
                    return m;
                }
            return null;
        }

        // Photon's serializer hands numbers back as the type sent; allow the usual widening.
        static bool TryArg(object value, Type type, out object arg)
        {
            arg = value;
            if (value == null) return !type.IsValueType;
            if (type.IsInstanceOfType(value)) return true;
            if (value is IConvertible && (type.IsPrimitive || type.IsEnum))
            {
                try { arg = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type); return true; }
                catch (Exception) { return false; }
            }
            return false;
        }
    }
}
