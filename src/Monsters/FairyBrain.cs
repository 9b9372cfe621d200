/*
 * Runs a small thief monster as a byte state machine on the host: Flit scans for loot, Approach
 * glides to it, Lift reaches for it, and Carry hauls it towards a drop point. The carry ends in
 * Giggle, or in Flee when a player grabs the item or watches closely. Flee, and being hurt or
 * grabbed, also lead back to Flit. HostTick owns _item and publishes its view id in Extra during
 * Lift and Carry. Tether reads that id on replicas so they can find the carried object. Every path
 * that loses the item goes through Release, which clears _item.
 */
using IncreaseHardMod.Audio;
using UnityEngine;

namespace IncreaseHardMod.Monsters;

/// <summary>
/// The Little One: a roamer that lifts one small free valuable, carries it a short way
/// through the level and sets it down giggling, or drops it and flees when caught.
/// </summary>
internal sealed class FairyBrain : MonsterBrain
{
    /// <summary>
    /// The state bytes are what the host sends to the other clients.
    /// </summary>
    private const byte Flit = 0;     // roaming, looking for a valuable
    private const byte Approach = 1; // gliding towards it
    private const byte Lift = 2;     // reaching down for it
    private const byte Carry = 3;    // moving off with it
    private const byte Giggle = 4;   // set it down
    private const byte Flee = 5;     // caught mid-theft

    /// <summary>
    /// The valuable being approached or held; assigned only in HostTick and cleared only by Release
    /// or the failure checks in HostTick.
    /// </summary>
    private PhysGrabObject _item;
    /// <summary>
    /// _tookAt is the item's midpoint when Carry began; _dropAt is the chosen destination.
    /// </summary>
    private Vector3 _tookAt, _dropAt;
    /// <summary>
    /// _nextTheft gates new scans, _scan limits FindLoot to once a second, _carried counts seconds
    /// in Carry, _itemAwayFor counts seconds the item spends over 2.5 m from its hold point, and
    /// _sparkleAt is the next ambient sparkle time.
    /// </summary>
    private float _nextTheft, _scan, _carried, _itemAwayFor, _sparkleAt;

    internal override MonsterPose Pose => State switch
    {
        Lift => MonsterPose.Prepare,
        Carry => MonsterPose.Hold,
        Giggle => MonsterPose.Special,
        Flee => MonsterPose.Flee,
        _ => MonsterPose.Move,
    };

    internal override MonsterAnim Anim => State switch
    {
        Lift => MonsterAnim.FairyLift,
        Carry => MonsterAnim.FairyCarry,
        Giggle => MonsterAnim.FairyGiggle,
        _ => MonsterAnim.None,
    };

    /// <summary>
    /// Gives the point a tether is drawn to, only during Lift and Carry.
    /// </summary>
    internal override bool Tether(out Vector3 point)
    {
        point = default;
        if (State != Lift && State != Carry) return false;
        if (_item != null) { point = _item.midPoint; return true; }
        // A replica has no reference of its own: it finds the carried object through the
        // view id the host publishes in Extra.
        if (IsHost || Extra < 1f) return false;
        // Extra is a float, so the id is rounded back to an int.
        var view = Photon.Pun.PhotonView.Find(Mathf.RoundToInt(Extra));
        if (view == null) return false;
        point = view.transform.position;
        return true;
    }

    /// <summary>
    /// Drops anything still held and waits 6 s before the first theft.
    /// </summary>
    protected override void OnSpawned()
    {
        Release(gently: false);
        _nextTheft = Time.time + 6f;
    }

    protected override void OnDied() => Release(gently: false);

    protected override void OnStunned()
    {
        // Flees only when a stun interrupts an actual theft.
        if (_item != null) { Release(gently: false); Announce(Flee); }
    }

    protected override void OnHurt() => Startle();

    protected override void OnGrabbed(PlayerAvatar player) => Startle();

    /// <summary>
    /// Shared reaction to being hurt or grabbed: drop the item, wait 7 s before the next theft and
    /// flee.
    /// </summary>
    private void Startle()
    {
        Release(gently: false);
        _nextTheft = Time.time + 7f;
        Announce(Flee);
    }

