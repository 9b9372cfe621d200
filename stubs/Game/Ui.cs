// Stand-in for the game's assembly (HUD, menu and camera), written from the mod's calls.
using UnityEngine;

public class HUDCanvas : MonoBehaviour
{
    public static HUDCanvas instance;

    void Awake() => instance = this;
}

public class SemiUI : MonoBehaviour
{
    public Vector3 originalScale = Vector3.one;
    public float SpringShakeX;
    public float SpringShakeY;

    protected virtual void Awake() => originalScale = transform.localScale;
}

public class HealthUI : SemiUI
{
    public static HealthUI instance;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }
}

public class EnergyUI : SemiUI
{
    public static EnergyUI instance;

    // Set in Start, which a clone stripped of its SemiUI at once (HudVitals' rows) never reaches.
    void Start() => instance = this;
}

public class CameraPosition : MonoBehaviour
{
    public static CameraPosition instance;

    public bool overridePositionActive;
    public float overridePositionTimer;

    void Awake() => instance = this;

    // The game's camera follow; the stand-in camera sits still, only the override runs out.
    public void Update()
    {
        if (overridePositionTimer > 0f) overridePositionTimer = Mathf.Max(0f, overridePositionTimer - Time.deltaTime);
        overridePositionActive = overridePositionTimer > 0f;
    }
}

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;

    // The page on screen; null while no menu is open.
    public MenuPage currentMenuPage;

    void Awake() => instance = this;
}

public class MenuPage : MonoBehaviour
{
}
