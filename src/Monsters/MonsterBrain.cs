/*
 * Base class for the mod's custom monsters. Update runs on every client: it works out the body
 * position and the dead flag, and draws any tether. Only on the host does it then detect game
 * events by comparing this frame with the last, run HostTick and publish Extra. State changes go
 * through SetState or Announce, which apply them locally and send them to the other clients.
 * Receive applies them there, so the state byte and Extra always come from the host. The helpers
 * for moving, roaming, facing and finding players and escape points drive the NavMesh agent and
 * the transform for subclasses.
 */
using IncreaseHardMod.Networking;
using Photon.Pun;
using UnityEngine;

namespace IncreaseHardMod.Monsters;

/// <summary>Generic body posture for a brain's current state.</summary>
internal enum MonsterPose { Move, Prepare, Hold, Special, Flee }

/// <summary>A monster-specific clip played on top of the pose.</summary>
internal enum MonsterAnim { None, FairyLift, FairyCarry, FairyGiggle }

/// <summary>
/// Base of the mod's custom monsters. The host runs the behaviour in HostTick and owns the state
/// byte and Extra; clients get both through ModNetwork events and play the state cues themselves.
/// The game hooks (spawn, death, stun, hurt, grab) are found by watching the enemy each frame.
/// </summary>
internal abstract class MonsterBrain : MonoBehaviour
{
    /// <summary>
    /// Extra is sent at most once every 0.1 s. A roam target is replaced after 10 s even if it was
    /// never reached.
    /// </summary>
    private const float ExtraSendInterval = 0.1f, RoamRepick = 10f;

    private Enemy _enemy;
    /// <summary>
    /// _sentExtra starts as NaN, which equals nothing, so the first PublishExtra always sends.
    /// </summary>
    private float _stateSince, _extraSentAt, _sentExtra = float.NaN, _roamUntil;
    private Vector3? _roamTarget;
    private bool _wasSpawned, _wasDead, _wasStunned, _wasGrabbed;
    /// <summary>
    /// -1 means no earlier reading, which suppresses OnHurt on the first check.
    /// </summary>
    private int _lastHealth = -1;
    private LineRenderer _tether;

    protected byte State { get; private set; }
    /// <summary>
    /// Resets on every ApplyState, even when the state does not change.
    /// </summary>
    protected float StateTime => Time.time - _stateSince;
    protected float Extra { get; set; }
    protected bool IsHost => SemiFunc.IsMasterClientOrSingleplayer();
    protected bool Dead { get; private set; }
    protected Vector3 BodyPosition { get; private set; }

    internal virtual MonsterPose Pose => MonsterPose.Move;
    internal virtual MonsterAnim Anim => MonsterAnim.None;

    internal virtual bool Tether(out Vector3 point)
    {
        point = default;
        return false;
    }

    protected virtual void OnSpawned() { }
    protected virtual void OnDied() { }
    protected virtual void OnStunned() { }
    protected virtual void OnHurt() { }
    protected virtual void OnGrabbed(PlayerAvatar player) { }
    protected virtual void PlayStateCue(byte state) { }
    protected abstract void HostTick(float dt);

    // The brain sits on the Enemy object, whose PhotonView carries the sync.
    private Enemy Body => _enemy != null ? _enemy : _enemy = GetComponent<Enemy>();

    /// <summary>
    /// 0 when the body or its PhotonView is missing.
    /// </summary>
    private int ViewId => Body != null && Body.PhotonView != null ? Body.PhotonView.ViewID : 0;

    protected virtual void Update()
    {
        Enemy enemy = Body;
        BodyPosition = enemy == null ? transform.position
            : enemy.CenterTransform != null ? enemy.CenterTransform.position : enemy.transform.position;
        EnemyParent parent = enemy != null ? enemy.GetComponentInParent<EnemyParent>() : null;
        // A monster without an EnemyParent counts as spawned.
        bool spawned = parent == null || parent.Spawned;
        // A despawned monster counts as dead, so HostTick stops while it is despawned.
        Dead = enemy == null || !spawned || enemy.HasHealth && enemy.Health != null && enemy.Health.dead;
        // Drawn before the host check, so every client shows the tether.
        DrawTether();
        if (!IsHost) return;
        WatchHooks(enemy, spawned);
        if (Dead) return;
        HostTick(Time.deltaTime);
        PublishExtra();
    }

