using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    /// <summary>Selects what a cloned orb's field does.</summary>
    internal enum ShieldMode { DefenceOrb, ProtectionOrb }

    /// <summary>A switched-on item whose effect is paid out of its battery (orbs, Defence drone).</summary>
    internal abstract class ChargedItem<T> : MonoBehaviour where T : ChargedItem<T>
    {
        internal static readonly List<T> Live = new List<T>();

        internal ItemBattery Battery;
        ItemToggle _toggle;

        void Awake()
        {
            Battery = GetComponent<ItemBattery>();
            _toggle = GetComponent<ItemToggle>();
        }

        void OnEnable() => Live.Add((T)this);
        void OnDisable() => Live.Remove((T)this);

        internal bool Active => isActiveAndEnabled && Battery != null && Battery.batteryLife > 0f
            && (_toggle == null || _toggle.toggleState);

        internal void Spend(float percent) => Battery.batteryLife = Mathf.Max(0f, Battery.batteryLife - percent);
    }

    // The Defence orb gives back value its loot loses; the Protection orb cuts players' direct damage.
    internal sealed class ShieldItem : ChargedItem<ShieldItem>
    {
        // The vanilla orb's field is taken as 2.5 m; OrbRadius widens it.
        const float BaseRadius = 2.5f;
        // A full charge idles this long, longer than the vanilla orb.
        const float IdleSeconds = 120f;

        public ShieldMode mode;

        // The value each valuable in the field has settled at, after refunds.
        readonly Dictionary<ValuableObject, float> _settled = new Dictionary<ValuableObject, float>();

        static float Radius => BaseRadius * UtilityGearRules.OrbRadius;

        bool Covers(Vector3 point) => (point - transform.position).sqrMagnitude <= Radius * Radius;

        void Update()
        {
            if (!Active) { _settled.Clear(); return; }
            Spend(100f / IdleSeconds * Time.deltaTime);
            // Value changes are the host's; other peers get the synced result.
            if (mode == ShieldMode.DefenceOrb && SemiFunc.IsMasterClientOrSingleplayer()) GuardLoot();
        }

        void GuardLoot()
        {
            var seen = new HashSet<ValuableObject>();
            foreach (Collider c in Physics.OverlapSphere(transform.position, Radius))
            {
                ValuableObject v = c != null ? c.GetComponentInParent<ValuableObject>() : null;
                if (v == null || !seen.Add(v) || !Covers(v.transform.position)) continue;
                float previous = _settled.TryGetValue(v, out float p) ? p : float.NaN;
                float before = float.IsNaN(previous) ? v.dollarValueCurrent : previous;
                float capacity = UtilityGearRules.LootCapacity(ModConfig.DefenceItemAbsorb.Value);
                float refund = Mathf.Min(Mathf.Max(0f, before - v.dollarValueCurrent), Battery.batteryLife / 100f * capacity);
                if (refund > 0f)
                {
                    v.dollarValueCurrent += refund;
                    Spend(refund / capacity * 100f);
                }
                _settled[v] = UtilityGearRules.SettledBaseline(previous, before, v.dollarValueCurrent);
            }
            // Loot that left the field is forgotten, so it is judged afresh when it comes back.
            foreach (ValuableObject v in new List<ValuableObject>(_settled.Keys))
                if (!seen.Contains(v)) _settled.Remove(v);
        }

        [HarmonyPatch(typeof(PlayerHealth), nameof(PlayerHealth.Hurt))]
        private static class Protection
        {
            // Hurt is the direct-hit path; damage-over-time is dealt elsewhere and stays unchanged.
            [HarmonyPrefix]
            private static void Prefix(PlayerHealth __instance, ref int damage)
            {
                if (damage <= 0 || Live.Count == 0) return;
                Vector3 at = __instance.transform.position;
                foreach (ShieldItem s in Live)
                {
                    if (s.mode != ShieldMode.ProtectionOrb || !s.Active || !s.Covers(at)) continue;
                    int cut = Mathf.RoundToInt(damage * UtilityGearRules.Protection(ModConfig.ProtectionReductionPercent.Value));
                    damage -= cut;
                    // Each point kept off a player costs ProtectionDrain percent of the charge.
                    s.Spend(cut * UtilityGearRules.ProtectionDrain);
                    return;
                }
            }
        }
    }

    /// <summary>Keeps a released orb floating where it was let go instead of dropping.</summary>
    internal sealed class ItemHover : MonoBehaviour
    {
        const float Spring = 6f;

        PhysGrabObject _grab;
        Vector3 _anchor;
        bool _hovering, _wasHeld;

        void Awake() => _grab = GetComponent<PhysGrabObject>();

        void FixedUpdate()
        {
            // The host drives the physics; other peers see the synced position.
            if (_grab == null || _grab.rb == null || !SemiFunc.IsMasterClientOrSingleplayer()) return;
            Rigidbody rb = _grab.rb;
            bool held = _grab.playerGrabbing.Count > 0;
            if (held) { if (_hovering) rb.useGravity = true; _hovering = false; }
            else if (_wasHeld) { _anchor = rb.position; _hovering = true; }
            _wasHeld = held;
            if (!_hovering) return;
            rb.useGravity = false;
            // A spring pull back to the release point, which also damps any throw.
            rb.velocity = (_anchor - rb.position) * Spring;
            rb.angularVelocity *= 0.9f;
        }
    }
}
