/*
 * Builds a fixed perk registry once, in the static constructor. Each Add call creates a SkillNode,
 * appends it to Nodes in call order and indexes it in ById under its id, so All and Find return
 * the same objects. Trade-off perks go through AddTradeOff, which registers a node with a nonzero
 * Tier and also hands its effect list to TradeOffRules.Define. Quest-only nodes are flagged after
 * registration and gathered lazily into QuestPerks by QuestPerk. PageCost, NormalPageCost and
 * TotalCost sum costs over Nodes, and StatusSeconds is a pure helper that moves a duration towards
 * the shared 8 s cap.
 */
using System;
using System.Collections.Generic;

namespace IncreaseHardMod.Skills
{
    //The single registry of every perk: stable IDs, category pages, display names, costs and prerequisite ordering.
    internal static class SkillCatalog
    {
        /// <summary>
        /// Every id below is this prefix plus a suffix, so the ids share one namespace in ById.
        /// Trade-off ids add a further "TO_" segment after the prefix. The ids are const strings,
        /// so C# inlines their values into any code compiled against them.
        /// </summary>
        private const string P = "IHM_ST_";

        public const string MapUplink = P + "MapUplink";
        public const string ActiveMonsters = P + "ActiveMonsters";
        public const string RespawnTimers = P + "RespawnTimers";
        public const string MonsterDots = P + "MonsterDots";
        public const string QuotaHeading = P + "QuotaHeading";
        public const string ValuableTracker = P + "ValuableTracker";
        public const string MapPings = P + "MapPings";
        public const string ZoomOne = P + "ZoomOne";
        public const string ZoomTwo = P + "ZoomTwo";
        public const string CosmeticTracker = P + "CosmeticTracker";
        public const string BetterMap = P + "BetterMap";
        public const string MapLandmarks = P + "MapLandmarks";

        public const string Ping = P + "Ping";
        public const string TargetInfo = P + "TargetInfo";
        public const string EnemyHp = P + "EnemyHp";
        public const string LootCondition = P + "LootCondition";
        public const string Weight = P + "Weight";
        public const string Threat = P + "Threat";
        public const string PingRange = P + "PingRange";
        public const string PingPath = P + "PingPath";
        public const string PingCompass = P + "PingCompass";

        public const string FlashTuning = P + "FlashTuning";
        public const string BeamWidth = P + "BeamWidth";
        public const string Brightness = P + "Brightness";
        public const string BeamColour = P + "BeamColour";
        public const string FlashStun = P + "FlashStun";
        public const string WideView = P + "WideView";

        public const string Brawler = P + "Brawler";
        public const string GrenadeDamage = P + "GrenadeDamage";
        public const string MeleeDamage = P + "MeleeDamage";
        public const string TumbleDamage = P + "TumbleDamage";
        public const string Vampirism = P + "Vampirism";
        public const string MeleeAccuracy = P + "MeleeAccuracy";
        public const string GunAccuracy = P + "GunAccuracy";
        public const string ExplosiveGrenade = P + "ExplosiveGrenade";
        public const string ClusterGrenade = P + "ClusterGrenade";
        public const string StunGrenade = P + "StunGrenade";
        public const string ShockwaveGrenade = P + "ShockwaveGrenade";
        public const string DecoyGrenade = P + "DecoyGrenade";
        public const string Gunsmith = P + "Gunsmith";
        public const string BulletShots = P + "BulletShots";
        public const string LaserShots = P + "LaserShots";
        public const string TranqShots = P + "TranqShots";
        public const string Technician = P + "Technician";
        public const string DroneBattery = P + "DroneBattery";
        public const string Overcharge = P + "Overcharge";

        public const string Survivor = P + "Survivor";
        public const string StaminaEfficiency = P + "StaminaEfficiency";
        public const string SecondWind = P + "SecondWind";
        public const string Armor = P + "Armor";
        public const string HpRegen = P + "HpRegen";
        public const string Desperation = P + "Desperation";
        public const string HuntedWarning = P + "HuntedWarning";
        public const string CrouchSpeed = P + "CrouchSpeed";
        public const string SoulWard = P + "SoulWard";
        public const string SoulKeeper = P + "SoulKeeper";
        public const string InventorySlot = P + "InventorySlot";
        public const string Autoscan = P + "Autoscan";
        public const string HeadBattery = P + "HeadBattery";
        public const string TumbleWings = P + "TumbleWings";
        public const string HeadRecharge = P + "HeadRecharge";
        public const string HeadLeap = P + "HeadLeap";
        public const string FieldMedic = P + "FieldMedic";
        public const string BatterySaver = P + "BatterySaver";
        public const string LuckyFinder = P + "LuckyFinder";

        public const string Marksman = P + "Marksman";
        public const string HandgunDamage = P + "HandgunDamage";
        public const string RevolverDamage = P + "RevolverDamage";
        public const string ShotgunDamage = P + "ShotgunDamage";
        public const string CartCannonDamage = P + "CartCannonDamage";
        public const string CartLaserDamage = P + "CartLaserDamage";
        public const string StaffDamage = P + "StaffDamage";
        public const string CrossbowDamage = P + "CrossbowDamage";

        public const string StatusLab = P + "StatusLab";
        public const string TranqTime = P + "TranqTime";
        public const string NetTime = P + "NetTime";
        public const string FreezeTime = P + "FreezeTime";
        public const string PoisonRush = P + "PoisonRush";
        public const string HeavyHitter = P + "HeavyHitter";

        //Trade-off perks: a benefit paired with a drawback (see TradeOffRules).
        public const string GunnersFocus = P + "TO_GunnersFocus";
        public const string Bruiser = P + "TO_Bruiser";
        public const string GlassCannon = P + "TO_GlassCannon";
        public const string Overdrive = P + "TO_Overdrive";
        public const string Sharpshooter = P + "TO_Sharpshooter";
        public const string Berserker = P + "TO_Berserker";
        public const string HandCannon = P + "TO_HandCannon";
        public const string CartCommander = P + "TO_CartCommander";
        public const string LingeringToxins = P + "TO_LingeringToxins";
        public const string QuickShock = P + "TO_QuickShock";
        public const string Executioner = P + "TO_Executioner";
        public const string Overkill = P + "TO_Overkill";
        public const string ThickSkin = P + "TO_ThickSkin";
        public const string Sprinter = P + "TO_Sprinter";
        public const string Juggernaut = P + "TO_Juggernaut";
        public const string Daredevil = P + "TO_Daredevil";
        public const string SecondHeart = P + "TO_SecondHeart";
        public const string LastStand = P + "TO_LastStand";
        public const string GhostRunner = P + "TO_GhostRunner";
        public const string Floodlight = P + "TO_Floodlight";
        public const string Spotlight = P + "TO_Spotlight";
        public const string Scout = P + "TO_Scout";
        public const string EchoPing = P + "TO_EchoPing";
        public const string Oracle = P + "TO_Oracle";
        public const string HuntersEye = P + "TO_HuntersEye";
        public const string Tinkerer = P + "TO_Tinkerer";
        public const string DroneJockey = P + "TO_DroneJockey";
        public const string MedicsOath = P + "TO_MedicsOath";
        public const string FortuneSeeker = P + "TO_FortuneSeeker";
        public const string Overclock = P + "TO_Overclock";
        public const string Salvager = P + "TO_Salvager";

