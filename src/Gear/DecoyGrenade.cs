using System.Collections;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    /// <summary>When its grenade goes off, it calls nearby monsters to itself for a few seconds, then the item is removed.</summary>
    internal sealed class DecoyGrenade : MonoBehaviour
    {
        const float LureSeconds = 6f;
        const float LureRadius = 15f;
        const float Interval = 0.5f;

        void Start()
        {
            ItemGrenade grenade = GetComponent<ItemGrenade>();
            // Replaces the stripped stun grenade's listeners with the lure alone.
            grenade.onDetonate = new UnityEngine.Events.UnityEvent();
            grenade.onDetonate.AddListener(() =>
            {
                // Monsters and items are the host's to steer and remove.
                if (SemiFunc.IsMasterClientOrSingleplayer()) StartCoroutine(Lure());
            });
        }

        IEnumerator Lure()
        {
            for (float t = 0f; t < LureSeconds; t += Interval)
            {
                if (EnemyDirector.instance != null) EnemyDirector.instance.SetInvestigate(transform.position, LureRadius);
                yield return new WaitForSeconds(Interval);
            }
            Remove(gameObject);
        }

        /// <summary>The host removes a spent grenade.</summary>
        internal static void Remove(GameObject item)
        {
            ItemAttributes attributes = item.GetComponent<ItemAttributes>();
            // Taken out of the stats first, so the spent grenade does not come back in the saved inventory.
            if (attributes != null && !string.IsNullOrEmpty(attributes.instanceName) && StatsManager.instance != null)
                StatsManager.instance.ItemRemove(attributes.instanceName);
            PhysGrabObject grab = item.GetComponent<PhysGrabObject>();
            if (grab != null) grab.DestroyPhysGrabObject();
            else Destroy(item);
        }
    }
}
