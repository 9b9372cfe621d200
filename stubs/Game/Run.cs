// Stand-in for the game's assembly (run, levels and saved stats), written from the mod's calls.
using System.Collections.Generic;
using UnityEngine;

public class Level : ScriptableObject
{
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;

    public bool levelIsShop;
    public bool restarting;
    public Level levelCurrent;
    public Level levelLobby;
    public Level levelShop;
    public Level levelMainMenu;
    public List<Level> levels = new List<Level>();
    public int levelsCompleted;

    public enum ChangeLevelType { Normal, Shop }

    void Awake() => instance = this;

    // Normal runs lobby -> run level -> shop -> lobby; a failed level ends the run.
    public void ChangeLevel(bool _completedLevel, bool _levelFailed, ChangeLevelType _changeLevelType = ChangeLevelType.Normal)
    {
        if (_changeLevelType == ChangeLevelType.Shop) LoadLevel(levelShop);
        else if (_levelFailed) { levelsCompleted = 0; LoadLevel(levelMainMenu); }
        else if (levels.Contains(levelCurrent))
        {
            if (_completedLevel) levelsCompleted++;
            LoadLevel(levelShop);
        }
        else LoadLevel(levelCurrent == levelLobby ? levels[levelsCompleted % levels.Count] : levelLobby);
    }

    // The scene change itself, then the level is built.
    public void LoadLevel(Level level)
    {
        levelCurrent = level;
        levelIsShop = level == levelShop;
        EngineLoop.LoadScene();
        LevelGenerator.Instance.Generate();
    }
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;

    public gameState currentState = gameState.Main;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();

    public enum gameState { Load, Start, Main, Outro, End }

    void Awake() => instance = this;
}

public class GameManager : MonoBehaviour
{
    public static bool Multiplayer() => Photon.Pun.PhotonNetwork.InRoom;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;

    public bool Generated;

    void Awake() => Instance = this;

    // Builds the current level's map, then the host stocks the shop or spawns the level's enemies.
    public void Generate()
    {
        StandIn.Host.BuildScene(RunManager.instance.levelIsShop);
        Generated = true;
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        if (SemiFunc.RunIsShop()) ShopManager.instance.ShopInitialize(new List<PunManager.ItemSpawn>());
        else if (SemiFunc.RunIsLevel())
            EnemyDirector.instance.SpawnRegistered(SemiFunc.LevelPointsGetAll().Find(p => !p.Truck).transform.position + Vector3.up);
    }
}

public class LevelPoint : MonoBehaviour
{
    public bool Truck;
}

public class StatsManager : MonoBehaviour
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
