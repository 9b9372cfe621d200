/*
 * Adds special effects to item guns. A Harmony postfix on ItemGun.ShootRPC calls Fired on every
 * client for any gun carrying a GearGun. Lightning is handed straight to WizardStaff on all
 * clients. For every other kind, only the host traces the shot from the muzzle and applies the
 * effect that matches the kind. Poison, net and loot pull are per-target components: a repeat hit
 * reuses and restarts the existing one instead of adding another. Durations start from a base time
 * and pass through the shooter's perk level via Seconds.
 */
using HarmonyLib;
using IncreaseHardMod.Skills;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    // Every client runs ShootRPC; the host traces the shot and applies the effect, which then syncs.
    internal sealed class GearGun : MonoBehaviour
    {
        public GearKind kind;

        /// <summary>
        /// Base durations in seconds, before the shooter's perk changes them.
        /// </summary>
        internal const float PoisonSeconds = 15f, IceSeconds = 3f, PullSeconds = 1f;
        // Loot the base grab strength lifts.
        internal const float PullMassCap = 4f;

        private ItemGun _gun;

        private void Awake() => _gun = GetComponent<ItemGun>();

        private void Fired()
        {
            if (_gun == null) return;
            PhysGrabObject grab = GetComponent<PhysGrabObject>();
            // The shooter is the first player holding the gun, or null if nobody holds it. With a
            // null shooter, Trace skips no player body.
            PlayerAvatar shooter = grab != null && grab.playerGrabbing.Count > 0 ? grab.playerGrabbing[0].playerAvatar : null;
            // Returns before the host check because the staff's bolt must be drawn on every
            // client. The staff itself limits damage to the host.
            if (kind == GearKind.Lightning) { GetComponent<WizardStaff>()?.Fire(_gun, shooter); return; }
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            Collider hit = Trace(_gun, shooter, _gun.gunRange, out _);
            if (hit == null) return;
            Enemy enemy = EnemyOf(hit);
            // A player is looked up only when no monster was hit, so a monster hit always takes
            // priority.
            PlayerAvatar player = enemy == null ? hit.GetComponentInParent<PlayerAvatar>() : null;
            switch (kind)
            {
                case GearKind.Poison:
                    // Poison is the only kind that passes compress as true to the duration rule.
                    if (enemy != null) PoisonDose.Apply(enemy, Seconds(PoisonSeconds, shooter, SkillCatalog.PoisonRush, compress: true));
                    break;
                case GearKind.Ice:
                    if (enemy != null) GearEffects.FreezeEnemy(enemy, Seconds(IceSeconds, shooter, SkillCatalog.FreezeTime));
                    else if (player != null) PlayerFreezeEffect.Freeze(player, PlayerFreezeEffect.PlayerSeconds);
                    break;
                case GearKind.Net:
                    // The net's base time comes from config, unlike the constants used by the
                    // other kinds.
                    if (enemy != null) NetPin.Apply(enemy, Seconds(ModConfig.NetSeconds.Value, shooter, SkillCatalog.NetTime));
                    break;
                case GearKind.Sticky:
                    // Sticky roots a monster or player that was hit. Anything else goes to
                    // LootPull, which itself rejects a null object or non-loot.
                    if (enemy != null || player != null) StickyRoot.Send(player, enemy);
                    else LootPull.Apply(hit.GetComponentInParent<PhysGrabObject>(), shooter);
                    break;
            }
        }

        /// <summary>The shooter's status perk moves the base duration towards the shared cap.</summary>
        private static float Seconds(float baseSeconds, PlayerAvatar shooter, string perk, bool compress = false)
        {
            // When the perk node is missing, a max level of 0 is passed on.
            SkillNode node = SkillCatalog.Find(perk);
            return SkillCatalog.StatusSeconds(baseSeconds, SkillEffects.Level(shooter, perk), node != null ? node.MaxLevel : 0, compress);
        }

        // Steps past the gun itself and the shooter's own body.
        internal static Collider Trace(ItemGun gun, PlayerAvatar shooter, float range, out Vector3 point)
        {
            // The point stays at default unless a collider is returned.
            point = default;
            Transform muzzle = gun.gunMuzzle != null ? gun.gunMuzzle : gun.transform;
            Vector3 origin = muzzle.position, direction = muzzle.forward;
            // A range of zero or less falls back to 50 metres.
            float left = range > 0f ? range : 50f;
            // At most eight hops. Each own hit moves the origin 1 cm past that hit. For example,
            // with a range of 20 and the gun's own collider hit at 0.3, the next ray starts 0.31
            // further on with 19.69 metres left.
            for (int i = 0; i < 8 && left > 0f; i++)
            {
                // Casts on all layers and ignores triggers. A miss ends the trace with null.
                if (!Physics.Raycast(origin, direction, out RaycastHit hit, left, ~0, QueryTriggerInteraction.Ignore) || hit.collider == null) return null;
                bool own = hit.collider.GetComponentInParent<ItemGun>() == gun
                    || shooter != null && hit.collider.GetComponentInParent<PlayerAvatar>() == shooter;
                if (!own) { point = hit.point; return hit.collider; }
                float step = hit.distance + 0.01f;
                origin += direction * step;
                left -= step;
            }
            return null;
        }

        internal static Enemy EnemyOf(Collider collider)
        {
            // Tries, in order, the enemy's rigidbody link, an Enemy component, then the
            // EnemyParent's Enemy. Returns null if none of them applies.
            EnemyRigidbody body = collider.GetComponentInParent<EnemyRigidbody>();
            if (body != null && body.enemy != null) return body.enemy;
            Enemy enemy = collider.GetComponentInParent<Enemy>();
            if (enemy != null) return enemy;
            EnemyParent parent = collider.GetComponentInParent<EnemyParent>();
            return parent != null ? parent.Enemy : null;
        }

        /// <summary>
        /// Postfix, so it runs after the game's own shot has finished on each client.
        /// </summary>
        [HarmonyPatch(typeof(ItemGun), "ShootRPC")]
        private static class ShotHook
        {
            [HarmonyPostfix]
            private static void Postfix(ItemGun __instance) => __instance.GetComponent<GearGun>()?.Fired();
        }
    }

    // Dealt evenly in half-second ticks; a new bolt restarts it with half the undealt rest (PoisonTotal).
    internal sealed class PoisonDose : MonoBehaviour
    {
        /// <summary>
        /// Damage is added up continuously and dealt in whole points every half second.
        /// </summary>
        private const float TickSeconds = 0.5f;
        private Enemy _enemy;
        private float _left, _rate, _until, _carry, _nextTick;

        internal static void Apply(Enemy enemy, float seconds)
        {
            // Monsters without health, or already dead, are ignored.
            if (enemy == null || !enemy.HasHealth || enemy.Health == null || enemy.Health.dead) return;
            PoisonDose dose = enemy.GetComponent<PoisonDose>() ?? enemy.gameObject.AddComponent<PoisonDose>();
            dose._enemy = enemy;
            // The undealt rest is counted only while the dose is still running. A finished,
            // disabled dose contributes nothing.
            float total = UtilityGearRules.PoisonTotal(ModConfig.PoisonTotalDamage.Value, ModConfig.PoisonMaxHpPercent.Value,
                enemy.Health.health, dose.enabled ? dose._left + dose._carry : 0f);
            dose._left = total;
            dose._carry = 0f;
            // The rate is damage per second, and the duration is floored at 0.1 s to avoid
            // dividing by zero. For example, 100 damage over 15 s gives about 6.67 per second.
            dose._rate = total / Mathf.Max(0.1f, seconds);
            dose._until = Time.time + seconds;
            dose._nextTick = Time.time + TickSeconds;
            dose.enabled = true;
        }

        private void Update()
        {
            // Only the host deals poison damage.
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            if (_enemy == null || _enemy.Health.dead) { enabled = false; return; }
            // The last frame hands over whatever the per-frame rate left undealt.
            float dose = Time.time >= _until ? _left : Mathf.Min(_left, _rate * Time.deltaTime);
            _left -= dose;
            _carry += dose;
            // Waits for the next tick unless the dose is used up, in which case the remainder is
            // dealt at once.
            if (Time.time < _nextTick && _left > 0f) return;
            _nextTick = Time.time + TickSeconds;
            // Mid-run amounts are truncated and the fraction is kept in _carry. The final hit is
            // rounded. For example, a carry of 3.4 deals 3 and keeps 0.4, while a final 0.6 deals
            // 1.
            int damage = _left > 0f ? (int)_carry : Mathf.RoundToInt(_carry);
            _carry -= damage;
            if (damage > 0) _enemy.Health.Hurt(damage, Vector3.zero);
            if (_left <= 0f) { _carry = 0f; enabled = false; }
        }
    }

    // Only the net's position is held, so the monster can still turn and attack what is in reach.
    internal sealed class NetPin : MonoBehaviour
    {
        // Now and then a monster tears free early: its hold is cut to a random part, never lengthened.
        private const float TearChance = 0.2f;

        private Enemy _enemy;
        private float _until;
        private Vector3 _anchor;

        internal static void Apply(Enemy enemy, float seconds)
        {
            // Dead monsters and durations of zero or less are ignored.
            if (enemy == null || enemy.HasHealth && enemy.Health != null && enemy.Health.dead || seconds <= 0f) return;
            NetPin pin = enemy.GetComponent<NetPin>() ?? enemy.gameObject.AddComponent<NetPin>();
            pin._enemy = enemy;
            // The anchor is kept when an active net is renewed, so a second net does not move the
            // pin point.
            if (!pin.enabled || Time.time >= pin._until)
                pin._anchor = enemy.HasRigidbody && enemy.Rigidbody != null && enemy.Rigidbody.rb != null ? enemy.Rigidbody.rb.position : enemy.transform.position;
            // With a 20% chance, the hold becomes a random fraction of the duration. For example,
            // 5 s with a roll of 0.5 gives 2.5 s.
            pin._until = Time.time + (Random.value < TearChance ? seconds * Random.value : seconds);
            pin.enabled = true;
        }

        private void FixedUpdate()
        {
            // The expiry check runs on every client, before the host check, so the component
            // switches itself off everywhere.
            if (Time.time >= _until || _enemy == null || !_enemy.isActiveAndEnabled
                || _enemy.HasHealth && _enemy.Health != null && _enemy.Health.dead) { enabled = false; return; }
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            if (_enemy.HasNavMeshAgent && _enemy.NavMeshAgent != null) _enemy.NavMeshAgent.Stop(0.2f);
            Rigidbody body = _enemy.HasRigidbody && _enemy.Rigidbody != null ? _enemy.Rigidbody.rb : null;
            if (body == null || body.isKinematic) return;
            Vector3 pull = _anchor - body.position;
            // Only horizontal velocity is set: gain 8, capped at 3 m/s, towards the anchor. For
            // example, 0.2 m off gives 1.6 m/s. The vertical speed is left as it was.
            body.linearVelocity = new Vector3(Mathf.Clamp(pull.x * 8f, -3f, 3f), body.linearVelocity.y, Mathf.Clamp(pull.z * 8f, -3f, 3f));
        }
    }

    /// <summary>Sticky hit on loot: drags a liftable valuable towards the shooter for a moment.</summary>
    internal sealed class LootPull : MonoBehaviour
    {
        private PhysGrabObject _item;
        private PlayerAvatar _to;
        private float _until, _value = float.NaN;

        internal static void Apply(PhysGrabObject item, PlayerAvatar shooter)
        {
            // Rejects anything that is not a living, non-enemy valuable with a rigidbody of mass 4
            // or less.
            if (item == null || shooter == null || item.dead || item.rb == null || item.isEnemy
                || item.GetComponent<ValuableObject>() == null || item.rb.mass > GearGun.PullMassCap) return;
            LootPull pull = item.GetComponent<LootPull>() ?? item.gameObject.AddComponent<LootPull>();
            pull._item = item;
            pull._to = shooter;
            pull._until = Time.time + GearGun.PullSeconds;
            // NaN compares false with any value, so the first LateUpdate after Apply only records
            // a baseline.
            pull._value = float.NaN;
            pull.enabled = true;
        }

        // Pulled loot takes 80% less damage: most of a loss during the pull is given back.
        private void LateUpdate()
        {
            ValuableObject loot = GetComponent<ValuableObject>();
            // Only 20% of each loss is kept. For example, a drop from 1000 to 900 ends at 980.
            // This runs only while the pull is enabled, and without a host check.
            if (loot.dollarValueCurrent < _value) loot.dollarValueCurrent = _value - (_value - loot.dollarValueCurrent) * 0.2f;
            _value = loot.dollarValueCurrent;
        }

        private void FixedUpdate()
        {
            if (Time.time >= _until || _item == null || _item.dead || _item.rb == null || _to == null) { enabled = false; return; }
            // The target is one metre above the shooter's position.
            Vector3 delta = _to.transform.position + Vector3.up - _item.midPoint;
            // The pull ends early once the item is within 1.2 m of the target.
            if (delta.magnitude < 1.2f) { enabled = false; return; }
            // Speed is four times the distance, capped at 8 m/s.
            _item.rb.linearVelocity = Vector3.ClampMagnitude(delta * 4f, 8f);
        }
    }
}
