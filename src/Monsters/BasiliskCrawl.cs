using UnityEngine;

namespace IncreaseHardMod.Monsters;

/// <summary>
/// Short-body crawl through low passages. After checking the whole rigidbody box along the route,
/// the floor under it and a ceiling overhead, it borrows only the rigidbody's follow target,
/// pointing it at a short-lived waypoint towards the goal.
/// </summary>
internal sealed class BasiliskCrawl : MonoBehaviour
{
    private Enemy _enemy;
    private Transform _original;
    private Transform _waypoint;
    private float _until;

    internal static bool TryMove(Enemy enemy, Vector3 destination, float speed)
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer() || !enemy.HasRigidbody ||
            enemy.Rigidbody.rb == null)
            return false;

        // Only one crawl component is kept per enemy; repeat calls reuse it, so the remembered
        // original follow target survives between calls.
        BasiliskCrawl crawl = enemy.GetComponent<BasiliskCrawl>() ??
            enemy.gameObject.AddComponent<BasiliskCrawl>();
        crawl._enemy = enemy;
        return crawl.Route(destination, speed);
    }

    private bool Route(Vector3 goal, float speed)
    {
        EnemyRigidbody body = _enemy.Rigidbody;
        // The tiny seed box at the centre of mass means an enemy with no enabled solid collider
        // still gets a non-empty box to cast.
        Bounds box = new Bounds(body.rb.worldCenterOfMass, Vector3.one * 0.01f);
        foreach (Collider c in body.GetComponentsInChildren<Collider>())
            if (c.enabled && !c.isTrigger) box.Encapsulate(c.bounds);

        // Only horizontal distance counts; the route is capped at 4 m and anything under 0.15 m
        // releases instead of steering.
        Vector3 to = goal - box.center;
        to.y = 0f;
        float distance = Mathf.Min(to.magnitude, 4f);
        if (distance < 0.15f) { Release(); return false; }

        // The whole body box must clear the route. This is intentionally not a centre-point test.
        LayerMask mask = SemiFunc.LayerMaskGetVisionObstruct();
        Vector3 direction = to.normalized;

        // The extra 0.015 m margin on every side makes a passage that exactly fits the body count
        // as blocked.
        if (Physics.BoxCast(box.center, box.extents + Vector3.one * 0.015f, direction,
                out _, Quaternion.identity, distance, mask, QueryTriggerInteraction.Ignore))
        {
            Release();
            return false;
        }

        bool overhead = false;
        float floor = box.min.y;
        // The floor is sampled every 0.2 m and once past the end. Each sample must be walkable
        // (normal.y of at least 0.7) and within 0.15 m of the previous one, so steps and gaps
        // abort the crawl.
        for (float d = 0f; d <= distance + 0.1f; d += 0.2f)
        {
            Vector3 centre = box.center + direction * Mathf.Min(d, distance);
            if (!Physics.Raycast(
                    new Vector3(centre.x, floor + 0.18f, centre.z),
                    Vector3.down, out RaycastHit hit, 0.35f, mask,
                    QueryTriggerInteraction.Ignore) ||
                hit.normal.y < 0.7f || Mathf.Abs(hit.point.y - floor) > 0.15f)
            {
                Release();
                return false;
            }
            floor = hit.point.y;
            // The route qualifies as a low passage only if some sample hits a ceiling within 1.4 m
            // above the box top; open floor is left to normal movement.
            overhead |= Physics.Raycast(centre + Vector3.up * box.extents.y,
                Vector3.up, 1.4f, mask, QueryTriggerInteraction.Ignore);
        }

        if (!overhead) { Release(); return false; }

        // The original target is captured whenever the waypoint is not already followed, so a
        // later call never records the waypoint itself and a new crawl keeps the current target.
        if (_waypoint == null)
            _waypoint = new GameObject("Basilisk low passage target").transform;
        if (body.followTarget != _waypoint)
            _original = body.followTarget;
        // The waypoint sits at most 0.6 m ahead, which keeps each steer short and re-checked on
        // the next call.
        _waypoint.position = box.center + direction * Mathf.Min(distance, 0.6f);
        _waypoint.rotation = Quaternion.LookRotation(direction);
        body.followTarget = _waypoint;
        body.OverrideFollowPosition(0.15f, speed, 20f);
        _enemy.NavMeshAgent?.Stop(0.15f);
        // The override lasts 0.15 s. LateUpdate hands control back unless TryMove is called again
        // before then.
        _until = Time.time + 0.15f;
        return true;
    }

    private void LateUpdate()
    {
        if (Time.time >= _until || _enemy == null || _enemy.IsStunned() ||
            _enemy.FreezeTimer > 0f || (_enemy.HasRigidbody && _enemy.Rigidbody.grabbed))
            Release();
    }

    private void Release()
    {
        // Restoring happens only while the waypoint is still the follow target, so a target set by
        // other code in the meantime is not overwritten.
        if (_enemy != null && _waypoint != null && _enemy.Rigidbody.followTarget == _waypoint)
        {
            _enemy.Rigidbody.followTarget = _original;
            if (_enemy.HasNavMeshAgent)
                _enemy.NavMeshAgent.AgentMove(_enemy.Rigidbody.rb.position);
        }
    }

    private void OnDisable() => Release();
    private void OnDestroy()
    {
        Release();
        // The waypoint is a separate scene object, so it has to be destroyed explicitly along with
        // the component.
        if (_waypoint != null) Object.Destroy(_waypoint.gameObject);
    }
}
