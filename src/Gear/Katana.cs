using UnityEngine;

namespace IncreaseHardMod.Gear
{
    /// <summary>Turns the sword clone into the Katana: a precise 150-damage cut, a narrower strike, recovery between swings and faster wear.</summary>
    internal static class Katana
    {
        internal const int Damage = 150;
        // The blade's hit box keeps this share of the sword's width.
        const float Width = 0.6f;

        internal static void Configure(GameObject itemPrefab)
        {
            foreach (HurtCollider h in itemPrefab.GetComponentsInChildren<HurtCollider>(true))
            {
                h.enemyDamage = Damage;
                // A hit box on the item root is left its size, as scaling the root scales the whole sword.
                if (h.transform == itemPrefab.transform) continue;
                Vector3 scale = h.transform.localScale;
                h.transform.localScale = new Vector3(scale.x * Width, scale.y, scale.z);
            }
            itemPrefab.AddComponent<KatanaBlade>();
        }
    }

    // A swing is the melee HurtCollider switching on; one too soon after the last cuts nothing.
    internal sealed class KatanaBlade : MonoBehaviour
    {
        const float Recovery = 0.9f;
        // Battery percent taken per swing on top of the sword's own wear.
        const float WearPerSwing = 4f;

        HurtCollider[] _blades;
        ItemBattery _battery;
        float _ready;
        bool _wasSwinging;
        bool _counted;

        void Awake()
        {
            // Only child hit boxes are switched; switching the root off would hide the sword.
            _blades = System.Array.FindAll(GetComponentsInChildren<HurtCollider>(true), h => h.gameObject != gameObject);
            _battery = GetComponent<ItemBattery>();
        }

        void Update()
        {
            bool swinging = false;
            foreach (HurtCollider h in _blades)
                if (h != null && h.gameObject.activeSelf) swinging = true;
            if (swinging && !_wasSwinging && Time.time >= _ready)
            {
                _counted = true;
                _ready = Time.time + Recovery;
                if (_battery != null) _battery.batteryLife = Mathf.Max(0f, _battery.batteryLife - WearPerSwing);
            }
            if (!swinging) _counted = false;
            // Switching the components, not their objects, leaves the game's swing timing alone and
            // stops a hit however the game orders its updates.
            foreach (HurtCollider h in _blades)
                if (h != null) h.enabled = _counted || !swinging && Time.time >= _ready;
            _wasSwinging = swinging;
        }
    }
}
