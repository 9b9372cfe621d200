/*
 * Turns a gun item carrying this component into a single-use dose. Harmony prefixes on ItemGun let
 * the first host-sent shot RPC through, refuse later shots and RPCs, and skip the muzzle flash.
 * Afterwards the host drains the battery, disables the toggle, removes the item from StatsManager
 * and, after a short delay, destroys the physics object, while clients only record that the dose
 * was used.
 */
using HarmonyLib;
using Photon.Pun;
using System.Collections;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    /// <summary>One browser shot, one vanilla synchronized hit effect, then removal.</summary>
    internal sealed class SpritzDose : MonoBehaviour
    {
        /// <summary>
        /// Set once by BeginUse and never cleared; the ItemGun patches below read it.
        /// </summary>
        internal bool Used { get; private set; }
        private bool _removing, _removedFromStats;

        /// <summary>
        /// Returns true only on the first call, so a repeated shot RPC cannot consume the dose
        /// twice.
        /// </summary>
        internal bool BeginUse() { if (Used) return false; Used = true; return true; }

        internal void FinishUse()
        {
            // Non-hosts stop here with Used still set; Update finishes removal if this client
            // later becomes host.
            if (!Used || _removing || !SemiFunc.IsMasterClientOrSingleplayer()) return;
            _removing = true;
            ItemBattery battery = GetComponent<ItemBattery>();
            if (battery != null) battery.batteryLife = 0f;
            ItemToggle toggle = GetComponent<ItemToggle>();
            if (toggle != null) toggle.ToggleDisable(true);
            // A false result is ignored here because the coroutine keeps retrying until the stats
            // entry can be removed.
            RemoveFromStatsWhenReady();
            StartCoroutine(RemoveAfterNativeHit());
        }

        private bool RemoveFromStatsWhenReady()
        {
            if (_removedFromStats) return true;
            ItemAttributes attributes = GetComponent<ItemAttributes>();
            if (attributes == null || string.IsNullOrEmpty(attributes.instanceName)) return false;
            StatsManager.instance.ItemRemove(attributes.instanceName);
            _removedFromStats = true;
            return true;
        }

        private IEnumerator RemoveAfterNativeHit()
        {
            // The 0.65-second wait lets the vanilla hit play before the object disappears.
            yield return new WaitForSeconds(0.65f);
            while (SemiFunc.IsMasterClientOrSingleplayer() && !RemoveFromStatsWhenReady()) yield return null;
            // Clearing _removing after host is lost lets Update restart removal if this client is
            // host again later.
            if (!SemiFunc.IsMasterClientOrSingleplayer()) { _removing = false; yield break; }
            PhysGrabObject grab = GetComponent<PhysGrabObject>();
            if (grab != null) grab.DestroyPhysGrabObject();
        }

        private void Update() { if (Used && !_removing && SemiFunc.IsMasterClientOrSingleplayer()) FinishUse(); }

        [HarmonyPatch(typeof(ItemGun), "Shoot")]
        private static class BlockReactivation
        {
            [HarmonyPrefix]
            private static bool Prefix(ItemGun __instance, ref bool __result)
            {
                SpritzDose dose = __instance.GetComponent<SpritzDose>();
                // Unmarked items and unused doses shoot normally; a used dose skips Shoot and
                // reports false.
                if (dose == null || !dose.Used) return true;
                __result = false;
                return false;
            }
        }

        /// <summary>The vanilla hit itself remains synchronized; only its accompanying gun flash is suppressed.</summary>
        [HarmonyPatch(typeof(ItemGun), "MuzzleFlash")]
        private static class NoGunFlash
        {
            [HarmonyPrefix]
            private static bool Prefix(ItemGun __instance) => __instance.GetComponent<SpritzDose>() == null;
        }

        [HarmonyPatch(typeof(ItemGun), "ShootRPC")]
        private static class UseOnce
        {
            [HarmonyPrefix]
            private static bool Prefix(ItemGun __instance, PhotonMessageInfo _info, out bool __state)
            {
                __state = false;
                SpritzDose dose = __instance.GetComponent<SpritzDose>();
                if (dose == null || !SemiFunc.MasterOnlyRPC(_info)) return true;
                if (SemiFunc.RunIsShop()) return true; // vanilla shop test shot only
                // A second RPC after use skips the vanilla handler entirely, so no second hit
                // plays.
                if (!dose.BeginUse()) return false;
                __state = true;
                return true;
            }

            [HarmonyPostfix]
            private static void Postfix(ItemGun __instance, bool __state)
            {
                // __state records whether this RPC consumed the dose, so FinishUse runs only after
                // the vanilla hit it allowed.
                if (__state) __instance.GetComponent<SpritzDose>()?.FinishUse();
            }
        }
    }
}
