// Stand-in for the game's assembly (items), written from the mod's calls.
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class Item : ScriptableObject
{
    public string itemName;
    public string description;
    public string itemNameLocalized;
    public int maxAmount = 1;
    public int maxAmountInShop = 1;
    public bool maxPurchase;
    public int minPlayerCount;
    public Value value;
    public ColorPresets colorPreset;
    public PrefabRef prefab;
    public SemiFunc.itemType itemType;
    public SemiFunc.itemVolume itemVolume;
    public Quaternion spawnRotationOffset = Quaternion.identity;
}

// A price range in dollars; the shop shows it in thousands.
public class Value : ScriptableObject
{
    public float valueMin;
    public float valueMax;
}

public class ColorPresets : ScriptableObject
{
    public Color colorMain;
    public Color colorLight;
    public Color colorDark;
}

public class PrefabRef
{
    public GameObject Prefab { get; }

    public PrefabRef(GameObject prefab) => Prefab = prefab;
}

public class ItemAttributes : MonoBehaviour
{
    private static int _instances;

    public Item item;
    public Sprite icon;
    public string instanceName;
    public string itemName;
    public bool shopItem;
    public int value;
    public PhotonView photonView;

    void Awake()
    {
        photonView = GetComponent<PhotonView>();
        if (item != null) itemName = item.itemName;
    }

    void Start()
    {
        // Each spawned item is one entry in the run's item stats.
        if (item != null && string.IsNullOrEmpty(instanceName))
        {
            instanceName = item.name + "/" + ++_instances;
            if (StatsManager.instance != null) StatsManager.instance.item[instanceName] = item.name;
        }
        if (SemiFunc.RunIsShop())
        {
            shopItem = true;
            GetValue();
        }
    }

    // The host rolls the price (in thousands) and sends it to the others.
    public void GetValue()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer() || item == null || item.value == null) return;
        float dollars = Mathf.Lerp(item.value.valueMin, item.value.valueMax, UnityEngine.Random.value);
        value = Mathf.Max(1, Mathf.RoundToInt(dollars / 1000f));
        if (SemiFunc.IsMultiplayer() && photonView != null)
            photonView.RPC("GetValueRPC", RpcTarget.Others, value);
    }

    [PunRPC]
    public void GetValueRPC(int _value) => value = _value;
}

public class ItemBattery : MonoBehaviour
{
    public int batteryBars = 6;
    // Charge in percent.
    public float batteryLife = 100f;
}

public class ItemToggle : MonoBehaviour
{
    public bool toggleState;
    public int playerTogglePhotonID;
    public bool disabled;

    public void ToggleItem(bool toggle, int player = -1)
    {
        if (disabled) return;
        toggleState = toggle;
        if (player != -1) playerTogglePhotonID = player;
    }

    public void ToggleDisable(bool disable) => disabled = disable;
}

public class ItemGun : MonoBehaviour
{
    public int numberOfBullets = 1;
    public float gunRandomSpread;
    public float gunRange = 50f;
    public float gunRecoilForce = 1f;
    public float cameraShakeMultiplier = 1f;
    public float torqueMultiplier = 1f;
    public bool hasOneShot;
    public bool batteryDrainFullBar;
    public int batteryDrainFullBars = 1;
    public float batteryDrain = 10f;
    public GameObject bulletPrefab;
    public Transform gunMuzzle;
    public int muzzleFlashes;
    private bool _lastToggle;

    // Shots stop at walls, props, monsters and players.
    private static int ShotMask => SemiFunc.LayerMaskGetVisionObstruct() | LayerMask.GetMask("Enemy", "Player");

    // The gun fires when its toggle flips, as a use press does.
    void Update()
    {
        ItemToggle toggle = GetComponent<ItemToggle>();
        if (toggle == null || toggle.toggleState == _lastToggle) return;
        _lastToggle = toggle.toggleState;
        if (SemiFunc.IsMasterClientOrSingleplayer()) Shoot();
    }

    // True when it fired: the battery pays for the shot and every client runs ShootRPC.
    public bool Shoot()
    {
        ItemBattery battery = GetComponent<ItemBattery>();
        if (battery != null)
        {
            if (battery.batteryLife <= 0.01f) return false;
            if (hasOneShot && !batteryDrainFullBar) battery.batteryLife -= batteryDrain;
            else
            {
                int bars = hasOneShot ? Mathf.Max(1, batteryDrainFullBars) : 1;
                battery.batteryLife -= 100f * bars / Mathf.Max(1, battery.batteryBars);
            }
            battery.batteryLife = Mathf.Max(0f, battery.batteryLife);
        }
        PhotonView view = GetComponent<PhotonView>();
        if (SemiFunc.IsMultiplayer() && view != null) view.RPC("ShootRPC", RpcTarget.All);
        else ShootRPC(default);
        return true;
    }