        //Quest-only contract perks. They live on their own page and are never bought in the base tree.
        public const string CartHandling = P + "CartHandling";
        public const string GentleHands = P + "GentleHands";
        public const string CalmPresence = P + "CalmPresence";
        public const string SoftSteps = P + "SoftSteps";
        public const string Adrenaline = P + "Adrenaline";
        public const string IronSkin = P + "IronSkin";
        public const string HotBarrel = P + "HotBarrel";
        public const string Overheat = P + "Overheat";
        public const string BattleTrance = P + "BattleTrance";
        public const string MendingSurge = P + "MendingSurge";

        //Courier perks.
        public const string CourierAlly = P + "CourierAlly";
        public const string CourierCart = P + "CourierCart";
        public const string CourierLoad = P + "CourierLoad";
        public const string CourierHeadTrail = P + "CourierHeadTrail";
        public const string CourierHeadFetch = P + "CourierHeadFetch";

        /// <summary>
        /// These ids use the same prefix but are never passed to Add. Find therefore returns null
        /// for them, and they do not appear in All, QuestPerks or any page cost.
        /// </summary>
        internal static readonly string[] Retired =
        {
            P + "DeadPlayers",
            P + "StoneResilience"
        };

        public const string CourierSpeed = P + "CourierSpeed";
        public const string CourierDash = P + "CourierDash";
        public const string CourierFlight = P + "CourierFlight";
        public const string CourierArmor = P + "CourierArmor";
        public const string CourierRecovery = P + "CourierRecovery";
        public const string CourierLuck = P + "CourierLuck";
        public const string CourierHealth = P + "CourierHealth";
        public const string CourierStealth = P + "CourierStealth";
        public const string CourierPack = P + "CourierPack";
        public const string CourierSouls = P + "CourierSouls";

        //Free-shot rolls.
        public const string FreeBullet = P + "FreeBullet";
        public const string FreeLaser = P + "FreeLaser";
        public const string FreeTranq = P + "FreeTranq";
        public const string FreeMelee = P + "FreeMelee";

        //Drone thrift.
        public const string DroneThrift = P + "DroneThrift";

        //Regen cap reach (builds on HpRegen).
        public const string RegenCap = P + "RegenCap";

        //Free cart shot roll.
        public const string FreeCartShot = P + "FreeCartShot";

        //Resistances.
        public const string Grounding = P + "Grounding";
        public const string ThermalProtection = P + "ThermalProtection";
        public const string Antidote = P + "Antidote";

        //Mobility branch.
        public const string Evasion = P + "Evasion";
        public const string DodgeRoll = P + "DodgeRoll";

        public const string GoldenNose = P + "GoldenNose";
        public const string SoulHunter = P + "SoulHunter";
        public const string CriticalStrike = P + "CriticalStrike";
        public const string SmokeGrenade = P + "SmokeGrenade";
        public const string CryoGrenade = P + "CryoGrenade";
        public const string GlueGrenade = P + "GlueGrenade";
        public const string SickleThrow = P + "SickleThrow";
        public const string Toughness = P + "Toughness";
        public const string Hauler = P + "Hauler";
        public const string Scavenger = P + "Scavenger";
        public const string Hemostasis = P + "Hemostasis";
        public const string Sapper = P + "Sapper";
        public const string LinkOperator = P + "LinkOperator";
        public const string LightBasket = P + "LightBasket";
        public const string FlameCartDamage = P + "FlameCartDamage";
        public const string GhostConvoy = P + "GhostConvoy";
        public const string LaserGunDamage = P + "LaserGunDamage";
        public const string RapidFire = P + "RapidFire";

        /// <summary>
        /// Exposes the registry through a read-only interface. The order is the order of the Add
        /// calls in the static constructor, not the order the constants are declared in.
        /// </summary>
        internal static IReadOnlyList<SkillNode> All => Nodes;

        /// <summary>
        /// ById uses ordinal comparison, so lookups are exact and case-sensitive. A null id
        /// short-circuits to null, which avoids the ArgumentNullException that
        /// Dictionary.TryGetValue throws for a null key. An unknown id also yields null, so callers
        /// must null-check the result.
        /// </summary>
        internal static SkillNode Find(string id)
        {
            return id != null && ById.TryGetValue(id, out SkillNode n) ? n : null;
        }

        /// <summary>
        /// These static initializers run before the static constructor body. That ordering is what
        /// lets Add use Nodes and ById while the constructor runs.
        /// </summary>
        private static readonly List<SkillNode> Nodes = new List<SkillNode>();
        private static readonly Dictionary<string, SkillNode> ById = new Dictionary<string, SkillNode>(StringComparer.Ordinal);
        /// <summary>
        /// Starts empty and is filled on the first QuestPerk call with the QuestOnly nodes from
        /// Nodes, in registry order. It is filled only while empty.
        /// </summary>
        internal static readonly List<SkillNode> QuestPerks = new List<SkillNode>();

        //The longest any one timed effect (tranq, sedative, net, freeze, poison) may run: they share an 8 s cap.
        internal const float StatusCapSeconds = 8f;