    private void WatchHooks(Enemy enemy, bool spawned)
    {
        if (enemy == null) return;
        // _wasSpawned starts false, so the first spawned frame fires OnSpawned. A respawn also
        // resets the death and health tracking.
        if (spawned && !_wasSpawned) { _wasDead = false; _lastHealth = -1; OnSpawned(); }
        _wasSpawned = spawned;
        // Fires only on the change into dead, including the change caused by despawning.
        if (Dead != _wasDead) { _wasDead = Dead; if (Dead) OnDied(); }
        if (Dead) return;
        bool stunned = enemy.IsStunned();
        if (stunned && !_wasStunned) OnStunned();
        _wasStunned = stunned;
        int health = enemy.HasHealth && enemy.Health != null ? enemy.Health.healthCurrent : -1;
        // Fires when health fell since the last frame. For example, 100 to 90 fires once. A rise
        // in health only updates the reading.
        if (_lastHealth >= 0 && health >= 0 && health < _lastHealth) OnHurt();
        _lastHealth = health;
        EnemyRigidbody body = enemy.HasRigidbody ? enemy.Rigidbody : null;
        PhysGrabObject grab = body != null ? body.physGrabObject : null;
        PlayerAvatar grabber = null;
        if (grab != null && grab.playerGrabbing != null)
            foreach (PhysGrabber g in grab.playerGrabbing)
                if (g != null && g.playerAvatar != null) { grabber = g.playerAvatar; break; }
        // The body's grabbed flag alone also counts, in which case OnGrabbed receives a null
        // player.
        bool grabbed = grabber != null || body != null && body.grabbed;
        if (grabbed && !_wasGrabbed) OnGrabbed(grabber);
        _wasGrabbed = grabbed;
    }

    /// <summary>A silent host-side change: clients get the new state without its cue.</summary>
    protected void SetState(byte state) => HostState(state, false);

    /// <summary>Host only: every client, the host included, switches state and plays the cue.</summary>
    protected void Announce(byte state) => HostState(state, true);

    private void HostState(byte state, bool cue)
    {
        if (!IsHost) return;
        ApplyState(state, cue);
        // Sent as [view id, state as int, cue, Extra], so clients get the Extra that goes with the
        // new state.
        ModNetwork.SendOthers(ModNetwork.BrainStateCode, new object[] { ViewId, (int)state, cue, Extra });
    }

    private void ApplyState(byte state, bool cue)
    {
        State = state;
        _stateSince = Time.time;
        if (cue) PlayStateCue(state);
    }

    private void PublishExtra()
    {
        // Sends only when the value has changed and the interval has passed. For example, changes
        // at 0.00 s and 0.05 s send the first at once and the second at 0.10 s or later, if it
        // still differs. The comparison is exact float equality.
        if (Extra == _sentExtra || Time.time < _extraSentAt + ExtraSendInterval) return;
        _sentExtra = Extra;
        _extraSentAt = Time.time;
        ModNetwork.SendOthers(ModNetwork.BrainExtraCode, new object[] { ViewId, Extra });
    }

    /// <summary>ModNetwork has already checked that the master sent it.</summary>
    internal static void Receive(bool stateEvent, object[] data)
    {
        // Both event kinds start with the view id as a boxed int.
        if (data == null || data.Length < 2 || data[0] is not int id) return;
        PhotonView view = PhotonView.Find(id);
        MonsterBrain brain = view != null ? view.GetComponent<MonsterBrain>() : null;
        // The host owns the state, so it never applies incoming values.
        if (brain == null || brain.IsHost) return;
        // An Extra-only event has the layout [id, extra].
        if (!stateEvent) { if (data[1] is float extra) brain.Extra = extra; return; }
        // A state event needs at least four items: id, state, cue and Extra.
        if (data.Length < 4 || data[1] is not int state || data[2] is not bool cue) return;
        if (data[3] is float extraNow) brain.Extra = extraNow;
        brain.ApplyState((byte)state, cue);
    }

    protected void Move(Vector3 target, float speed, float acceleration)
    {
        Enemy enemy = Body;
        if (enemy == null || !enemy.HasNavMeshAgent || enemy.NavMeshAgent == null) return;
        enemy.NavMeshAgent.SetDestination(target);
        enemy.NavMeshAgent.OverrideAgent(speed, acceleration, 0.2f);
    }

    /// <summary>Wanders between level points, picking a new one on arrival or after a while.</summary>
    protected void Roam(float speed)
    {
        // Picks again when there is no target, when the timer has run out, or within 1.5 m of the
        // target, measured horizontally.
        if (_roamTarget == null || Time.time > _roamUntil || Vector3.Distance(Flat(_roamTarget.Value), Flat(BodyPosition)) < 1.5f)
        {
            // Without level points, the monster falls back to a spot 6 m away in a random
            // horizontal direction.
            _roamTarget = RandomLevelPoint() ?? BodyPosition + Flat(Random.insideUnitSphere).normalized * 6f;
            _roamUntil = Time.time + RoamRepick;
        }
        Move(_roamTarget.Value, speed, 8f);
    }

    protected void Halt()
    {
        Enemy enemy = Body;
        if (enemy == null || !enemy.HasNavMeshAgent || enemy.NavMeshAgent == null) return;
        enemy.NavMeshAgent.Stop(0.2f);
        enemy.NavMeshAgent.ResetPath();
    }

