/*
 * Lets the local player make a skill-gated sideways dive. Tick polls Input.GetKeyDown, so it only
 * sees the press on a frame when it is called. It then checks the player's state, the DodgeRoll
 * skill rank, four blocking afflictions and the cooldown stored in _ready, in that order. Only
 * after all of these pass does it push the controller and restart the cooldown.
 */
using IncreaseHardMod.Hud;
using IncreaseHardMod.Localization;
using IncreaseHardMod.Skills;
using UnityEngine;

namespace IncreaseHardMod.Monsters;

/// <summary>
/// Skill-gated player action: the dodge key dives sideways (left while A is held, otherwise
/// right) with a small upward push, on a cooldown that depends on the skill rank.
/// </summary>
internal static class DodgeRoll
{
    /// <summary>
    /// Time.time at which the next dodge is allowed; it starts at 0, so the first dodge in a
    /// session is never on cooldown.
    /// </summary>
    private static float _ready;
    internal static string KeyName => ModConfig.DodgeKey == null ? "LeftAlt" : ModConfig.DodgeKey.Value.ToString();

    internal static void Tick()
    {
        PlayerController controller = PlayerController.instance;
        PlayerAvatar player = controller != null ? controller.playerAvatarScript : null;
        if (player == null || !SemiFunc.RunIsLevel() || player.isDisabled || player.deadSet ||
            player.isTumbling || !SemiFunc.NoTextInputsActive()) return;
        if (!Input.GetKeyDown(ModConfig.DodgeKey.Value)) return;
        int rank = SkillEffects.Level(player, SkillCatalog.DodgeRoll);
        if (rank <= 0) return;
        bool ru = GameLanguage.Russian;
        if (MonsterAfflictions.LocalActive(Affliction.Electrified) ||
            MonsterAfflictions.LocalActive(Affliction.Constricted) ||
            MonsterAfflictions.LocalActive(Affliction.Petrified) ||
            MonsterAfflictions.LocalActive(Affliction.Dragged)) return;
        // The remaining time is rounded up, so 2.1 s left shows as 3.
        if (Time.time < _ready) { HudNotify.Toast((ru ? "РЫВОК: ЕЩЁ " : "DODGE: ") + Mathf.CeilToInt(_ready - Time.time) + (ru ? " С" : " S"), HudStyle.Caution, 1.2f, "ihm.dodge"); return; }
        float side = Input.GetKey(KeyCode.A) ? -1f : 1f;
        Transform view = Camera.main != null ? Camera.main.transform : controller.transform;
        Vector3 right = Vector3.Cross(Vector3.up, Vector3.ProjectOnPlane(view.forward, Vector3.up).normalized);
        if (right.sqrMagnitude < 0.01f) right = controller.transform.right;
        // 7.5 sideways and 1.5 up; side is -1 for a left dive while A is held.
        controller.ForceImpulse(right.normalized * side * 7.5f + Vector3.up * 1.5f);
        _ready = Time.time + MonsterRules.DodgeCooldown(rank);
        HudNotify.Toast(ru ? "РЫВОК" : "DODGE", HudStyle.Info, 0.8f, "ihm.dodge");
    }
}
