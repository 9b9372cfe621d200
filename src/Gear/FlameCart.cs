using IncreaseHardMod.Skills;
using IncreaseHardMod.Visuals;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    /// <summary>The Flamethrower C.A.R.T.: a clone of the game's cart weapon that knows when it is pushed by its handle.</summary>
    internal static class FlameCartItem
    {
        internal const string AssetName = "Item Cart Flamethrower";

        // Doubled for Clone's halving: 1.25 times the donor's price.
        internal static void Build() => CustomCarts.Cart<FlameCartHandle>(SemiFunc.itemType.cart_weapon, AssetName, "Flamethrower C.A.R.T.", 2.5f,
            new Color(1f, 0.45f, 0.15f), "A C.A.R.T. with a flamethrower: push it by the handle and burn what is in front of it.");
    }

    /// <summary>Tells whether a grabber holds this cart by its push handle; while one does and the battery has charge, the cart breathes fire ahead.</summary>
    internal sealed class FlameCartHandle : MonoBehaviour
    {
        // A grab point this close to the handle counts as holding it.
        const float Reach = 0.5f;
        // The flame leaves the front wall (the handle is at the back, -z) and reaches a short cone ahead.
        const float FlameRange = 3f, FlameCone = 30f;
        // Whole ticks so the integer Hurt adds up: 4 damage, +1 per FlameCartDamage rank, and 1% charge every 0.2 s.
        const float TickSeconds = 0.2f, TickDrain = 1f;
        const int TickDamage = 4;
        static readonly Vector3 Nozzle = new Vector3(0f, 0.6f, 0.7f);

        PhysGrabObject _grab;
        Transform _handle;
        ItemBattery _battery;
        ParticleSystem _flame;
        float _nextTick;

        void Awake()
        {
            _grab = GetComponent<PhysGrabObject>();
            _handle = FindHandle(transform) ?? transform;
            _battery = GetComponent<ItemBattery>();
            _flame = Flame(transform);
        }

        // Every client shows the flame; the host deals the damage and drains the charge.
        void Update()
        {
            PlayerAvatar? pusher = null;
            if (GameDirector.instance != null)
                foreach (PlayerAvatar player in GameDirector.instance.PlayerList)
                    if (player != null && IsPushing(player.physGrabber)) pusher = player;
            bool burning = pusher != null && _battery != null && _battery.batteryLife > 0f;
            if (burning) _flame.Play();
            else _flame.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            if (!burning || Time.time < _nextTick || !SemiFunc.IsMasterClientOrSingleplayer() || EnemyDirector.instance == null) return;
            _nextTick = Time.time + TickSeconds;
            _battery.batteryLife = Mathf.Max(0f, _battery.batteryLife - TickDrain);
            int damage = TickDamage + SkillEffects.Level(pusher, SkillCatalog.FlameCartDamage);
            Vector3 from = _flame.transform.position;
            foreach (EnemyParent parent in EnemyDirector.instance.enemiesSpawned.ToArray())
            {
                Enemy enemy = parent != null && parent.Spawned ? parent.Enemy : null;
                if (enemy == null || !enemy.isActiveAndEnabled || !enemy.HasHealth || enemy.Health == null || enemy.Health.dead) continue;
                Vector3 to = (enemy.CenterTransform != null ? enemy.CenterTransform.position : enemy.transform.position) - from;
                if (to.magnitude <= FlameRange && Vector3.Angle(transform.forward, to) <= FlameCone) enemy.Health.Hurt(damage, to.normalized);
            }
        }

        static ParticleSystem Flame(Transform cart)
        {
            var go = new GameObject("IHM Flame", typeof(Decoration));
            go.transform.SetParent(cart, false);
            go.transform.localPosition = Nozzle;
            // Its default cone points along the cart's +z, ahead; Update starts and stops it.
            var flame = go.AddComponent<ParticleSystem>();
            var main = flame.main;
            main.startLifetime = 0.4f;
            main.startSpeed = FlameRange / 0.4f;
            main.startColor = new Color(1f, 0.5f, 0.1f, 0.9f);
            var emission = flame.emission;
            emission.rateOverTime = 80f;
            go.GetComponent<ParticleSystemRenderer>().sharedMaterial = GlowTextures.Sprite(GlowTextures.Soft, "IHM Flame", 3100);
            return flame;
        }

        internal bool IsPushing(PhysGrabber grabber)
        {
            if (grabber == null || !grabber.grabbed || grabber.physGrabPoint == null) return false;
            if (_grab == null || grabber.grabbedPhysGrabObject != _grab) return false;
            return Vector3.Distance(grabber.physGrabPoint.position, _handle.position) <= Reach;
        }

        /// <summary>The first descendant whose name mentions a handle.</summary>
        static Transform? FindHandle(Transform root)
        {
            foreach (Transform child in root)
            {
                if (child.name.IndexOf("handle", System.StringComparison.OrdinalIgnoreCase) >= 0) return child;
                Transform? deeper = FindHandle(child);
                if (deeper != null) return deeper;
            }
            return null;
        }
    }
}
