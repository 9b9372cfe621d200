using UnityEngine;
using IncreaseHardMod.Drones;

namespace IncreaseHardMod.Gear
{
    /// <summary>The Flamethrower C.A.R.T.: a clone of the game's cart weapon that knows when it is pushed by its handle.</summary>
    internal static class FlameCartItem
    {
        internal const string AssetName = "Item Cart Flamethrower";

        internal static void Build()
        {
            Item donor = DroneItems.FindBase(it => it.itemType == SemiFunc.itemType.cart_weapon);
            if (donor == null)
            {
                Plugin.Log.LogWarning("[Gear] No cart weapon found to clone; Flamethrower C.A.R.T. disabled.");
                return;
            }
            // Doubled for Clone's halving, then 1.25 times the donor's price.
            var clone = GearItems.Clone(donor, AssetName, "Flamethrower C.A.R.T.", donor.value.valueMin * 2.5f,
                donor.value.valueMax * 2.5f, new Color(1f, 0.45f, 0.15f),
                "A C.A.R.T. with a flamethrower: push it by the handle and burn what is in front of it.", _ => false, false);
            clone.source.AddComponent<FlameCartHandle>();
            GearItems.Register(clone.attr, AssetName);
        }
    }

    /// <summary>Tells whether a grabber holds this cart by its push handle.</summary>
    internal sealed class FlameCartHandle : MonoBehaviour
    {
        // A grab point this close to the handle counts as holding it.
        const float Reach = 0.5f;

        PhysGrabObject _grab;
        Transform _handle;

        void Awake()
        {
            _grab = GetComponent<PhysGrabObject>();
            _handle = FindHandle(transform) ?? transform;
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