        /// <summary>
        /// Runs once, before the first access to any static member that is not a const. ById.Add
        /// throws ArgumentException on a repeated id. Thrown here, that exception leaves the whole
        /// type unusable with a TypeInitializationException, so every id passed to Add must be
        /// unique.
        /// </summary>
        static SkillCatalog()
        {
            // These local constants only shorten the Add calls. The page a node belongs to is
            // stored on the node itself.
            const SkillPage Utility = SkillPage.Utility;
            const SkillPage Combat = SkillPage.Combat;
            const SkillPage Survival = SkillPage.Survival;
            const SkillPage Arsenal = SkillPage.Arsenal;

            //Navigation.
            Add(Utility, "Map", MapUplink, "Map Uplink", "Отряд на карте", 1, 1, null, root: true);
            Add(Utility, "Map", ActiveMonsters, "Active Monsters", "Активные монстры", 1, 1, MapUplink);
            Add(Utility, "Map", RespawnTimers, "Respawning Monsters", "Возрождение монстров", 1, 1, ActiveMonsters);
            // This node sits at the end of a chain: MapUplink to ActiveMonsters to RespawnTimers
            // to MonsterDots. It costs 2 per level with a single level.
            Add(Utility, "Map", MonsterDots, "Monster Dots", "Монстры на карте", 2, 1, RespawnTimers);
            Add(Utility, "Map", QuotaHeading, "Quota Heading", "Курс на квоту", 1, 1, MapUplink);
            Add(Utility, "Map", ValuableTracker, "Valuable Tracker", "Учёт ценностей", 1, 1, QuotaHeading);
            Add(Utility, "Map", MapPings, "Pings on Map", "Метки на карте", 1, 1, MapUplink);
            Add(Utility, "Map", ZoomOne, "Map Zoom I", "Обзор карты I", 1, 1, MapUplink);
            Add(Utility, "Map", ZoomTwo, "Map Zoom II", "Обзор карты II", 1, 1, ZoomOne);
            Add(Utility, "Map", CosmeticTracker, "Cosmetic Tracker", "Косметика на карте", 2, 1, MapUplink);
            // BetterMap hangs off ZoomOne, not ZoomTwo, so it is a sibling of ZoomTwo rather than
            // its successor.
            Add(Utility, "Map", BetterMap, "Better Map", "Большая карта", 2, 1, ZoomOne);
            Add(Utility, "Map", MapLandmarks, "Shrines & Crystals", "Святилища и кристаллы", 1, 1, MapUplink);

            // The named root argument skips the requires parameter, which keeps its null default.
            // This is a second root in Utility, on the Ping branch, at cost 2.
            Add(Utility, "Ping", Ping, "Ping Anywhere", "Командные метки", 2, 1, root: true);
            Add(Utility, "Ping", TargetInfo, "Target Info", "Сведения о цели", 1, 1, Ping);
            Add(Utility, "Ping", EnemyHp, "Enemy HP", "Здоровье монстра", 1, 1, Ping);
            Add(Utility, "Ping", LootCondition, "Loot Condition", "Состояние добычи", 1, 1, Ping);
            Add(Utility, "Ping", Weight, "Target Weight", "Вес цели", 1, 1, Ping);
            Add(Utility, "Ping", Threat, "Monster Threat", "Уровень угрозы", 1, 1, Ping);
            Add(Utility, "Ping", PingRange, "Range Finder", "Дальномер", 1, 1, Ping);
            Add(Utility, "Ping", PingPath, "Pathfinder", "Путь к метке", 2, 1, PingRange);
            Add(Utility, "Ping", PingCompass, "Ping Compass", "Указатель меток", 1, 1, Ping);

            Add(Utility, "Flashlight", FlashTuning, "Flashlight Tuning", "Настройка фонаря", 1, 1, root: true);
            // A max level of 3 makes this a ranked node. Only the cost per level and the level
            // count are stored here, and SkillNode.TotalCost turns them into the node's full cost.
            Add(Utility, "Flashlight", BeamWidth, "Beam Width", "Ширина луча", 1, 3, FlashTuning);
            Add(Utility, "Flashlight", Brightness, "Brightness", "Яркость луча", 1, 3, FlashTuning);
            Add(Utility, "Flashlight", BeamColour, "Beam Colour", "Цвет луча", 1, 1, FlashTuning);
            // Add returns the node it registered, so flags such as RequiresMaxed are set on the
            // same object that Nodes and ById hold. The parent, Brightness, has MaxLevel 3.
            Add(Utility, "Flashlight", FlashStun, "Flash Stun", "Ослепляющая вспышка", 2, 3, Brightness).RequiresMaxed = true;

            Add(Combat, "Damage", Brawler, "Brawler", "Драчун", 1, 1, root: true);
            Add(Combat, "Damage", MeleeDamage, "Melee Damage", "Урон в ближнем бою", 1, 5, Brawler);
            Add(Combat, "Damage", MeleeAccuracy, "Melee Accuracy", "Точность в ближнем бою", 1, 3, Brawler);
            Add(Combat, "Damage", TumbleDamage, "Tumble Damage", "Урон кувырком", 1, 5, Brawler);
            Add(Combat, "Damage", Vampirism, "Vampirism", "Вампиризм", 1, 7, MeleeDamage);
            // The free-use rolls cost 3 per level over 3 levels, above the 1-per-level damage
            // nodes around them.
            Add(Combat, "Damage", FreeMelee, "Unworn Edge", "Без износа", 3, 3, MeleeDamage);

            Add(Combat, "Grenades", GrenadeDamage, "Grenade Damage", "Урон гранат", 1, 5, Brawler);
            Add(Combat, "Grenades", ExplosiveGrenade, "Explosive Grenade", "Осколочная граната", 1, 3, GrenadeDamage);
            Add(Combat, "Grenades", ClusterGrenade, "Duct-Taped Grenade", "Связка гранат", 1, 3, GrenadeDamage);
            Add(Combat, "Grenades", StunGrenade, "Stun Grenade", "Оглушающая граната", 1, 3, GrenadeDamage);
            Add(Combat, "Grenades", ShockwaveGrenade, "Shockwave Grenade", "Ударная граната", 1, 3, GrenadeDamage);
            Add(Combat, "Grenades", DecoyGrenade, "Decoy Grenade", "Граната-приманка", 1, 3, GrenadeDamage);

            Add(Combat, "Guns", Gunsmith, "Gunsmith", "Оружейник", 1, 1, root: true);
            Add(Combat, "Guns", BulletShots, "Bullet Gun Shots", "Запас патронов", 1, 5, Gunsmith);
            Add(Combat, "Guns", LaserShots, "Laser Gun Shots", "Заряды лазера", 1, 5, Gunsmith);
            Add(Combat, "Guns", TranqShots, "Tranq Gun Shots", "Заряды транквилизатора", 1, 5, Gunsmith);
            // Each free-shot roll requires its own gun's shot-capacity node, not the Gunsmith root
            // directly.
            Add(Combat, "Guns", FreeBullet, "Free Rounds", "Бесплатный патрон", 3, 3, BulletShots);
            Add(Combat, "Guns", FreeLaser, "Free Laser Shot", "Бесплатный разряд", 3, 3, LaserShots);
            Add(Combat, "Guns", FreeTranq, "Free Dart", "Бесплатный дротик", 3, 3, TranqShots);

            Add(Combat, "Tech", Technician, "Technician", "Техник", 1, 1, root: true);
            Add(Combat, "Tech", DroneBattery, "Drone Battery", "Батарея дронов", 1, 5, Technician);
            Add(Combat, "Tech", Overcharge, "Overcharge", "Перегрузка", 1, 5, Technician);
            // DroneThrift follows the same pattern and requires DroneBattery.
            Add(Combat, "Tech", DroneThrift, "Frugal Drones", "Экономные дроны", 3, 3, DroneBattery);

            Add(Survival, "Survival", Survivor, "Survivor", "Выживший", 1, 1, root: true);
            Add(Survival, "Survival", StaminaEfficiency, "Stamina Efficiency", "Экономия выносливости", 1, 5, Survivor);
            // SecondWind is two levels deep from the root: Survivor, then StaminaEfficiency, then
            // SecondWind.
            Add(Survival, "Survival", SecondWind, "Second Wind", "Второе дыхание", 1, 2, StaminaEfficiency);
            Add(Survival, "Survival", Armor, "Armor", "Броня", 2, 5, Survivor);
            Add(Survival, "Survival", HpRegen, "HP Regeneration", "Регенерация", 3, 3, Survivor);
            Add(Survival, "Survival", RegenCap, "Deep Regeneration", "Глубокая регенерация", 2, 5, HpRegen);
            Add(Survival, "Survival", Desperation, "Desperation", "Отчаяние", 2, 3, Survivor);
            Add(Survival, "Survival", HuntedWarning, "Hunted Warning", "Чувство погони", 1, 1, Survivor);
            Add(Survival, "Survival", CrouchSpeed, "Crouch Speed", "Скорость в приседе", 1, 3, Survivor);
            Add(Survival, "Survival", SoulWard, "Soul Ward", "Защита от душ", 1, 3, Survivor);
            Add(Survival, "Survival", SoulKeeper, "Soul Keeper", "Хранитель душ", 1, 3, Survivor);

            // Resistances are a separate branch label on the Survival page, but every one of them
            // still requires the Survivor root.
            Add(Survival, "Resistances", Grounding, "Grounding", "Заземление", 1, 3, Survivor);
            Add(Survival, "Resistances", ThermalProtection, "Thermal Protection", "Термозащита", 1, 3, Survivor);
            Add(Survival, "Resistances", Antidote, "Antidote", "Антидот", 1, 3, Survivor);

            Add(Survival, "Mobility", Evasion, "Evasion", "Изворотливость", 1, 3, Survivor);
            Add(Survival, "Mobility", DodgeRoll, "Dodge Roll", "Рывок уклонения", 2, 3, Evasion);

            //Gear page.
            const SkillPage GearPage = SkillPage.Gear;
            // Every Gear-page node except HeadRecharge and HeadLeap is a root, so most of them can
            // be bought without a prerequisite.
            Add(GearPage, "Gear", InventorySlot, "Inventory Slot", "Слот инвентаря", 3, 4, root: true);
            Add(GearPage, "Gear", Autoscan, "Autoscan", "Автопоиск", 1, 5, root: true);
            // The Vanilla tag is set after registration, like RequiresMaxed above. HeadRecharge
            // and HeadLeap both name this node as their parent.
            Add(GearPage, "Gear", HeadBattery, "Death Head Battery", "Батарея головы", 1, 3, root: true).Vanilla = VanillaUpgrade.DeathHeadBattery;
            Add(GearPage, "Gear", HeadRecharge, "Head Recharge", "Подзарядка головы", 1, 3, HeadBattery);
            Add(GearPage, "Gear", HeadLeap, "Head Leap", "Прыжок головы", 1, 5, HeadBattery);
            Add(GearPage, "Gear", TumbleWings, "Tumble Wings", "Крылья кувырка", 1, 3, root: true).Vanilla = VanillaUpgrade.TumbleWings;
            Add(GearPage, "Support", FieldMedic, "Field Medic", "Полевой медик", 1, 3, root: true);
            Add(GearPage, "Support", BatterySaver, "Battery Saver", "Экономия батарей", 1, 3, root: true);
            Add(GearPage, "Support", LuckyFinder, "Lucky Finder", "Везунчик", 2, 2, root: true);
            Add(GearPage, "Loot", GoldenNose, "Golden Nose", "Золотой нюх", 1, 3, root: true);
            Add(GearPage, "Loot", SoulHunter, "Soul Hunter", "Охотник за душами", 2, 3, root: true);

            Add(Arsenal, "Weapons", Marksman, "Marksman", "Меткий стрелок", 1, 1, root: true);
            Add(Arsenal, "Weapons", GunAccuracy, "Gun Accuracy", "Точность стрельбы", 1, 3, Marksman);
            Add(Arsenal, "Weapons", HandgunDamage, "Handgun Damage", "Урон пистолета", 1, 5, Marksman);
            Add(Arsenal, "Weapons", RevolverDamage, "Revolver Damage", "Урон револьвера", 1, 3, Marksman);
            Add(Arsenal, "Weapons", ShotgunDamage, "Shotgun Damage", "Урон дробовика", 1, 4, Marksman);
            Add(Arsenal, "Weapons", CartCannonDamage, "Cart Cannon Damage", "Урон пушки тележки", 1, 3, Marksman);
            Add(Arsenal, "Weapons", CartLaserDamage, "Cart Laser Damage", "Урон лазера тележки", 1, 3, Marksman);
            Add(Arsenal, "Weapons", StaffDamage, "Wizard Staff Damage", "Урон посоха", 1, 4, Marksman);
            Add(Arsenal, "Weapons", CrossbowDamage, "Poison Crossbow Damage", "Урон арбалета", 1, 3, Marksman);
            // FreeCartShot requires the Marksman root rather than either cart damage node.
            Add(Arsenal, "Weapons", FreeCartShot, "Free Cart Shot", "Бесплатный залп тележки", 3, 3, Marksman);
            Add(Arsenal, "Status", StatusLab, "Status Lab", "Мастер эффектов", 1, 1, root: true);
            Add(Arsenal, "Status", TranqTime, "Longer Tranquilizer", "Долгий транквилизатор", 1, 3, StatusLab);
            Add(Arsenal, "Status", NetTime, "Longer Net", "Долгая сеть", 1, 3, StatusLab);
            Add(Arsenal, "Status", FreezeTime, "Longer Freeze", "Долгая заморозка", 1, 3, StatusLab);
            Add(Arsenal, "Status", PoisonRush, "Fast Poison", "Быстрый яд", 1, 3, StatusLab);
            Add(Arsenal, "Status", HeavyHitter, "Heavy Hitter", "Тяжёлый удар", 1, 3, StatusLab);

            //Trade-off perks. Their effect numbers live in TradeOffRules.
            AddTradeOffs();

            const SkillPage Couriers = SkillPage.Couriers;
            Add(Couriers, "Logistics", CourierAlly, "Ally Delivery", "Доставка союзнику", 2, 1, root: true);
            Add(Couriers, "Logistics", CourierCart, "Cart Delivery", "Доставка тележки", 2, 1, root: true);
            Add(Couriers, "Logistics", CourierHeadTrail, "Head Search", "Поиск головы", 2, 1, root: true);
            // HeadRescue (CourierHeadFetch) costs 5, the highest per-level cost in the catalog,
            // and needs CourierHeadTrail first.
            Add(Couriers, "Logistics", CourierHeadFetch, "Head Rescue", "Доставка головы", 5, 1, CourierHeadTrail);
            Add(Couriers, "Logistics", CourierLoad, "Carry Weight", "Грузоподъёмность", 1, 3, root: true);
            Add(Couriers, "Logistics", CourierPack, "Bigger Backpack", "Большой рюкзак", 2, 2, root: true);
            Add(Couriers, "Logistics", CourierSouls, "Soul Collector", "Сборщик душ", 2, 1, root: true);
            Add(Couriers, "Mobility", CourierSpeed, "Courier Speed", "Скорость курьера", 1, 3, root: true);
            // Dash and Flight form a chain of three: CourierSpeed, then CourierDash, then
            // CourierFlight, at costs 1, 2 and 3.
            Add(Couriers, "Mobility", CourierDash, "Dash", "Рывок", 2, 1, CourierSpeed);
            Add(Couriers, "Mobility", CourierFlight, "Flight", "Полёт", 3, 1, CourierDash);
            Add(Couriers, "Support", CourierHealth, "Courier Health", "Здоровье курьера", 1, 5, root: true);
            Add(Couriers, "Support", CourierArmor, "Tough Courier", "Крепкий курьер", 1, 4, root: true);
            Add(Couriers, "Support", CourierStealth, "Low Profile", "Незаметность", 1, 3, root: true);
            Add(Couriers, "Support", CourierRecovery, "Quick Recovery", "Быстрое восстановление", 1, 3, CourierArmor);
            Add(Couriers, "Support", CourierLuck, "Lucky Finds", "Удачные находки", 2, 3, root: true);

            // The contract perks live on the Specials page under the local name Contracts.
            const SkillPage Contracts = SkillPage.Specials;
            // Cost 0 and QuestOnly mark these perks. NormalPageCost skips them by the QuestOnly
            // flag. PageCost counts them as ordinary nodes because their Tier stays 0.
            Add(Contracts, "Contracts", CartHandling, "Cart Handling", "Лёгкая тележка", 0, 3, root: true).QuestOnly = true;
            Add(Contracts, "Contracts", GentleHands, "Gentle Hands", "Бережные руки", 0, 3, root: true).QuestOnly = true;
            Add(Contracts, "Contracts", CalmPresence, "Calm Presence", "Спокойствие", 0, 3, root: true).QuestOnly = true;
            Add(Contracts, "Contracts", SoftSteps, "Soft Steps", "Тихие шаги", 0, 3, root: true).QuestOnly = true;
            Add(Contracts, "Instincts", Adrenaline, "Adrenaline", "Адреналин", 0, 3, root: true).QuestOnly = true;
            Add(Contracts, "Instincts", IronSkin, "Iron Skin", "Железная кожа", 0, 3, root: true).QuestOnly = true;
            Add(Contracts, "Instincts", HotBarrel, "Hot Barrel", "Раскалённый ствол", 0, 3, root: true).QuestOnly = true;
            Add(Contracts, "Instincts", Overheat, "Overheat", "Перегрев", 0, 3, root: true).QuestOnly = true;
            Add(Contracts, "Instincts", BattleTrance, "Battle Trance", "Боевой транс", 0, 3, root: true).QuestOnly = true;
            Add(Contracts, "Instincts", MendingSurge, "Mending Surge", "Прилив сил", 0, 3, root: true).QuestOnly = true;

            // These nodes join their pages through the Page field, so their position after the
            // contract perks does not matter for page membership. They do come after the quest
            // perks in All. QuestPerk indices count only QuestOnly nodes, so appending ordinary
            // nodes here leaves those indices unchanged. Add does not check that the prerequisite
            // id exists.
            Add(Survival, "Resistances", Hemostasis, "Hemostasis", "Гемостаз", 1, 3, Survivor);
            Add(Survival, "Resistances", Sapper, "Sapper", "Сапёр", 1, 3, Survivor);
            Add(Combat, "Tech", LinkOperator, "Link Operator", "Оператор связки", 1, 3, Technician);
            Add(GearPage, "Gear", LightBasket, "Light Basket", "Лёгкая корзина", 1, 5, root: true);
            Add(Arsenal, "Weapons", FlameCartDamage, "Flamethrower Damage", "Урон огнемёта", 1, 3, Marksman);
            // GhostConvoy requires LinkOperator, which is registered just above it.
            Add(Combat, "Tech", GhostConvoy, "Ghost Convoy", "Призрачный обоз", 2, 1, LinkOperator);
            Add(Arsenal, "Weapons", LaserGunDamage, "Laser Gun Damage", "Урон лазерного оружия", 1, 3, Marksman);
            Add(Arsenal, "Weapons", RapidFire, "Rapid Fire", "Скорострельность", 1, 3, Marksman);
            Add(Survival, "Resistances", Toughness, "Toughness", "Стойкость", 1, 3, Survivor);
            Add(GearPage, "Loot", Hauler, "Hauler", "Грузчик", 1, 3, root: true);
            Add(GearPage, "Loot", Scavenger, "Scavenger", "Мародёр", 2, 3, root: true);
            Add(Combat, "Damage", CriticalStrike, "Critical Strike", "Критический удар", 1, 5, Brawler);
            Add(Combat, "Grenades", SmokeGrenade, "Smoke Grenade", "Дымовая граната", 1, 3, GrenadeDamage);
            Add(Combat, "Grenades", CryoGrenade, "Cryo Grenade", "Крио-граната", 1, 3, GrenadeDamage);
            Add(Combat, "Grenades", GlueGrenade, "Glue Grenade", "Клеевая граната", 1, 3, GrenadeDamage);
            Add(Combat, "Damage", SickleThrow, "Sickle Throw", "Бросок серпа", 1, 3, Brawler);

            // The last registration. WideView becomes the final entry in All and a second root on
            // the Utility page.
            Add(Utility, "Vision", WideView, "Wide View", "Широкий обзор", 1, 3, root: true);
        }

