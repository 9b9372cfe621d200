// Stand-in for the game's player stamina members, written from the mod's calls (BuffPerks).
public partial class PlayerController
{
    public float EnergyStart = 40f;
    public float EnergyCurrent = 40f;
}
