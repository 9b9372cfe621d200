// Stand-in for the game's drone target and grab point, written from the mod's calls (DefenceDrone, FlameCartHandle).
using UnityEngine;

public partial class ItemDrone : MonoBehaviour
{
    // The player the drone is attached to; null while it has none.
    public PlayerAvatar playerAvatarTarget;
}

public partial class PhysGrabber : MonoBehaviour
{
    // Where the grabber's beam holds the grabbed object, in world space.
    public Transform physGrabPoint;
}
