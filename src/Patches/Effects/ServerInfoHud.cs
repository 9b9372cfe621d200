using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace IncreaseHardMod.Patches.Effects;

/// <summary>
/// Shows the Photon connection state at the top-left: your state, the
/// region we connected to, our ping, the room name, the player count and
/// whether you are the host. Uses a native HUD panel when the game's HUD
/// canvas exists, and an OnGUI panel otherwise.
/// </summary>
internal sealed class ServerInfoHud : MonoBehaviour
{
    private GUIStyle? _title;
    private GUIStyle? _row;
    private bool _loggedOnce;

    private NativeHudPanel? _surface;
    private TMPro.TextMeshProUGUI? _nativeText;

    /// <summary>Lifecycle logging, so the BepInEx log shows whether the
    /// component is running.</summary>
    private void Awake()
    {
        Plugin.Log.LogInfo("[ServerInfo] Awake — component alive.");
    }

    private void Start()
    {
        Plugin.Log.LogInfo("[ServerInfo] Start — reached next frame.");
    }

    private void OnEnable()
    {
        Plugin.Log.LogInfo("[ServerInfo] OnEnable.");
    }

    private void OnDisable()
    {
        Plugin.Log.LogInfo("[ServerInfo] OnDisable — component/object was disabled.");
    }

    private void OnDestroy()
    {
        if (_surface != null)
        {
            // The panel object lives outside this component, so it is destroyed here rather than
            // left orphaned on the HUD canvas.
            Destroy(_surface.gameObject);
        }

        Plugin.Log.LogInfo("[ServerInfo] OnDestroy — object was destroyed.");
    }

    /// <summary>The native HUD canvas is the preferred host. When it is
    /// unavailable the OnGUI fallback below draws instead.</summary>
    private void Update()
    {
        // Update and OnGUI split on HUDCanvas.instance: when it is null only the OnGUI panel
        // draws, otherwise only the native panel, so the two never show together.
        if (!ModConfig.ServerInfoEnabled.Value || HUDCanvas.instance == null)
        {
            if (_surface != null)
            {
                _surface.gameObject.SetActive(false);
            }

            return;
        }

        // The panel is built once and reused; if Create returns null the frame is skipped and
        // creation is retried next frame.
        if (_surface == null)
        {
            _surface = NativeHudPanel.Create(
                "IHM_ServerInfo",
                new Vector2(420, 70),
                new Vector2(0, 1),
                new Vector2(16, -12));
            if (_surface == null)
            {
                return;
            }

            _nativeText = _surface.Label(
                "Connection", 18f, TMPro.TextAlignmentOptions.TopLeft);
            // Rich text is off because the room name and region are shown verbatim and must not be
            // read as markup.
            _nativeText.richText = false;
            // Stretching the label to the full panel with zero offsets lets the panel size alone
            // set the text area.
            _nativeText.rectTransform.anchorMin = Vector2.zero;
            _nativeText.rectTransform.anchorMax = Vector2.one;
            _nativeText.rectTransform.offsetMin = new Vector2(0, 0);
            _nativeText.rectTransform.offsetMax = new Vector2(0, 0);
        }

        Room room = PhotonNetwork.CurrentRoom;
        bool ru = Localization.GameLanguage.Russian;
        // Outside a room the role tag and player count are empty strings, so the first two lines
        // still read cleanly.
        string roleTag = room == null
            ? ""
            : PhotonNetwork.IsMasterClient
                ? (ru ? " | ХОСТ" : " | HOST")
                : (ru ? " | КЛИЕНТ" : " | CLIENT");

        string region = string.IsNullOrEmpty(PhotonNetwork.CloudRegion)
            ? "-"
            : PhotonNetwork.CloudRegion;
        string ping = PhotonNetwork.IsConnected
            ? $" | {PhotonNetwork.GetPing()} {(ru ? "мс" : "ms")}"
            : "";
        string players = room == null
            ? ""
            : $" | {room.PlayerCount}/{room.MaxPlayers} {(ru ? "игроков" : "players")}";

        // Both fields are set together in the creation block above, so neither is null past the
        // early return.
        _nativeText!.text =
            $"{(ru ? "СЕРВЕР" : "SERVER")}: {SafeState()}{roleTag}\n" +
            $"{region}{ping}{players}";
        // The room line is appended only when there is a name, keeping the panel at two lines
        // otherwise.
        if (room != null && !string.IsNullOrEmpty(room.Name))
        {
            _nativeText.text += $"\n{(ru ? "КОМНАТА" : "ROOM")}: {room.Name}";
        }

        _surface!.gameObject.SetActive(true);
        // Keep it clear of the health and energy panels.
        _surface.AvoidVitals(HealthUI.instance, EnergyUI.instance);
    }

