// Stand-in for the game's assembly (enemies), written from the mod's calls.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Imitates the game's enemy classes with plain per-frame timers, straight-line walking on the
/// flat, a velocity chase toward a follow target and a 15 m raycast sight check. Each Enemy links
/// itself to the health, body, agent, stun and vision parts found under its parent when it wakes,
/// and the director spawns REPOLib-registered prefabs and sends nearby monsters to investigate a
/// point.
/// </summary>
public class EnemyParent : MonoBehaviour
{
    public bool Spawned;
    public Enemy Enemy;
    public string enemyName;

    void Awake()
    {
        if (Enemy == null) Enemy = GetComponentInChildren<Enemy>(true);
    }
}

public class Enemy : MonoBehaviour
{
    public PhotonView PhotonView;
    public Transform CenterTransform;
    public bool HasHealth;
    public EnemyHealth Health;
    public bool HasRigidbody;
    public EnemyRigidbody Rigidbody;
    public bool HasNavMeshAgent;
    public EnemyNavMeshAgent NavMeshAgent;
    public bool HasStateStunned;
    public EnemyStateStunned StateStunned;
    public EnemyVision Vision;
    public float FreezeTimer;
    public float StunTimer;

    void Awake()
    {
        // The parts sit on this object, its children, or its siblings under the EnemyParent.
        Transform root = transform.parent != null ? transform.parent : transform;
        PhotonView = GetComponent<PhotonView>();
        Health = root.GetComponentInChildren<EnemyHealth>(true);
        Rigidbody = root.GetComponentInChildren<EnemyRigidbody>(true);
        NavMeshAgent = root.GetComponentInChildren<EnemyNavMeshAgent>(true);
        StateStunned = root.GetComponentInChildren<EnemyStateStunned>(true);
        Vision = root.GetComponentInChildren<EnemyVision>(true);
        HasHealth = Health != null;
        HasRigidbody = Rigidbody != null;
        HasNavMeshAgent = NavMeshAgent != null;
        HasStateStunned = StateStunned != null;
        if (HasHealth) Health.enemy = this;
        if (HasRigidbody) Rigidbody.enemy = this;
        if (HasNavMeshAgent) NavMeshAgent.enemy = this;
        if (HasStateStunned) StateStunned.enemy = this;
        if (Vision != null) Vision.enemy = this;
        if (CenterTransform == null) CenterTransform = transform;
    }

    void Update()
    {
        if (FreezeTimer > 0f) FreezeTimer = Mathf.Max(0f, FreezeTimer - Time.deltaTime);
        if (StunTimer > 0f) StunTimer = Mathf.Max(0f, StunTimer - Time.deltaTime);
    }

    public bool IsStunned() => StunTimer > 0f;

    // The host freezes and tells the other clients.
    public void Freeze(float time)
    {
        if (SemiFunc.IsMultiplayer() && SemiFunc.IsMasterClientOrSingleplayer() && PhotonView != null)
            PhotonView.RPC("FreezeRPC", RpcTarget.Others, time);
        FreezeTimer = time;
    }

    [PunRPC]
    public void FreezeRPC(float time) => FreezeTimer = time;
}

public class EnemyHealth : MonoBehaviour
{
    public Enemy enemy;
    public bool dead;
    public int health = 100;
    public int healthCurrent = 100;
    public Transform meshParent;

    public void Hurt(int _damage, Vector3 _hurtDirection)
    {
        if (dead || _damage <= 0) return;
        healthCurrent = Mathf.Max(0, healthCurrent - _damage);
        if (healthCurrent == 0) Death();
    }

    // The game's plain death: the enemy leaves the level.
    public void Death()
    {
        dead = true;
        EnemyParent parent = GetComponentInParent<EnemyParent>();
        if (parent != null) parent.Spawned = false;
        gameObject.SetActive(false);
    }

    // The game's per-frame health logic; the stand-in has none, the mod hooks it.
    public void Update()
    {
    }
}

public class EnemyStateStunned : MonoBehaviour
{
    public Enemy enemy;

    public void Set(float time)
    {
        if (enemy != null) enemy.StunTimer = time;
    }
}

public class EnemyNavMeshAgent : MonoBehaviour
{
    public Enemy enemy;
    public Vector3 Destination;
    public bool HasPath;
    public float speed = 2f;
    public float stopTimer;
    public float overrideTimer;
    public float overrideSpeed;

    public void SetDestination(Vector3 position)
    {
        Destination = position;
        HasPath = true;
    }

    public void Stop(float time) => stopTimer = time;

    public void ResetPath() => HasPath = false;

    // The agent stays on the floor it walks (the stand-in's is flat): only x and z are taken.
    public void AgentMove(Vector3 position)
    {
        transform.position = new Vector3(position.x, transform.position.y, position.z);
        HasPath = false;
    }

    public void OverrideAgent(float speed, float acceleration, float time)
    {
        overrideSpeed = speed;
        overrideTimer = time;
    }

