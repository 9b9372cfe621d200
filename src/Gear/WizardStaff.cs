/*
 * Fires a chain-lightning bolt for a gun whose GearGun kind is Lightning. GearGun calls Fire on
 * every client. Fire picks a first monster, from the line of fire or the aim cone, then keeps
 * jumping to the nearest unstruck living monster within range until the target limit is reached.
 * Each strike spawns an impact, and damage is dealt only on the host. The collected points are
 * drawn as a short-lived line.
 */
using System.Collections.Generic;
using IncreaseHardMod.Skills;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    // Chain lightning: every client draws the bolt, only the host deals the damage.
    internal sealed class WizardStaff : MonoBehaviour
    {
        /// <summary>
        /// The aim cone is in degrees. Each rank of the staff perk adds 15% damage.
        /// </summary>
        private const float BoltSeconds = 0.25f, AimCone = 35f, DamagePerRank = 0.15f;
        private static Material? _beam;

        /// <summary>The vanilla shockwave or bullet-line material; null falls back to a plain one.</summary>
        internal static void UseNativeBeam(Material? beamMaterial) => _beam = beamMaterial;

        // The bolt is the whole shot: the donor's bullet would hit the first monster a second time.
        private void Awake() => GetComponent<ItemGun>().bulletPrefab = null;

        /// <summary>
        /// Created on first use when UseNativeBeam never supplied a material. Once created, it is
        /// reused for every bolt.
        /// </summary>
        private static Material Beam => _beam ??= new Material(Shader.Find("Sprites/Default")) { name = "IHM Staff Bolt" };

        internal void Fire(ItemGun gun, PlayerAvatar shooter)
        {
            float range = ModConfig.StaffRange.Value;
            // A configured value below 1 is treated as 1.
            int maxTargets = Mathf.Max(1, ModConfig.StaffMaxTargets.Value);
            bool host = SemiFunc.IsMasterClientOrSingleplayer();
            // For example, 40 base damage at perk rank 2 gives 40 × 1.3 = 52.
            int damage = Mathf.RoundToInt(ModConfig.StaffDamage.Value * (1f + DamagePerRank * SkillEffects.Level(shooter, SkillCatalog.StaffDamage)));
            Transform muzzle = gun.gunMuzzle != null ? gun.gunMuzzle : gun.transform;
            List<Vector3> points = new List<Vector3> { muzzle.position };
            HashSet<Enemy> struck = new HashSet<Enemy>();

            // The first target is the monster in the line of fire, otherwise the nearest one inside
            // a narrow cone ahead.
            Collider aimed = GearGun.Trace(gun, shooter, range, out _);
            Enemy next = aimed != null ? GearGun.EnemyOf(aimed) : null;
            // A monster in the line of fire that is already dead is ignored, so the cone search
            // can pick another.
            if (next != null && !Alive(next)) next = null;
            next ??= Nearest(muzzle.position, range, struck, muzzle.forward);
            while (next != null && struck.Count < maxTargets)
            {
                struck.Add(next);
                Vector3 at = Center(next);
                points.Add(at);
                // The hit direction runs from the previous point in the chain to this monster.
                if (host) next.Health.Hurt(damage, (at - points[points.Count - 2]).normalized);
                LightningImpact.Spawn(at, Beam);
                // Later jumps are measured from the struck monster, with no cone, and skip every
                // monster already struck.
                next = Nearest(at, range, struck, null);
            }
            // A shot that strikes nothing still draws a straight line of full range from the
            // muzzle.
            if (points.Count == 1) points.Add(muzzle.position + muzzle.forward * range);
            DrawBolt(points);
        }

        private static bool Alive(Enemy enemy)
            => enemy != null && enemy.isActiveAndEnabled && enemy.HasHealth && enemy.Health != null && !enemy.Health.dead;

        private static Vector3 Center(Enemy enemy) => enemy.CenterTransform != null ? enemy.CenterTransform.position : enemy.transform.position;

        /// <summary>The nearest living, unhit monster within range; with a direction, only inside the aim cone.</summary>
        private static Enemy Nearest(Vector3 from, float range, HashSet<Enemy> struck, Vector3? ahead)
        {
            EnemyDirector director = EnemyDirector.instance;
            if (director == null || director.enemiesSpawned == null) return null;
            Enemy best = null;
            // Starting at range excludes farther monsters. On equal distances, the first one found
            // is kept.
            float bestDistance = range;
            foreach (EnemyParent parent in director.enemiesSpawned)
            {
                Enemy enemy = parent != null && parent.Spawned ? parent.Enemy : null;
                if (!Alive(enemy) || struck.Contains(enemy)) continue;
                Vector3 to = Center(enemy) - from;
                float distance = to.magnitude;
                if (distance > bestDistance) continue;
                if (ahead.HasValue && Vector3.Angle(ahead.Value, to) > AimCone) continue;
                best = enemy;
                bestDistance = distance;
            }
            return best;
        }

        private static void DrawBolt(List<Vector3> points)
        {
            // Each bolt is its own object and is destroyed after BoltSeconds.
            LineRenderer line = new GameObject("IHM Staff Bolt", typeof(Visuals.Decoration)).AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.sharedMaterial = Beam;
            line.startWidth = 0.08f;
            line.endWidth = 0.04f;
            line.startColor = line.endColor = new Color(0.55f, 0.75f, 1f);
            line.positionCount = points.Count;
            for (int i = 0; i < points.Count; i++) line.SetPosition(i, points[i]);
            Destroy(line.gameObject, BoltSeconds);
        }
    }
}
