// Stand-in for the game's menu manager (the open menu page), written from the mod's calls (LevelInfoHud.MenuOpen).
using UnityEngine;

public partial class MenuManager : MonoBehaviour
{
    public static MenuManager instance;

    // The page on screen; null while no menu is open.
    public MenuPage currentMenuPage;

    public void Awake()
    {
        instance = this;
    }
}

public partial class MenuPage : MonoBehaviour
{
}