        private static void AddTradeOffs()
        {
            // Here Guns is an alias for the Combat page, so these six trade-offs show up on
            // Combat. There are two per tier, for tiers 1 to 3.
            const SkillPage Guns = SkillPage.Combat;
            // Each (Fx, value) pair goes unchanged to TradeOffRules.Define. Gun damage bonuses
            // here list both GunDamage and CartDamage, so one text line maps to two effect
            // entries.
            AddTradeOff(Guns, 1, GunnersFocus, "Gunner's Focus", "Фокус стрелка",
                "+15% gun damage", "-15% melee and grenade damage", "+15% урона оружием", "-15% урона в ближнем бою и гранатами", (Fx.GunDamage, 1.15f), (Fx.CartDamage, 1.15f), (Fx.MeleeDamage, 0.85f), (Fx.GrenadeDamage, 0.85f));
            AddTradeOff(Guns, 1, Bruiser, "Bruiser", "Громила",
                "+15% melee and tumble damage", "-15% gun damage", "+15% урона в ближнем бою и в кувырке", "-15% урона оружием", (Fx.MeleeDamage, 1.15f), (Fx.TumbleDamage, 1.15f), (Fx.GunDamage, 0.85f), (Fx.CartDamage, 0.85f));
            // Fx.AllDamage carries the bonus as a single entry. The 1.20 DamageTaken entry is the
            // drawback.
            AddTradeOff(Guns, 2, GlassCannon, "Glass Cannon", "Стеклянная пушка",
                "+25% damage with everything", "+20% damage taken", "+25% урона всем", "+20% получаемого урона", (Fx.AllDamage, 1.25f), (Fx.DamageTaken, 1.20f));
            // The drain text is backed by three entries that all carry 1.25: BatterySpeed,
            // BatteryMax and ToolBattery.
            AddTradeOff(Guns, 2, Overdrive, "Overdrive", "Форсаж",
                "Hold monsters in your grab 40% longer; your melee and tranquilizer stuns last 30% longer",
                "All your battery items drain 25% faster",
                "Монстров можно держать захватом на 40% дольше; оглушения в ближнем бою и транквилизатором на 30% дольше",
                "Все ваши предметы с батареей разряжаются на 25% быстрее",
                (Fx.StunGrab, 1.4f), (Fx.StunBonus, 1.3f), (Fx.BatterySpeed, 1.25f), (Fx.BatteryMax, 1.25f), (Fx.ToolBattery, 1.25f));
            // 1.1764705 is 1 / 0.85. The text "15% fewer shots" therefore reads this BatteryMax
            // value as its reciprocal.
            AddTradeOff(Guns, 3, Sharpshooter, "Sharpshooter", "Снайпер",
                "+35% gun damage", "15% fewer shots per charge", "+35% урона оружием", "На 15% меньше выстрелов на заряд", (Fx.GunDamage, 1.35f), (Fx.CartDamage, 1.35f), (Fx.BatteryMax, 1.1764705f));
            // Not every value is a multiplier. StunMelee carries 1f for "1 s longer", so how a
            // value is read depends on its Fx.
            AddTradeOff(Guns, 3, Berserker, "Berserker", "Берсерк",
                "+40% melee damage; melee stuns last 1 s longer", "-30% gun and grenade damage; sprinting costs 20% more stamina",
                "+40% урона в ближнем бою; оглушение в ближнем бою на 1 с дольше", "-30% урона оружием и гранатами; бег тратит на 20% больше стамины",
                (Fx.MeleeDamage, 1.4f), (Fx.StunMelee, 1f), (Fx.GunDamage, 0.7f), (Fx.CartDamage, 0.7f), (Fx.GrenadeDamage, 0.7f), (Fx.SprintStamina, 1.2f));

            const SkillPage Arsenal = SkillPage.Arsenal;
            AddTradeOff(Arsenal, 1, HandCannon, "Hand Cannon", "Ручная пушка",
                "+15% handgun, revolver, shotgun, staff and crossbow damage", "-15% cart cannon and cart laser damage", "+15% урона пистолета, револьвера, дробовика, посоха и арбалета", "-15% урона пушки и лазера тележки", (Fx.GunDamage, 1.15f), (Fx.CartDamage, 0.85f));
            AddTradeOff(Arsenal, 1, CartCommander, "Cart Commander", "Командир тележки",
                "+20% cart cannon and cart laser damage", "-15% handheld gun damage", "+20% урона пушки и лазера тележки", "-15% урона ручным оружием", (Fx.CartDamage, 1.2f), (Fx.GunDamage, 0.85f));
            // StatusCap carries an absolute 10 s rather than a factor, as the text "cap 10 s
            // instead of 8 s" says. StatusTime carries the 1.25 factor.
            AddTradeOff(Arsenal, 2, LingeringToxins, "Lingering Toxins", "Затяжные токсины",
                "Your tranquilizer, net, freeze and poison last 25% longer (cap 10 s instead of 8 s)", "-15% direct gun and cart damage", "Ваши транквилизатор, сеть, заморозка и яд длятся на 25% дольше (предел 10 с вместо 8 с)", "-15% прямого урона оружием и тележкой", (Fx.StatusTime, 1.25f), (Fx.StatusCap, 10f), (Fx.GunDamage, 0.85f), (Fx.CartDamage, 0.85f));
            AddTradeOff(Arsenal, 2, QuickShock, "Quick Shock", "Быстрый шок",
                "+25% gun and cart damage", "Your status effects are 25% shorter", "+25% урона оружием и тележкой", "Ваши статусы на 25% короче", (Fx.GunDamage, 1.25f), (Fx.CartDamage, 1.25f), (Fx.StatusTime, 0.75f));
            AddTradeOff(Arsenal, 3, Executioner, "Executioner", "Палач",
                "+50% damage to stunned, frozen, netted or sedated monsters", "-25% damage to every other monster",
                "+50% урона по оглушённым, замороженным, пойманным в сеть или усыплённым монстрам", "-25% урона по остальным монстрам",
                (Fx.DamageToControlled, 1.5f), (Fx.DamageToFree, 0.75f));
            // Overkill uses the same two damage entries as Quick Shock with a larger bonus, and
            // halves StatusTime with 0.5.
            AddTradeOff(Arsenal, 3, Overkill, "Overkill", "Перебор",
                "+40% gun and cart damage", "Your status effects last half as long",
                "+40% урона оружием и тележкой", "Ваши статусы длятся вдвое короче",
                (Fx.GunDamage, 1.4f), (Fx.CartDamage, 1.4f), (Fx.StatusTime, 0.5f));

            // The Survival trade-offs mostly pair a DamageTaken factor with a speed or stamina
            // factor. For example, 0.88 gives the stated 12% less damage.
            const SkillPage Survival = SkillPage.Survival;
            AddTradeOff(Survival, 1, ThickSkin, "Thick Skin", "Толстая кожа",
                "-12% damage taken", "8% slower sprint", "-12% получаемого урона", "Бег на 8% медленнее", (Fx.DamageTaken, 0.88f), (Fx.SprintSpeed, 0.92f));
            AddTradeOff(Survival, 1, Sprinter, "Sprinter", "Спринтер",
                "+10% sprint speed", "Sprinting costs 15% more stamina", "+10% скорости бега", "Бег тратит на 15% больше стамины", (Fx.SprintSpeed, 1.1f), (Fx.SprintStamina, 1.15f));
            AddTradeOff(Survival, 2, Juggernaut, "Juggernaut", "Джаггернаут",
                "-25% damage taken", "15% slower walking, sprinting and crouching",
                "-25% получаемого урона", "Ходьба, бег и присед на 15% медленнее",
                (Fx.DamageTaken, 0.75f), (Fx.MoveSpeed, 0.85f), (Fx.SprintSpeed, 0.85f), (Fx.CrouchSpeed, 0.85f));
            AddTradeOff(Survival, 2, Daredevil, "Daredevil", "Сорвиголова",
                "+20% walking, sprinting and crouching speed", "+20% damage taken",
                "+20% скорости ходьбы, бега и приседа", "+20% получаемого урона",
                (Fx.MoveSpeed, 1.2f), (Fx.SprintSpeed, 1.2f), (Fx.CrouchSpeed, 1.2f), (Fx.DamageTaken, 1.2f));
            AddTradeOff(Survival, 2, SecondHeart, "Second Heart", "Второе сердце",
                "HP Regeneration works twice as fast", "Health packs heal you 30% less",
                "Регенерация HP работает вдвое быстрее", "Аптечки лечат вас на 30% меньше",
                (Fx.Regen, 2f), (Fx.MedkitHeal, 0.7f));
            // Special is set on the returned TradeOff, not on the SkillNode. The once-per-level
            // rescue has no Fx entry, so only the 0.7 Stamina drawback is passed to Define.
            AddTradeOff(Survival, 3, LastStand, "Last Stand", "Последний рубеж",
                "Once per level, a hit that would kill you leaves you at 1 HP", "-30% max stamina",
                "Раз за уровень удар, который убил бы вас, оставляет 1 HP", "-30% максимальной стамины",
                (Fx.Stamina, 0.7f)).Special = true;
            AddTradeOff(Survival, 3, GhostRunner, "Ghost Runner", "Призрак",
                "Monsters hear you 30% less; +15% crouching speed", "+15% damage taken",
                "Монстры слышат вас на 30% хуже; +15% скорости в присяде", "+15% получаемого урона",
                (Fx.NoiseOut, 0.7f), (Fx.CrouchSpeed, 1.15f), (Fx.DamageTaken, 1.15f));

            // Recon is its own page. These trade-offs are the only Add calls with that page in
            // this class.
            const SkillPage Recon = SkillPage.Recon;
            AddTradeOff(Recon, 1, Floodlight, "Floodlight", "Широкий луч",
                "Flashlight beam 40% wider", "Beam 25% dimmer and shorter",
                "Луч фонарика на 40% шире", "Луч на 25% тусклее и короче",
                (Fx.BeamWidth, 1.4f), (Fx.BeamRange, 0.75f), (Fx.BeamLight, 0.75f));
            AddTradeOff(Recon, 1, Spotlight, "Spotlight", "Дальний луч",
                "Flashlight reaches 40% farther and is 25% brighter", "Beam 30% narrower",
                "Фонарик светит на 40% дальше и на 25% ярче", "Луч на 30% уже",
                (Fx.BeamRange, 1.4f), (Fx.BeamLight, 1.25f), (Fx.BeamWidth, 0.7f));
            AddTradeOff(Recon, 2, Scout, "Scout", "Разведчик",
                "+50% Autoscan reach", "Monsters hear you 15% more",
                "+50% радиуса автоскана", "Монстры слышат вас на 15% лучше",
                (Fx.ScanRange, 1.5f), (Fx.NoiseOut, 1.15f));
            // Echo Ping passes no effect pairs, so the params array reaching Define is empty. Both
            // its benefit and its drawback are carried by the Special flag and the text.
            AddTradeOff(Recon, 2, EchoPing, "Echo Ping", "Эхо-пинг",
                "Your pings show monsters within 8 m on your map while the ping lasts",
                "Monsters near the spot you ping come to look",
                "Пока действует метка, на карте видны монстры в радиусе 8 м от неё",
                "Монстры поблизости идут проверить отмеченное место").Special = true;
            AddTradeOff(Recon, 3, Oracle, "Oracle", "Оракул",
                "Your map shows every valuable on the level, found or not", "+20% damage taken",
                "Ваша карта показывает все ценности уровня, найденные или нет", "+20% получаемого урона",
                (Fx.DamageTaken, 1.2f)).Special = true;
            // Hunter's Eye also passes no effect pairs and relies entirely on Special.
            AddTradeOff(Recon, 3, HuntersEye, "Hunter's Eye", "Глаз охотника",
                "Monster dots on your map; pings show monster HP, threat tier and distance, as if you had those perks",
                "Crouching and crawling no longer hide you from monsters' eyes",
                "Карта показывает монстров, а метки — их здоровье, уровень угрозы и расстояние", "Монстры видят вас, даже когда вы крадётесь или ползёте").Special = true;

            //Utility page for everything else.
            const SkillPage Utility = SkillPage.Utility;
            // Here too, the text reads ToolBattery as a reciprocal. 1 / 1.25 = 0.8 gives "20%
            // shorter", and Drone Jockey's 0.8 gives 1 / 0.8 = 1.25, "25% longer".
            AddTradeOff(Utility, 1, Tinkerer, "Tinkerer", "Самоделкин",
                "Battery items drain 20% slower", "Drone batteries last 20% shorter",
                "Предметы с батареей разряжаются на 20% медленнее", "Батареи дронов на 20% короче",
                (Fx.BatterySpeed, 0.8f), (Fx.ToolBattery, 1.25f));
            AddTradeOff(Utility, 1, DroneJockey, "Drone Jockey", "Дронщик",
                "Drone batteries last 25% longer", "Battery items drain 15% faster",
                "Батареи дронов на 25% дольше", "Предметы с батареей разряжаются на 15% быстрее",
                (Fx.ToolBattery, 0.8f), (Fx.BatterySpeed, 1.15f));
            AddTradeOff(Utility, 2, MedicsOath, "Medic's Oath", "Клятва медика",
                "Field Medic gives teammates 50% more", "Health packs heal you 25% less",
                "Полевой медик даёт союзникам на 50% больше", "Аптечки лечат вас на 25% меньше",
                (Fx.FieldMedic, 1.5f), (Fx.MedkitHeal, 0.75f));
            // LuckyFinder carries 1f as one extra level, per the text, not as a factor.
            // CrystalCharge 0.5 is the halving.
            AddTradeOff(Utility, 2, FortuneSeeker, "Fortune Seeker", "Искатель удачи",
                "Skill boxes roll as if you had one more Lucky Finder level",
                "Battery crystals give you half the charge",
                "Ящики навыков дают очки так, словно у «Везунчика» на один уровень больше", "Энергокристаллы дают вам вдвое меньше заряда",
                (Fx.LuckyFinder, 1f), (Fx.CrystalCharge, 0.5f));
            AddTradeOff(Utility, 3, Overclock, "Overclock", "Разгон",
                "Battery items and guns drain 30% slower", "-20% grab strength",
                "Предметы с батареей и оружие разряжаются на 30% медленнее", "-20% силы захвата",
                (Fx.BatterySpeed, 0.7f), (Fx.BatteryMax, 0.7f), (Fx.Weight, 0.8f));
            AddTradeOff(Utility, 3, Salvager, "Salvager", "Сборщик",
                "Loot you hold loses 30% less value when it breaks", "You move 10% slower while holding loot",
                "Лут в руках теряет на 30% меньше ценности при поломке", "Пока держите лут, вы двигаетесь на 10% медленнее",
                (Fx.BreakLoss, 0.7f), (Fx.LootRunSpeed, 0.9f));
        }