    public void MuzzleFlash()
    {
        muzzleFlashes++;
    }

    // Each bullet flies along the muzzle to the first thing hit and spawns the bullet prefab there.
    [PunRPC]
    public void ShootRPC(PhotonMessageInfo _info = default)
    {
        MuzzleFlash();
        Transform muzzle = gunMuzzle != null ? gunMuzzle : transform;
        for (int i = 0; i < Mathf.Max(1, numberOfBullets); i++)
        {
            Vector3 direction = (muzzle.forward + UnityEngine.Random.insideUnitSphere * gunRandomSpread).normalized;
            Vector3 end = muzzle.position + direction * gunRange;
            if (Physics.Raycast(muzzle.position, direction, out RaycastHit hit, gunRange, ShotMask, QueryTriggerInteraction.Ignore))
                end = hit.point;
            if (bulletPrefab == null) continue;
            GameObject bullet = Object.Instantiate(bulletPrefab, end, Quaternion.LookRotation(direction));
            bullet.SetActive(true);
            Object.Destroy(bullet, 2f);
        }
        PhysGrabObject grab = GetComponent<PhysGrabObject>();
        if (grab != null && grab.rb != null) grab.rb.AddForce(-muzzle.forward * gunRecoilForce, ForceMode.Impulse);
    }
}

public class ItemGunRevolver : MonoBehaviour
{
}

public class ItemGunTranq : MonoBehaviour
{
}

/// <summary>
/// An empty class in this stub, so a melee item here has no swing or hit logic of its own; in the
/// game, melee weapons carry that behaviour.
/// </summary>
public class ItemMelee : MonoBehaviour
{
}

public class ItemHealthPack : MonoBehaviour
{
    public int healAmount = 25;
    public Sound soundUse = new Sound();
    public Sound soundReject = new Sound();
    public ItemToggle itemToggle;
    public bool used;
    public PhotonView photonView;
    public PhysGrabObject physGrabObject;
    public ItemAttributes itemAttributes;

    void Awake()
    {
        itemToggle = GetComponent<ItemToggle>();
        photonView = GetComponent<PhotonView>();
        physGrabObject = GetComponent<PhysGrabObject>();
        itemAttributes = GetComponent<ItemAttributes>();
    }

    // Host: a toggled pack heals its user, or is rejected when the user is at full health.
    public void Update()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer() || itemToggle == null || !itemToggle.toggleState || used) return;
        PlayerAvatar user = SemiFunc.PlayerAvatarGetFromPhotonID(itemToggle.playerTogglePhotonID);
        if (user == null) return;
        if (user.playerHealth.health >= user.playerHealth.maxHealth)
        {
            if (SemiFunc.IsMultiplayer()) photonView.RPC("RejectRPC", RpcTarget.All);
            else RejectRPC(default);
            itemToggle.ToggleItem(false);
            return;
        }
        user.playerHealth.Heal(healAmount);
        StatsManager.instance.ItemRemove(itemAttributes.instanceName);
        if (SemiFunc.IsMultiplayer()) photonView.RPC("UsedRPC", RpcTarget.All);
        else UsedRPC(default);
        itemToggle.ToggleDisable(true);
    }

    // The pack's glow; the stand-in has no light.
    public void LightLogic()
    {
    }

    [PunRPC]
    public void UsedRPC(PhotonMessageInfo _info = default)
    {
        used = true;
        soundUse?.Play(transform.position);
    }

    [PunRPC]
    public void RejectRPC(PhotonMessageInfo _info = default)
    {
        soundReject?.Play(transform.position);
    }
}

public class ItemGrenade : MonoBehaviour
{
    public UnityEvent onDetonate = new UnityEvent();
    public bool isActive;
    public PlayerAvatar activatorPlayerAvatar;
    public float tickTime = 3f;
    public float tickTimer;

    // Once armed, the fuse burns down and the grenade goes off.
    void Update()
    {
        if (!isActive) return;
        tickTimer += Time.deltaTime;
        if (tickTimer < tickTime) return;
        isActive = false;
        tickTimer = 0f;
        onDetonate?.Invoke();
    }
}

public class ItemOrb : MonoBehaviour
{
    public bool targetValuables;
    public bool targetNonValuables;
    public bool targetEnemies;
    public bool targetPlayers;
}