    protected override void PlayStateCue(byte state)
    {
        if (state == Approach)
        {
            MonsterAudio.Play(MonsterAudio.Cue.Sparkle, BodyPosition, 0.85f, 1f);
            MonsterAudio.Play(MonsterAudio.Cue.Giggle, BodyPosition, 0.35f, 1.15f);
        }
        else if (state == Lift)
            MonsterAudio.Play(MonsterAudio.Cue.Sparkle, BodyPosition, 1f, 1.25f);
        else if (state == Giggle)
            MonsterAudio.Play(MonsterAudio.Cue.Giggle, BodyPosition, 0.5f, 0.95f);
        else if (state == Carry)
            MonsterAudio.Play(MonsterAudio.Cue.Giggle, BodyPosition, 0.45f, 1.1f);
        else if (state == Flee)
        {
            MonsterAudio.Play(MonsterAudio.Cue.Chime, BodyPosition, 0.8f, 1.3f);
            MonsterAudio.Play(MonsterAudio.Cue.FairyFlight, BodyPosition, 0.8f, 1.4f);
        }
    }

    protected override void Update()
    {
        base.Update();
        // Outside Approach and Carry, or when dead, the timer is kept 1.6 s ahead, so the first
        // sparkle comes 1.6 s after entering either state.
        if (State != Approach && State != Carry || Dead) { _sparkleAt = Time.time + 1.6f; return; }
        if (Time.time < _sparkleAt) return;
        _sparkleAt = Time.time + (State == Carry ? 2f : 1.6f);
        MonsterAudio.Play(MonsterAudio.Cue.Sparkle, BodyPosition, State == Carry ? 0.4f : 0.5f, State == Carry ? 0.95f : 1.1f);
    }

    protected override void HostTick(float dt)
    {
        // Published only while lifting or carrying; otherwise it is 0, which Tether treats as no
        // item.
        Extra = _item != null && _item.photonView != null && (State == Lift || State == Carry)
            ? _item.photonView.ViewID
            : 0f;
        switch (State)
        {
            case Flit:
                Roam(2.6f);
                // Both the theft cooldown and the one-second scan throttle must have passed.
                if (Time.time >= _nextTheft && Time.time >= _scan)
                {
                    _scan = Time.time + 1f;
                    _item = FindLoot();
                    if (_item != null) Announce(Approach);
                }
                break;

            case Approach:
                // Gives up after 8 s of chasing, or once the item no longer qualifies as loot.
                if (!IsLoot(_item) || StateTime > 8f) { _item = null; SetState(Flit); return; }
                Move(_item.midPoint, 3.4f, 12f);
                if (Vector3.Distance(Flat(_item.midPoint), Flat(BodyPosition)) <= 1.1f)
                    Announce(Lift);
                break;

            case Lift:
                Halt();
                // Did someone snatch the valuable back while it was gliding/reaching?
                if (!IsLoot(_item)) { _item = null; SetState(Flit); return; }
                Face(_item.midPoint, 8f);
                // After a 0.8 s reach, the takeoff point and drop point are fixed once for the
                // whole carry.
                if (StateTime >= 0.8f)
                {
                    _tookAt = _item.midPoint;
                    _dropAt = PickDropPoint();
                    _carried = 0f;
                    _itemAwayFor = 0f;
                    Announce(Carry);
                }
                break;

            case Carry:
                // Losing the item mid-carry still costs the full 14 s cooldown.
                if (_item == null || _item.dead || _item.rb == null) { _item = null; _nextTheft = Time.time + 14f; SetState(Flit); return; }
                _carried += dt;
                bool grabbed = _item.playerGrabbing.Count > 0;
                PlayerAvatar watcher = NearestVisible(2.2f);
                float moved = Vector3.Distance(Flat(_item.midPoint), Flat(_tookAt));
                // The 1.5 s minimum stops an immediate arrival when the drop point lies close to
                // the start.
                bool arrived = Vector3.Distance(Flat(BodyPosition), Flat(_dropAt)) < 1.2f && _carried > 1.5f;
                if (MonsterRules.FairyDrops(_carried, moved, grabbed, watcher != null) || arrived)
                {
                    // Caught means grabbed or watched from within 2.2 m; a grabbed item is
                    // released without the gentle downward push, leaving its motion to the player.
                    bool caught = grabbed || watcher != null;
                    Release(gently: !grabbed);
                    _nextTheft = Time.time + 14f;
                    Announce(caught ? Flee : Giggle);
                    return;
                }
                Move(_dropAt, 3.2f, 12f);
                // The item hangs 0.55 m below the body.
                Hold(_item, BodyPosition + Vector3.down * 0.55f, dt);
                break;

            case Giggle:
                Halt();
                if (StateTime > 1.2f) SetState(Flit);
                break;

            case Flee:
                PlayerAvatar hunter = NearestVisible(10f);
                // Runs to a point 8 m away from the nearest visible player within 10 m; with none
                // visible, it roams faster. Either way it returns to Flit after 3 s.
                if (hunter != null) Move(AwayFrom(hunter.transform.position, 8f), 4.6f, 12f);
                else Roam(3.4f);
                if (StateTime > 3f) SetState(Flit);
                break;
        }
    }