        //A trade-off node is an ordinary purchase that also registers its effects with TradeOffRules.
        private static TradeOff AddTradeOff(SkillPage page, int tier, string id, string name, string nameRu, string up, string down, string upRu, string downRu,
            params (Fx effect, float value)[] effects)
        {
            // The node's cost equals its tier, it has one level, and it is always a root with no
            // prerequisite. Its branch label comes from TradeOffRules.Branch(tier). For example,
            // Sharpshooter is tier 3, so it costs 3 points.
            SkillNode node = Add(page, TradeOffRules.Branch(tier), id, name, nameRu, tier, 1, root: true);
            // A nonzero Tier is what marks the node as a trade-off. PageCost counts only one node
            // per tier, and NormalPageCost leaves trade-offs out entirely.
            node.Tier = tier;
            // Define receives the English up and down texts and the effect pairs, and returns a
            // TradeOff. The Russian texts are attached afterwards on that returned object.
            TradeOff tradeOff = TradeOffRules.Define(id, tier, up, down, effects);
            tradeOff.UpRu = upRu;
            tradeOff.DownRu = downRu;
            // Returning the TradeOff rather than the node lets callers chain .Special = true onto
            // the call.
            return tradeOff;
        }

        //Status durations share one 8 s cap (StatusCapSeconds); perks that stretch a duration move it towards the cap.
        //compress instead pulls a duration that starts above the cap down towards it.
        internal static float StatusSeconds(float baseSeconds, int level, int maxLevel, bool compress = false)
        {
            // No levels, or a zero or negative maxLevel, returns the base duration unchanged. This
            // also avoids dividing by a zero maxLevel.
            if (level <= 0 || maxLevel <= 0) return baseSeconds;
            // f is the fraction of the way to the cap, clamped to 1. For example, level 1 of 2
            // gives 0.5, and level 3 of 2 gives 1.
            float f = Math.Min(1f, level / (float)maxLevel);
            // In compress mode, only a duration above 8 s moves, and it moves down. A 10 s base at
            // f = 0.5 becomes 10 - 2 * 0.5 = 9 s, and at f = 1 it becomes exactly 8 s. A base at
            // or below 8 s is returned unchanged.
            if (compress) return baseSeconds > StatusCapSeconds ? baseSeconds - (baseSeconds - StatusCapSeconds) * f : baseSeconds;
            // Without compress, only a duration below 8 s moves, and it moves up. A 4 s base at f
            // = 0.5 becomes 4 + 4 * 0.5 = 6 s. A base of 8 s or more is returned unchanged, so
            // this path never shortens anything.
            return baseSeconds < StatusCapSeconds ? baseSeconds + (StatusCapSeconds - baseSeconds) * f : baseSeconds;
        }

