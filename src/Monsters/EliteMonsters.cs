using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace IncreaseHardMod.Monsters;

/// <summary>
/// Host-side elite mutation. The roll is a pure function of the enemy's synchronized PhotonView
/// id and the completed-level count, so every client has the same answer without a packet.
/// </summary>
internal static class EliteMonsters
{
    /// <summary>
    /// The weak table lets state die with the Enemy object, so no cleanup is needed when enemies
    /// are destroyed.
    /// </summary>
    private static readonly ConditionalWeakTable<Enemy, State> States = new ConditionalWeakTable<Enemy, State>();

    private sealed class State
    {
        /// <summary>
        /// −1 never equals a real completed-level count, so the first lookup always rolls.
        /// </summary>
        internal int Level = -1;
        internal EliteTrait Trait;
        internal bool ArmorBroken;
        internal float LastHurt;
        internal float Carry;
    }

    private static bool Enabled => ModConfig.EliteMonstersEnabled.Value;

    private static State For(Enemy enemy)
    {
        if (enemy == null || enemy.PhotonView == null) return null;
        State state = States.GetOrCreateValue(enemy);
        int completed = Difficulty.LevelsCompleted;
        // The trait is re-rolled and the armour, regen carry and hurt timer are reset whenever the
        // completed-level count changes, so an enemy that survives into a new level gets a fresh
        // roll.
        if (state.Level != completed)
        {
            state.Level = completed;
            state.Trait = EliteRules.Roll(enemy.PhotonView.ViewID, completed);
            state.ArmorBroken = false;
            state.Carry = 0f;
            // Starting LastHurt at now delays regeneration by the full delay after each roll.
            state.LastHurt = Time.time;
        }
        return state;
    }

    internal static EliteTrait Trait(Enemy enemy) => Enabled ? (For(enemy)?.Trait ?? EliteTrait.None) : EliteTrait.None;

    /// <summary>Fraction of thorn damage a Thorned elite reflects; 0 for everyone else.</summary>
    internal static float ThornShare(Enemy enemy) =>
        Trait(enemy) == EliteTrait.Thorned ? EliteRules.ThornShare : 0f;

    /// <summary>Ping-target label for the elite; null when not elite.</summary>
    internal static string PingLabel(Enemy enemy)
    {
        EliteTrait trait = Trait(enemy);
        return trait == EliteTrait.None ? null : EliteRules.Name(trait, Localization.GameLanguage.Russian);
    }

    [HarmonyPatch(typeof(EnemyHealth), nameof(EnemyHealth.Hurt))]
    private static class Hurt
    {
        /// <summary>
        /// The low priority runs this after most other prefixes, so armour reduces damage already
        /// adjusted by them.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Low)]
        private static void Prefix(EnemyHealth __instance, ref int _damage)
        {
            if (!Enabled || !SemiFunc.IsMasterClientOrSingleplayer()) return;
            if (_damage <= 0 || __instance.dead) return;
            State state = For(__instance.enemy);
            if (state == null || state.Trait == EliteTrait.None) return;
            // Every positive hit on any elite resets the regen delay, though only Armored changes
            // the damage.
            state.LastHurt = Time.time;
            if (state.Trait == EliteTrait.Armored)
                _damage = EliteRules.ArmoredDamage(_damage, state.ArmorBroken);
        }
    }

    /// <summary>A stun longer than a tenth of a second breaks the armour until the next level.</summary>
    [HarmonyPatch(typeof(EnemyStateStunned), nameof(EnemyStateStunned.Set))]
    private static class Stunned
    {
        [HarmonyPostfix]
        private static void Postfix(EnemyStateStunned __instance, float time)
        {
            // Stuns of 0.1 s or shorter never break armour.
            if (!Enabled || time <= 0.1f ||
                !SemiFunc.IsMasterClientOrSingleplayer()) return;
            State state = For(__instance.enemy);
            if (state != null && state.Trait == EliteTrait.Armored) state.ArmorBroken = true;
        }
    }

    /// <summary>
    /// Regenerating elites restore health a while after their last hit, by writing
    /// healthCurrent directly.
    /// </summary>
    [HarmonyPatch(typeof(EnemyHealth), "Update")]
    private static class Regenerate
    {
        [HarmonyPostfix]
        private static void Postfix(EnemyHealth __instance)
        {
            if (!Enabled || !SemiFunc.IsMasterClientOrSingleplayer()) return;
            // Healing stops at zero health and at full health; regeneration never revives.
            if (__instance.dead || __instance.healthCurrent <= 0 ||
                __instance.healthCurrent >= __instance.health) return;
            State state = For(__instance.enemy);
            if (state == null || state.Trait != EliteTrait.Regenerating) return;
            int heal = EliteRules.Regen(__instance.health, Time.deltaTime,
                Time.time - state.LastHurt, ref state.Carry);
            // The result is clamped to max, so a large carry cannot overheal.
            if (heal > 0)
                __instance.healthCurrent = Mathf.Min(__instance.health, __instance.healthCurrent + heal);
        }
    }
}
