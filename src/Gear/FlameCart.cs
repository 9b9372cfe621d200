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
