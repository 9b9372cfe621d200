/*
 * Builds an armoured cart item and keeps the value of loot carried in it. Build clones the first
 * cart-type shop item, scales its price and adds an ArmoredCart behaviour to the clone's source
 * object. Every enabled ArmoredCart joins the shared Live list. On the host, each one then
 * restores, every frame, any value drop of valuables whose position lies inside the cart's
 * collider bounds. InArmoredCart lets other code ask whether a given impact detector currently
 * sits inside any live cart.
 */
using System.Collections.Generic;
using IncreaseHardMod.Drones;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    /// <summary>The mod's custom carts: an armoured C.A.R.T. whose load keeps its value.</summary>
    internal static class CustomCarts
    {
        internal const string ArmoredAssetName = "Item Cart Armored";

        // Doubled for Clone's halving: 1.5 times the donor's price.
        internal static void Build() => Cart<ArmoredCart>(SemiFunc.itemType.cart, ArmoredAssetName, "Armored C.A.R.T.", 3f,
            new Color(0.45f, 0.5f, 0.55f), "A reinforced C.A.R.T.: loot resting inside it loses no value.");

        /// <summary>Clones the first cart of the type, with a T on it.</summary>
        internal static void Cart<T>(SemiFunc.itemType type, string asset, string name, float priceFactor, Color color, string description) where T : Component
        {
            // FindBase takes the first base item whose type matches. When no item matches, the
            // item is skipped with a warning and nothing is registered.
            Item donor = DroneItems.FindBase(it => it.itemType == type);
            if (donor == null)
            {
                Plugin.Log.LogWarning($"[Gear] No {type} found to clone; {name} disabled.");
                return;
            }
            // The factor scales both ends of the price range. For example, a donor range of 100 to
            // 200 with factor 3 passes 300 to 600 to Clone.
            var clone = GearItems.Clone(donor, asset, name, donor.value.valueMin * priceFactor, donor.value.valueMax * priceFactor, color, description, _ => false, false);
            clone.source.AddComponent<T>();
            GearItems.Register(clone.attr, asset);
        }

        internal static bool InArmoredCart(PhysGrabObjectImpactDetector? detector)
        {
            if (detector == null) return false;
            // A cart whose Box is null has no solid colliders and is passed over. A null detector
            // is never inside a cart.
            foreach (ArmoredCart cart in ArmoredCart.Live)
                if (cart.Box() is Bounds box && ArmoredCart.Inside(box, detector.transform.position)) return true;
            return false;
        }
    }

    /// <summary>Undoes any value loss of the loot inside the cart's bounds.</summary>
    internal sealed class ArmoredCart : MonoBehaviour
    {
        /// <summary>
        /// Shared by every cart. OnEnable adds a cart and OnDisable removes it, so only enabled
        /// carts are checked.
        /// </summary>
        internal static readonly List<ArmoredCart> Live = new List<ArmoredCart>();

        /// <summary>
        /// The last value seen for each valuable that was inside the bounds on the previous host
        /// frame.
        /// </summary>
        readonly Dictionary<ValuableObject, float> _kept = new Dictionary<ValuableObject, float>();

        void OnEnable() => Live.Add(this);
        void OnDisable() => Live.Remove(this);

        /// <summary>The cart's solid colliders together; null when it has none.</summary>
        internal Bounds? Box()
        {
            // Takes the union of the enabled, non-trigger colliders under the cart, so trigger
            // volumes do not widen the box.
            Bounds? box = null;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c == null || !c.enabled || c.isTrigger) continue;
                if (box == null) box = c.bounds;
                else { Bounds b = box.Value; b.Encapsulate(c.bounds); box = b; }
            }
            return box;
        }

        /// <summary>
        /// Inclusive on every face, so a point lying exactly on the boundary counts as inside.
        /// </summary>
        internal static bool Inside(Bounds box, Vector3 point)
        {
            Vector3 min = box.min, max = box.max;
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y
                && point.z >= min.z && point.z <= max.z;
        }

        void LateUpdate()
        {
            // Value changes are the host's; other peers get the synced result.
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            Bounds? box = Box();
            if (box == null) return;
            var inside = new HashSet<ValuableObject>();
            // The sphere's radius is the box's half-diagonal, so the sphere encloses the whole
            // box. For extents (1, 0.5, 2) the radius is about 2.29. Hits outside the box itself
            // are then dropped by Inside, which tests the valuable's transform position.
            foreach (Collider c in Physics.OverlapSphere(box.Value.center, box.Value.extents.magnitude))
            {
                ValuableObject v = c != null ? c.GetComponentInParent<ValuableObject>() : null;
                // A valuable with several colliders is returned several times. The inside set
                // makes sure it is handled only once per frame.
                if (v == null || inside.Contains(v) || !Inside(box.Value, v.transform.position)) continue;
                inside.Add(v);
                // Only drops are undone. A rise in value is accepted and becomes the new
                // remembered value on the next line.
                if (_kept.TryGetValue(v, out float kept) && v.dollarValueCurrent < kept) v.dollarValueCurrent = kept;
                _kept[v] = v.dollarValueCurrent;
            }
            // The keys are copied first because a dictionary cannot be changed while it is being
            // enumerated. A valuable that leaves the box is forgotten, so if it comes back it is
            // protected from its value at re-entry.
            foreach (ValuableObject v in new List<ValuableObject>(_kept.Keys))
                if (!inside.Contains(v)) _kept.Remove(v);
        }
    }
}