        private static SkillNode Add(SkillPage page, string branch, string id, string name, string nameRu, int cost, int maxLevel, string requires = null, bool root = false)
        {
            // Nodes built here leave Tier at its default and QuestOnly, RequiresMaxed and Vanilla
            // unset. Callers set those on the returned node afterwards.
            SkillNode n = new SkillNode
            {
                Id = id,
                Page = page,
                Branch = branch,
                Name = name,
                NameRu = nameRu,
                Cost = cost,
                MaxLevel = maxLevel,
                Requires = requires == null ? Array.Empty<string>() : new[] { requires },
                Root = root
            };
            // Appending to Nodes fixes the registry order that All, QuestPerk and the cost sums
            // see. The ById insert then rejects a duplicate id by throwing.
            Nodes.Add(n);
            ById.Add(id, n);
            return n;
        }

        //Quest-only nodes in registry order; the list is built on first use.
        internal static SkillNode QuestPerk(int index)
        {
            // The scan runs only while the list is empty, and it keeps QuestOnly nodes in registry
            // order. With the current registrations that is CartHandling at index 0 through
            // MendingSurge at index 9.
            if (QuestPerks.Count == 0) foreach (SkillNode n in Nodes) if (n.QuestOnly) QuestPerks.Add(n);
            // Out-of-range indices, negative or at least Count, return null rather than throwing.
            // For example, index 10 returns null with ten quest perks.
            return index >= 0 && index < QuestPerks.Count ? QuestPerks[index] : null;
        }