public class ItemDrone : MonoBehaviour
{
    public bool targetValuables;
    public bool targetNonValuables;
    public bool targetPlayers;
    public bool targetEnemies;
    public PlayerAvatar playerAvatarTarget;

    // A player drone switched on with charge holds on to the player who switched it on; off or empty, it lets go.
    void Update()
    {
        ItemToggle toggle = GetComponent<ItemToggle>();
        ItemBattery battery = GetComponent<ItemBattery>();
        bool on = targetPlayers && toggle != null && toggle.toggleState && (battery == null || battery.batteryLife > 0f);
        playerAvatarTarget = on ? SemiFunc.PlayerAvatarGetFromPhotonID(toggle.playerTogglePhotonID) : null;
    }
}

public class ItemVolume : MonoBehaviour
{
    public SemiFunc.itemVolume itemVolume;
    public SemiFunc.itemSecretShopType itemSecretShopType;
}

public class HurtCollider : MonoBehaviour
{
    public bool playerLogic = true;
    public bool playerKill;
    public int playerDamage = 10;
    public float playerHitForce;
    public float playerTumbleForce;
    public float playerTumbleTorque;
    public float playerTumbleTime;
    public float playerStunTime;
    public bool physLogic = true;
    public bool physDestroy;
    public bool physHingeDestroy;
    public float physHitForce;
    public float physHitTorque;
    public bool enemyLogic = true;
    public bool enemyKill;
    public bool enemyStun;
    public float enemyStunTime;
    public int enemyDamage = 10;
    public float enemyHitForce;
    public float enemyHitTorque;
    public Vector2 horizontalVerticalHitForce;
    public float hitRadius = 0.4f;
    public List<Enemy> enemiesHit = new List<Enemy>();
    public List<PlayerAvatar> playersHit = new List<PlayerAvatar>();

    private bool _started;

    // A swing shown again (or a hit box switched back on) hits again.
    void OnEnable()
    {
        if (!_started) return;
        enemiesHit.Clear();
        playersHit.Clear();
        Start();
    }

    // One hit on everything in reach when it appears (bullets, swings): its box if it has one, else the sphere.
    void Start()
    {
        _started = true;
        BoxCollider box = GetComponent<BoxCollider>();
        Collider[] reached = box != null
            ? Physics.OverlapBox(transform.TransformPoint(box.center), Vector3.Scale(box.size, transform.lossyScale) * 0.5f, transform.rotation)
            : Physics.OverlapSphere(transform.position, hitRadius);
        foreach (Collider c in reached)
        {
            EnemyRigidbody body = c.GetComponentInParent<EnemyRigidbody>();
            Enemy enemy = body != null ? body.enemy : null;
            if (enemyLogic && enemy != null && !enemiesHit.Contains(enemy))
            {
                enemiesHit.Add(enemy);
                if (enemy.HasHealth) enemy.Health.Hurt(enemyKill ? enemy.Health.healthCurrent : enemyDamage, transform.forward);
                if (enemyStun && enemy.HasStateStunned) enemy.StateStunned.Set(enemyStunTime);
                continue;
            }
            PlayerAvatar player = c.GetComponentInParent<PlayerAvatar>();
            if (playerLogic && player != null && !playersHit.Contains(player))
            {
                playersHit.Add(player);
                if (player.playerHealth != null) player.playerHealth.Hurt(playerKill ? player.playerHealth.health : playerDamage, false);
            }
        }
    }
}

[Serializable]
public class Sound
{
    public static readonly List<(Sound Sound, Vector3 Position)> Played = new List<(Sound, Vector3)>();

    public AudioClip[] Sounds = new AudioClip[0];
    public float Volume = 0.5f;
    public float Pitch = 1f;
    public float SpatialBlend = 1f;

    // A one-shot source at the position, removed once the clip is over.
    public AudioSource Play(Vector3 position, float volumeMultiplier = 1f, float falloffMultiplier = 1f, float offscreenVolumeMultiplier = 1f, float offscreenFalloffMultiplier = 1f)
    {
        Played.Add((this, position));
        var go = new GameObject("Sound");
        go.transform.position = position;
        AudioSource source = go.AddComponent<AudioSource>();
        AudioClip clip = Sounds != null && Sounds.Length > 0 ? Sounds[UnityEngine.Random.Range(0, Sounds.Length)] : null;
        source.clip = clip;
        source.volume = Volume * volumeMultiplier;
        source.pitch = Pitch;
        source.spatialBlend = SpatialBlend;
        Object.Destroy(go, clip != null ? clip.length + 0.1f : 0.1f);
        return source;
    }
}