    protected void Face(Vector3 point, float turnSpeed)
    {
        Transform body = Body != null ? Body.transform : transform;
        Vector3 to = Flat(point - body.position);
        if (to.sqrMagnitude < 0.0001f) return;
        // Blends the facing by turnSpeed × deltaTime, clamped to 1. For example, a speed of 5 at
        // 0.02 s covers 10% of the turn in that frame.
        Vector3 forward = Vector3.Lerp(Flat(body.forward).normalized, to.normalized, Mathf.Clamp01(turnSpeed * Time.deltaTime));
        if (forward.sqrMagnitude > 0.0001f) body.rotation = Quaternion.LookRotation(forward, Vector3.up);
    }

    protected static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

    /// <summary>The nearest living player within range whom the body can see.</summary>
    protected PlayerAvatar? NearestVisible(float range)
    {
        GameDirector director = GameDirector.instance;
        if (director == null || director.PlayerList == null) return null;
        PlayerAvatar best = null;
        // Players beyond range are skipped. Each closer visible player then tightens the limit.
        float bestDistance = range;
        foreach (PlayerAvatar player in director.PlayerList)
        {
            if (player == null || player.deadSet || player.isDisabled) continue;
            Vector3 eye = player.PlayerVisionTarget != null && player.PlayerVisionTarget.VisionTransform != null
                ? player.PlayerVisionTarget.VisionTransform.position : player.transform.position;
            Vector3 to = eye - BodyPosition;
            float distance = to.magnitude;
            if (distance > bestDistance) continue;
            // A vision-blocking hit that is neither the player nor this monster's own body hides
            // the player. At 0.01 m or less no ray is cast.
            if (distance > 0.01f && Physics.Raycast(BodyPosition, to / distance, out RaycastHit hit, distance,
                    SemiFunc.LayerMaskGetVisionObstruct(), QueryTriggerInteraction.Ignore)
                && hit.collider != null && hit.collider.GetComponentInParent<PlayerAvatar>() != player
                && !OwnBody(hit.collider)) continue;
            best = player;
            bestDistance = distance;
        }
        return best;
    }

    private bool OwnBody(Collider collider)
    {
        EnemyParent mine = Body != null ? Body.GetComponentInParent<EnemyParent>() : null;
        return mine != null && collider.GetComponentInParent<EnemyParent>() == mine;
    }

    /// <summary>
    /// A point about <paramref name="distance"/> away on the far side from <paramref name="from"/>:
    /// the level point closest to that spot that is farther from the threat than the body is.
    /// </summary>
    protected Vector3 AwayFrom(Vector3 from, float distance)
    {
        Vector3 away = Flat(BodyPosition - from);
        // Falls back to the body's forward direction when standing on the threat.
        if (away.sqrMagnitude < 0.0001f) away = Flat(Body != null ? Body.transform.forward : transform.forward);
        Vector3 goal = BodyPosition + away.normalized * distance;
        var points = SemiFunc.LevelPointsGetAll();
        if (points == null) return goal;
        float here = Vector3.Distance(BodyPosition, from), best = float.MaxValue;
        Vector3 pick = goal;
        foreach (LevelPoint point in points)
        {
            if (point == null) continue;
            Vector3 p = point.transform.position;
            // Only level points farther from the threat than the body is now are considered. Among
            // them, the one closest to the goal wins. If there are none, the goal itself is
            // returned.
            if (Vector3.Distance(p, from) <= here) continue;
            float score = Vector3.Distance(p, goal);
            if (score < best) { best = score; pick = p; }
        }
        return pick;
    }

    private static Vector3? RandomLevelPoint()
    {
        var points = SemiFunc.LevelPointsGetAll();
        if (points == null || points.Count == 0) return null;
        // The upper bound of the integer Random.Range is exclusive, so every index is valid.
        LevelPoint point = points[Random.Range(0, points.Count)];
        return point != null ? point.transform.position : null;
    }

    /// <summary>Every client draws the tether the subclass reports.</summary>
    private void DrawTether()
    {
        bool show = Tether(out Vector3 point) && !Dead;
        // Hidden rather than destroyed, so it can be reused.
        if (!show) { if (_tether != null) _tether.enabled = false; return; }
        if (_tether == null)
        {
            _tether = new GameObject("IHM Monster Tether", typeof(Visuals.Decoration)).AddComponent<LineRenderer>();
            // Parented to the brain so it goes away with it. Its points are in world space.
            _tether.transform.SetParent(transform, false);
            _tether.useWorldSpace = true;
            _tether.startWidth = 0.03f;
            _tether.endWidth = 0.015f;
            _tether.startColor = _tether.endColor = new Color(1f, 0.85f, 1f);
            _tether.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            _tether.positionCount = 2;
        }
        _tether.enabled = true;
        _tether.SetPosition(0, BodyPosition);
        _tether.SetPosition(1, point);
    }
}