        internal static int QuestPerkIndex(string id)
        {
            // The returned node is discarded. The call only forces the lazy fill so that FindIndex
            // searches a populated list.
            QuestPerk(0); //Builds the list on first use.
            // Returns -1 when no quest perk has this id, including ids of ordinary nodes and a
            // null id. The == comparison is ordinal, matching ById.
            return QuestPerks.FindIndex(n => n.Id == id);
        }

        internal static int TotalCost()
        {
            int t = 0;
            // Sums PageCost over every value that Enum.GetValues returns for SkillPage. A page
            // with no nodes adds 0, and trade-offs are counted one per tier on each page.
            foreach (SkillPage page in Enum.GetValues(typeof(SkillPage))) t += PageCost(page);
            return t;
        }

        internal static int PageCost(SkillPage page)
        {
            int t = 0;
            // The set records the trade-off tiers already counted on this page. It is rebuilt on
            // every call.
            HashSet<int> seen = new HashSet<int>();
            foreach (SkillNode n in Nodes)
            {
                if (n.Page != page) continue;
                // Ordinary nodes, including the quest-only ones, add their full TotalCost.
                if (n.Tier == 0) t += n.TotalCost; //Ordinary node: ranks sum to its full cost.
                else if (seen.Add(n.Tier)) t += n.TotalCost; //A trade-off tier counts once per page.
            }
            // On Combat, the tiers 1, 2 and 3 are first seen at Gunner's Focus, Glass Cannon and
            // Sharpshooter. Bruiser, Overdrive and Berserker then add nothing, so the total counts
            // one trade-off per tier.
            return t;
        }

        //Cost of the ordinary nodes only, without trade-offs and quest-only perks.
        internal static int NormalPageCost(SkillPage page)
        {
            int t = 0;
            // Requires both Tier 0 and not QuestOnly. On the Specials page this sums to 0, since
            // every node there is quest-only.
            foreach (SkillNode n in Nodes) if (n.Page == page && n.Tier == 0 && !n.QuestOnly) t += n.TotalCost;
            return t;
        }
    }
}
