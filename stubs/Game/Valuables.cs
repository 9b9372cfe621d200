// Stand-in for the game's assembly (grabbable objects and loot), written from the mod's calls.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class PhysGrabObject : MonoBehaviour
{
    public List<PhysGrabber> playerGrabbing = new List<PhysGrabber>();
    public Rigidbody rb;
    public Vector3 midPoint;
    public PhotonView photonView;
    public bool dead;
    public bool isEnemy;
    public bool isCart;
    public RoomVolumeCheck roomVolumeCheck;
    public PhysGrabObjectImpactDetector impactDetector;
    public float overrideZeroGravityTimer;
    public float overrideIndestructibleTimer;
    public float grabDisableTimer;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        photonView = GetComponent<PhotonView>();
        roomVolumeCheck = GetComponent<RoomVolumeCheck>();
        impactDetector = GetComponent<PhysGrabObjectImpactDetector>();
        midPoint = transform.position;
    }

    void Update()
    {
        midPoint = rb != null ? rb.worldCenterOfMass : transform.position;
    }

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        if (overrideZeroGravityTimer > 0f && (overrideZeroGravityTimer -= dt) <= 0f && rb != null) rb.useGravity = true;
        if (overrideIndestructibleTimer > 0f) overrideIndestructibleTimer -= dt;
        if (grabDisableTimer > 0f) grabDisableTimer -= dt;
    }

    public void OverrideZeroGravity(float time = 0.1f)
    {
        overrideZeroGravityTimer = time;
        if (rb != null) rb.useGravity = false;
    }

    public void OverrideIndestructible(float time = 0.1f) => overrideIndestructibleTimer = time;

    // Nobody can hold it for a while: current holders let go.
    public void OverrideGrabDisable(float time)
    {
        grabDisableTimer = time;
        foreach (PhysGrabber grabber in playerGrabbing)
        {
            if (grabber == null) continue;
            grabber.grabbed = false;
            grabber.grabbedPhysGrabObject = null;
        }
        playerGrabbing.Clear();
    }

    public void Teleport(Vector3 position, Quaternion rotation)
    {
        transform.SetPositionAndRotation(position, rotation);
        if (rb == null) return;
        rb.position = position;
        rb.rotation = rotation;
        rb.velocity = Vector3.zero;
    }

    public void DestroyPhysGrabObject()
    {
        dead = true;
        Object.Destroy(gameObject);
    }
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public bool inCart;
    public float breakSpeed = 4f;

    // Loot resting in a C.A.R.T.'s tub, or on loot that is, is in the cart.
    void Update()
    {
        PhysGrabObject below = Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 0.5f,
            Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore) ? hit.collider.GetComponentInParent<PhysGrabObject>() : null;
        inCart = below != null && (below.isCart || (below.impactDetector != null && below.impactDetector.inCart));
    }

    // A hard knock breaks a valuable: it loses a share of its value.
    void OnCollisionEnter(Collision collision)
    {
        float speed = collision.relativeVelocity.magnitude;
        if (speed >= breakSpeed) Break(speed * 0.01f);
    }

    public void Break(float share)
    {
        PhysGrabObject grab = GetComponent<PhysGrabObject>();
        ValuableObject valuable = GetComponent<ValuableObject>();
        if (valuable == null || (grab != null && grab.overrideIndestructibleTimer > 0f)) return;
        valuable.dollarValueCurrent = Mathf.Max(0f, valuable.dollarValueCurrent - valuable.dollarValueOriginal * Mathf.Clamp01(share));
    }
}

public class RoomVolumeCheck : MonoBehaviour
{
    public bool inExtractionPoint;
    public bool inTruck;
}

public class ValuableObject : MonoBehaviour
{
    public float dollarValueOriginal;
    public float dollarValueCurrent;
}