    // Walks straight at the destination on the flat (the stand-in has no navmesh).
    void Update()
    {
        float dt = Time.deltaTime;
        if (stopTimer > 0f) stopTimer -= dt;
        if (overrideTimer > 0f) overrideTimer -= dt;
        if (!HasPath || stopTimer > 0f) return;
        if (enemy != null && (enemy.IsStunned() || enemy.FreezeTimer > 0f)) return;
        Vector3 to = Destination - transform.position;
        to.y = 0f;
        float step = (overrideTimer > 0f ? overrideSpeed : speed) * dt;
        if (to.magnitude <= step) { transform.position += to; HasPath = false; return; }
        transform.position += to.normalized * step;
    }
}

public class EnemyRigidbody : MonoBehaviour
{
    public Enemy enemy;
    public Rigidbody rb;
    public PhysGrabObject physGrabObject;
    public Transform followTarget;
    public bool grabbed;
    public float followSpeed = 5f;
    public float overrideFollowTimer;
    public float overrideFollowSpeed;

    void Awake()
    {
        if (rb == null) rb = GetComponent<Rigidbody>();
        if (physGrabObject == null) physGrabObject = GetComponent<PhysGrabObject>();
    }

    public void OverrideFollowPosition(float time, float speed, float lerp = -1f)
    {
        overrideFollowTimer = time;
        overrideFollowSpeed = speed;
    }

    // The body chases its follow target (the enemy's transform) unless a player holds it.
    void FixedUpdate()
    {
        grabbed = physGrabObject != null && physGrabObject.playerGrabbing.Count > 0;
        if (overrideFollowTimer > 0f) overrideFollowTimer -= Time.fixedDeltaTime;
        if (rb == null || followTarget == null || grabbed) return;
        float speed = overrideFollowTimer > 0f ? overrideFollowSpeed : followSpeed;
        Vector3 to = followTarget.position - rb.position;
        rb.velocity = Vector3.ClampMagnitude(to / Mathf.Max(Time.fixedDeltaTime, 0.0001f), speed);
    }
}

public class EnemyVision : MonoBehaviour
{
    public Enemy enemy;
    public Transform VisionTransform;
    public Dictionary<PlayerAvatar, bool> VisionTriggered = new Dictionary<PlayerAvatar, bool>();

    // Looks for each player in range with a clear line, as the game's vision does.
    void Update()
    {
        if (VisionTransform == null || GameDirector.instance == null) return;
        if (enemy != null && (!enemy.isActiveAndEnabled || enemy.FreezeTimer > 0f)) return;
        Vector3 from = VisionTransform.position;
        foreach (PlayerAvatar player in GameDirector.instance.PlayerList.ToArray())
        {
            if (player == null || player.deadSet || player.isDisabled) continue;
            Vector3 to = player.PlayerVisionTarget.VisionTransform.position;
            float distance = Vector3.Distance(from, to);
            if (distance > 15f) continue;
            if (Physics.Raycast(from, (to - from).normalized, distance, SemiFunc.LayerMaskGetVisionObstruct(), QueryTriggerInteraction.Ignore))
                continue;
            VisionTrigger(player.photonView.ViewID, player, false, distance < 3f);
        }
    }

    public void VisionTrigger(int playerID, PlayerAvatar player, bool culled, bool playerNear)
    {
        if (player != null) VisionTriggered[player] = true;
    }
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();
    // The game's own enemies by difficulty; the host fills the first with a small one.
    public List<EnemySetup> enemiesDifficulty1 = new List<EnemySetup>();

    void Awake() => instance = this;

    // Monsters within the radius come to look.
    public void SetInvestigate(Vector3 position, float radius)
    {
        foreach (EnemyParent parent in enemiesSpawned)
        {
            Enemy enemy = parent != null && parent.Spawned ? parent.Enemy : null;
            if (enemy == null || !enemy.HasNavMeshAgent) continue;
            if (Vector3.Distance(enemy.transform.position, position) <= radius)
                enemy.NavMeshAgent.SetDestination(position);
        }
    }

    // Spawns every enemy registered through REPOLib at the point (host, on level build).
    public void SpawnRegistered(Vector3 position)
    {
        foreach (EnemySetup setup in REPOLib.Modules.Enemies.RegisteredEnemies)
            foreach (PrefabRef prefab in setup.spawnObjects)
            {
                GameObject go = Object.Instantiate(prefab.Prefab, position, Quaternion.identity);
                go.SetActive(true);
                EnemyParent parent = go.GetComponentInChildren<EnemyParent>(true);
                parent.Spawned = true;
                enemiesSpawned.Add(parent);
            }
    }
}

// The game's enemy spawn description, which REPOLib registers.
public class EnemySetup : ScriptableObject
{
    public List<PrefabRef> spawnObjects = new List<PrefabRef>();
}

public class EnemySnatcher : MonoBehaviour
{
    public PlayerAvatar playerTarget;
    public TongueTargetType tongueTargetType;
    public CommandState tongueCommandState;

    public enum TongueTargetType { None, Player, PhysGrabObject }
    public enum CommandState { None, Shoot, Retract }
}

public class EnemyFloater : MonoBehaviour
{
    public PlayerAvatar targetPlayer;
    public State currentState;

    public enum State { Spawn, Idle, Roam, Investigate, Notice, Grab, SwallowBite, SwallowFinish, Leave, Stun, Despawn }
}

// Marks a killed monster's soul orb.
public class EnemyValuable : MonoBehaviour
{
}
