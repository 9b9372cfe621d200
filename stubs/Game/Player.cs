// Stand-in for the game's assembly (players), written from the mod's calls.
using Photon.Pun;
using UnityEngine;

public class PlayerAvatar : MonoBehaviour
{
    // The local player.
    public static PlayerAvatar instance;

    public bool isLocal;
    public bool deadSet;
    public bool isDisabled;
    public bool isTumbling;
    public bool isCrawling;
    public bool spectating;
    public bool isCrouching;
    public string playerName = "Player";
    public string steamID = "";
    public PhysGrabber physGrabber;
    public PhotonView photonView;
    public PlayerTumble tumble;
    public PlayerVisionTarget PlayerVisionTarget;
    public PlayerHealth playerHealth;

    public void PlayerDeath(int enemyIndex)
    {
        deadSet = true;
    }
}

public class PlayerHealth : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public int health = 100;
    public int maxHealth = 100;

    public void Hurt(int damage, bool savingGrace, int enemyIndex = -1)
    {
        if (damage <= 0 || health <= 0 || (playerAvatar != null && playerAvatar.deadSet)) return;
        health = Mathf.Max(0, health - damage);
        if (health == 0 && playerAvatar != null) playerAvatar.PlayerDeath(enemyIndex);
    }

    public void Heal(int healAmount)
    {
        health = Mathf.Min(maxHealth, health + healAmount);
    }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;

    public PlayerAvatar playerAvatarScript;
    public Rigidbody rb;
    public bool JumpImpulse;
    public float JumpInputBuffer;
    public Vector3 VelocityImpulse;
    public float overrideSpeedMultiplier = 1f;
    public float overrideSpeedTimer;
    public float EnergyStart = 40f;
    public float EnergyCurrent = 40f;

    public void ForceImpulse(Vector3 force)
    {
        if (rb != null) rb.velocity += force;
    }

    public void OverrideSpeed(float _speedMulti, float _time, float _third)
    {
        overrideSpeedMultiplier = _speedMulti;
        overrideSpeedTimer = _time;
    }

    public void OverrideJumpCooldown(float _cooldown)
    {
    }

    void Update()
    {
        if (overrideSpeedTimer > 0f && (overrideSpeedTimer -= Time.deltaTime) <= 0f) overrideSpeedMultiplier = 1f;
    }
}

public class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public bool grabbed;
    public PhysGrabObject grabbedPhysGrabObject;
    public Transform physGrabPoint;
}

/// <summary>
/// An empty class in this stub; in the game, the tumble component carries a tumbling player's
/// physics.
/// </summary>
public class PlayerTumble : MonoBehaviour
{
}

public class PlayerVisionTarget : MonoBehaviour
{
    public Transform VisionTransform;
}
