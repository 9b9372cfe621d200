// Stand-in for the game's assembly (run, levels and saved stats), written from the mod's calls.
using System.Collections.Generic;
using UnityEngine;

public partial class Level : ScriptableObject
{
}

public partial class RunManager : MonoBehaviour
{
    public static RunManager instance;

    public bool levelIsShop;
    public bool restarting;
    public Level levelCurrent;
    public Level levelLobby;
    public Level levelShop;
    public Level levelMainMenu;
    public Level levelLobbyMenu;
    public Level levelTutorial;
    public Level levelRecording;
    public List<Level> levels = new List<Level>();
    public int levelsCompleted;

    public enum ChangeLevelType { Normal, RunLevel, Tutorial, LobbyMenu, MainMenu, Shop, Recording }

    void Awake() => instance = this;

    // Normal runs lobby -> run level -> shop -> lobby; a failed level ends the run.
    public void ChangeLevel(bool _completedLevel, bool _levelFailed, ChangeLevelType _changeLevelType = ChangeLevelType.Normal)
    {
        Level next;
        switch (_changeLevelType)
        {
            case ChangeLevelType.RunLevel: next = NextRunLevel(); break;
            case ChangeLevelType.Tutorial: next = levelTutorial; break;
            case ChangeLevelType.LobbyMenu: next = levelLobbyMenu; break;
            case ChangeLevelType.MainMenu: next = levelMainMenu; break;
            case ChangeLevelType.Shop: next = levelShop; break;
            case ChangeLevelType.Recording: next = levelRecording; break;
            default:
                if (_levelFailed) { levelsCompleted = 0; next = levelMainMenu; }
                else if (levels.Contains(levelCurrent))
                {
                    if (_completedLevel) levelsCompleted++;
                    next = levelShop;
                }
                else if (levelCurrent == levelLobby) next = NextRunLevel();
                else next = levelLobby;
                break;
        }
        LoadLevel(next);
    }

    private Level NextRunLevel() => levels.Count > 0 ? levels[levelsCompleted % levels.Count] : null;

    // The scene change itself, then the level is built.
    public void LoadLevel(Level level)
    {
        levelCurrent = level;
        levelIsShop = level != null && level == levelShop;
        EngineLoop.LoadScene();
        if (LevelGenerator.Instance != null) LevelGenerator.Instance.Generate();
    }
}

public partial class GameDirector : MonoBehaviour
{
    public static GameDirector instance;

    public gameState currentState = gameState.Main;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();

    public enum gameState { Load, Start, Main, Outro, End }

    void Awake() => instance = this;
}

public partial class GameManager : MonoBehaviour
{
    public static bool Multiplayer() => Photon.Pun.PhotonNetwork.InRoom;
}

public partial class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;

    public bool Generated;

    void Awake() => Instance = this;

    // Builds the current level's map, then the host stocks the shop or spawns the level's enemies.
    public void Generate()
    {
        Generated = false;
        RunManager run = RunManager.instance;
        StandIn.Host.BuildScene(run != null && run.levelIsShop);
        Generated = true;
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        if (SemiFunc.RunIsShop())
        {
            if (ShopManager.instance != null) ShopManager.instance.ShopInitialize(new List<PunManager.ItemSpawn>());
        }
        else if (SemiFunc.RunIsLevel() && EnemyDirector.instance != null)
        {
            foreach (LevelPoint point in SemiFunc.LevelPointsGetAll())
            {
                if (point.Truck) continue;
                EnemyDirector.instance.SpawnRegistered(point.transform.position + Vector3.up);
                break;
            }
        }
    }
}

public partial class LevelPoint : MonoBehaviour
{
    public bool Truck;
}

public partial class StatsManager : MonoBehaviour
{
    public static StatsManager instance;

    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    // Spawned items of the run: instance name -> item asset name.
    public Dictionary<string, string> item = new Dictionary<string, string>();
    // The run's saved numbers, e.g. "currency" (in thousands).
    public Dictionary<string, int> runStats = new Dictionary<string, int> { { "currency", 0 } };
    // Saved upgrade ranks: stat name -> player steam id -> rank.
    public Dictionary<string, Dictionary<string, int>> playerUpgrades = new Dictionary<string, Dictionary<string, int>>();

    void Awake() => instance = this;

    public void ItemRemove(string instanceName)
    {
        if (instanceName != null) item.Remove(instanceName);
    }
}