    private void OnGUI()
    {
        if (!ModConfig.ServerInfoEnabled.Value || HUDCanvas.instance != null)
        {
            return;
        }

        if (!_loggedOnce)
        {
            _loggedOnce = true;
            Plugin.Log.LogInfo("[ServerInfo] OnGUI is running — panel should be visible.");
        }

        // GUIStyle construction needs GUI.skin, which is only readable inside OnGUI, so the styles
        // are built lazily here.
        if (_title == null)
        {
            _title = new GUIStyle(GUI.skin.label)
            {
                fontSize = 14,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.UpperLeft,
            };
            _title.normal.textColor = new Color(0.5f, 0.85f, 1f);

            _row = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.UpperLeft,
                wordWrap = false,
            };
            _row.normal.textColor = Color.white;
        }

        // Black card, white text with a dark drop shadow, top-left of the screen.
        const float left = 12f;
        // Top starts at 70 and grows per line; the background card is a fixed 220x150 and does not
        // grow with the line count.
        float top = 70f;
        GUI.color = new Color(0f, 0f, 0f, 0.6f);
        GUI.DrawTexture(new Rect(left - 4, top - 4, 220, 150), Texture2D.whiteTexture);
        GUI.color = Color.white;

        DrawShadowed(new Rect(left, top, 300, 20), "SERVER", _title!);
        top += 24;

        // Each row advances 18 pixels to match its rect height; the title advanced 24 to leave a
        // gap.
        foreach (string line in BuildLines())
        {
            DrawShadowed(new Rect(left, top, 300, 18), line, _row!);
            top += 18;
        }
    }

    /// <summary>One entry per line of the fallback panel.</summary>
    private static IEnumerable<string> BuildLines()
    {
        // The connection is the Photon one: region and ping describe it.
        string region = string.IsNullOrEmpty(PhotonNetwork.CloudRegion)
            ? "-"
            : PhotonNetwork.CloudRegion;

        yield return "State: " + SafeState();
        yield return "Region: " + region;

        if (PhotonNetwork.IsConnected)
        {
            yield return $"Ping: {PhotonNetwork.GetPing()} ms";
        }

        Room room = PhotonNetwork.CurrentRoom;
        if (room != null)
        {
            if (!string.IsNullOrEmpty(room.Name))
            {
                yield return "Room: " + room.Name;
            }

            yield return $"Players: {room.PlayerCount}/{room.MaxPlayers}";
            yield return PhotonNetwork.IsMasterClient ? "You are: HOST" : "You are: CLIENT";
        }
    }

    // Falls back to "Unknown" if reading the client state throws.
    private static string SafeState()
    {
        // Any exception while reading the state yields "Unknown" so the HUD never throws
        // mid-frame.
        try
        {
            return PhotonNetwork.NetworkClientState.ToString();
        }
        catch
        {
            return "Unknown";
        }
    }

    private void DrawShadowed(Rect rect, string text, GUIStyle style)
    {
        Color original = style.normal.textColor;
        // The shadow pass changes the shared style's colour, so it is restored before the real
        // label draws.
        style.normal.textColor = new Color(0f, 0f, 0f, 0.7f);
        GUI.Label(new Rect(rect.x + 1.5f, rect.y + 1.5f, rect.width, rect.height), text, style);
        style.normal.textColor = original;
        GUI.Label(rect, text, style);
    }
}
