using HarmonyLib;
using IncreaseHardMod.Skills;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    // The vanilla freeze plus the mod's: no lifting and changed gun, melee and grenade damage.
    internal static class GearEffects
    {
        internal const int FirstFreezeDamage = 20;
        internal const float FrozenGrenadeFactor = 1.8f;

        internal enum HitSource { None, Gun, Melee, Grenade }

        /// <summary>The kind of hit being dealt right now, set while a HurtCollider lands its hits.</summary>
        private static HitSource _source;

        /// <summary>Host only. A repeat freeze refreshes the timer (within the status cap) without new damage.</summary>
        internal static void FreezeEnemy(Enemy enemy, float seconds)
        {
            if (enemy == null || !enemy.HasHealth || enemy.Health == null || enemy.Health.dead || seconds <= 0f) return;
            FrozenEnemy frozen = enemy.GetComponent<FrozenEnemy>() ?? enemy.gameObject.AddComponent<FrozenEnemy>();
            bool first = !frozen.Active;
            float until = Mathf.Max(first ? 0f : frozen.Until, Time.time + Mathf.Min(seconds, SkillCatalog.StatusCapSeconds));
            frozen.Until = until;
            frozen.enabled = true;
            enemy.Freeze(until - Time.time);
            if (first) enemy.Health.Hurt(FirstFreezeDamage, Vector3.zero);
        }

        internal static bool IsFrozen(Enemy enemy)
        {
            FrozenEnemy frozen = enemy != null ? enemy.GetComponent<FrozenEnemy>() : null;
            return frozen != null && frozen.Active;
        }

        // A HurtCollider lands its hits when it appears. Grenade parts sit under the ItemGrenade,
        // a swing under the ItemMelee; a bullet is a free-standing collider.
        [HarmonyPatch(typeof(HurtCollider), "Start")]
        private static class HitKind
        {
            [HarmonyPrefix]
            private static void Prefix(HurtCollider __instance) => _source = __instance.GetComponentInParent<ItemGrenade>() != null ? HitSource.Grenade
                : __instance.GetComponentInParent<ItemMelee>() != null ? HitSource.Melee : HitSource.Gun;

            [HarmonyFinalizer]
            private static void Finalizer() => _source = HitSource.None;
        }

        [HarmonyPatch(typeof(EnemyHealth), nameof(EnemyHealth.Hurt))]
        private static class FrozenDamage
        {
            [HarmonyPrefix]
            private static void Prefix(EnemyHealth __instance, ref int _damage)
            {
                if (_damage <= 0 || _source == HitSource.None || !SemiFunc.IsMasterClientOrSingleplayer()
                    || !IsFrozen(__instance.enemy)) return;
                _damage = Mathf.Max(0, Mathf.RoundToInt(_damage * (_source == HitSource.Gun ? ModConfig.IceGunDamagePercent.Value / 100f
                    : _source == HitSource.Melee ? 1f + ModConfig.IceMeleeBonusPercent.Value / 100f : FrozenGrenadeFactor)));
            }
        }
    }

    /// <summary>Marks a frozen monster; while it lasts the host keeps players from lifting it.</summary>
    internal sealed class FrozenEnemy : MonoBehaviour
    {
        internal float Until;
        private Enemy _enemy;

        internal bool Active => enabled && Time.time < Until;

        private void Awake() => _enemy = GetComponent<Enemy>();

        private void FixedUpdate()
        {
            if (Time.time >= Until || _enemy == null || _enemy.HasHealth && _enemy.Health != null && _enemy.Health.dead) { enabled = false; return; }
            if (SemiFunc.IsMasterClientOrSingleplayer() && _enemy.HasRigidbody && _enemy.Rigidbody != null)
                _enemy.Rigidbody.physGrabObject?.OverrideGrabDisable(0.12f);
        }
    }
}