    /// <summary>Holds the item: zero-gravity, indestructible and dragged towards a point below
    /// the body; if it stays far away for too long it is teleported to that point.</summary>
    private void Hold(PhysGrabObject item, Vector3 point, float dt)
    {
        // Both overrides get 0.3 and are renewed on every Carry tick, so they lapse soon after
        // Hold stops being called.
        item.OverrideZeroGravity(0.3f);
        item.OverrideIndestructible(0.3f);
        Vector3 delta = point - item.midPoint;
        // Velocity is proportional to the offset and capped at 10: a 0.5 m gap gives 6 m/s, while
        // a 1 m gap gives 12, clamped to 10.
        item.rb.linearVelocity = Vector3.ClampMagnitude(delta * 12f, 10f);
        item.rb.angularVelocity *= 0.85f;
        // Only continuous time beyond 2.5 m counts; getting closer resets it, and after 1.5 s the
        // item is teleported.
        _itemAwayFor = delta.magnitude > 2.5f ? _itemAwayFor + dt : 0f;
        if (_itemAwayFor > 1.5f)
        {
            item.Teleport(point, item.transform.rotation);
            _itemAwayFor = 0f;
        }
    }

    private void Release(bool gently)
    {
        if (_item != null && _item.rb != null && !_item.dead)
        {
            // The longer 2 s indestructible window covers the fall after letting go.
            _item.OverrideIndestructible(2f);
            if (gently) _item.rb.linearVelocity = Vector3.down * 0.5f;
        }
        _item = null;
    }

    private PhysGrabObject FindLoot()
    {
        PhysGrabObject best = null;
        // Starting at the sphere radius means only items whose midpoint is under 14 m away can
        // win.
        float bestD = 14f;
        // Queries every layer; several colliders of one object yield the same distance, so repeats
        // don't change the result.
        foreach (Collider hit in Physics.OverlapSphere(BodyPosition, 14f, ~0, QueryTriggerInteraction.Ignore))
        {
            PhysGrabObject pgo = hit.GetComponentInParent<PhysGrabObject>();
            if (pgo == null || !IsLoot(pgo)) continue;
            float d = Vector3.Distance(pgo.midPoint, BodyPosition);
            if (d < bestD) { best = pgo; bestD = d; }
        }
        return best;
    }

    private static bool IsLoot(PhysGrabObject pgo)
    {
        if (pgo == null || pgo.dead || pgo.rb == null || pgo.isEnemy || pgo.isCart) return false;
        ValuableObject valuable = pgo.GetComponent<ValuableObject>();
        if (valuable == null || Patches.Effects.BiggerSoulDropsEffect.IsEnemyValuable(valuable)) return false;
        RoomVolumeCheck room = pgo.roomVolumeCheck;
        bool inCart = pgo.impactDetector != null && pgo.impactDetector.inCart;
        // Not held by a player, not banked, not in the truck, not in a cart.
        if (Gear.CustomCarts.InArmoredCart(pgo.impactDetector)) return false;
        return MonsterRules.FairyMayLift(pgo.rb.mass, pgo.playerGrabbing.Count > 0, inCart,
            room != null && room.inExtractionPoint, room != null && room.inTruck);
    }

    /// <summary>A point away from where it was taken - prefers a level point 8-22 m away,
    /// falls back to walking off in another direction.</summary>
    private Vector3 PickDropPoint()
    {
        // Used when no level point lies 8 to 22 m from the takeoff point.
        Vector3 fallback = AwayFrom(_tookAt, 10f);
        float best = float.MaxValue;
        var points = SemiFunc.LevelPointsGetAll();
        if (points == null) return fallback;
        foreach (var point in points)
        {
            if (point == null) continue;
            float d = Vector3.Distance(point.transform.position, _tookAt);
            if (d < 8f || d > 22f) continue;
            // A point at 13 m scores between 0 and 4, and one at 9 m scores between 4 and 8, so
            // nearer-to-13 points usually win but close ones can swap.
            float score = Mathf.Abs(d - 13f) + Random.value * 4f; // favour ~13 m, jitter ties
            if (score < best) { best = score; fallback = point.transform.position; }
        }
        return fallback;
    }
}
