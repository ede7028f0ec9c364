// Stand-in for Valheim's own classes (global namespace, as in the game): the character's profile and
// statistics, the achievement catalog and its gate, the menus, HUD, input, prefabs and localization.
// The host sets the game's state through the public static and instance fields.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Game state is held in public fields and static singletons that callers fill in directly. A
/// PlayerProfile builds one PlayerStats for each Achievement.Difficulty value, and each PlayerStats
/// holds five enemy dictionaries, one for each EnemyModifier in that order. ObjectDB and ZNetScene
/// find a GameObject by exact name and skip null entries. Localization replaces each $word token
/// with its translation and leaves unknown tokens as written. Menu becomes visible when Escape is
/// pressed in Update, and InventoryGui.Hide clears both of its flags. CanGetAchievements,
/// OnOpenAchievements and Menu.Update carry NoInlining so the JIT keeps them as separate methods
/// that Harmony prefixes can attach to.
/// </summary>
public class Game
{
    public static Game instance;
    public static bool isModded;
    public PlayerProfile m_playerProfile;

    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

public class PlayerProfile
{
    public long m_playerID;
    public string m_playerName;
    public PlayerStats[] m_playerStats;

    public PlayerProfile(long id, string name)
    {
        m_playerID = id;
        m_playerName = name;
        m_playerStats = new PlayerStats[Enum.GetValues(typeof(Achievement.Difficulty)).Length];
        for (int i = 0; i < m_playerStats.Length; i++) m_playerStats[i] = new PlayerStats();
    }

    public long GetPlayerID() => m_playerID;
    public string GetName() => m_playerName;

    public class PlayerStats
    {
        public Dictionary<PlayerStatType, float> m_stats = new Dictionary<PlayerStatType, float>();
        public Dictionary<string, float> m_knownWorlds = new Dictionary<string, float>();
        public Dictionary<string, float> m_knownWorldKeys = new Dictionary<string, float>();
        public Dictionary<string, float> m_knownCommands = new Dictionary<string, float>();
        public Dictionary<string, float>[] m_enemyStats =
        {
            new Dictionary<string, float>(), new Dictionary<string, float>(), new Dictionary<string, float>(),
            new Dictionary<string, float>(), new Dictionary<string, float>()
        };
        public Dictionary<string, float> m_itemPickupStats = new Dictionary<string, float>();
        public Dictionary<string, float> m_itemCraftStats = new Dictionary<string, float>();
        public Dictionary<string, float> m_foodEatenStats = new Dictionary<string, float>();
        public Dictionary<string, float> m_pickableStats = new Dictionary<string, float>();
        public Dictionary<string, float> m_piecesPlacedStats = new Dictionary<string, float>();
    }
}

public enum PlayerStatType
{
    Jumps, WorldLoads, DoorsOpened, DoorsClosed, ItemStandUses, ArmorStandUses, EnemyKills, EnemyKillsLastHits,
    EnemyHits, PlayerHits, PlayerKills, HitsTakenEnemies, HitsTakenPlayers, BossKills, BossLastHits, BossKillSolo,
    BossKillMultiplayer, ArrowsShot, SkeletonSummons, UseGuardianPower, UsePowerEikthyr, UsePowerElder,
    UsePowerBonemass, UsePowerModer, UsePowerYagluth, UsePowerQueen, UsePowerAshlands, UsePowerDeepNorth, Deaths,
    Sleep, ConsecutiveDaysSurvived, ConsecutiveDaysSurvivedMax, CreatureTamed, TamedPetting, TamedCommand,
    TombstonesOpenedOwn, TombstonesOpenedOther, DeathByUndefined, DeathByEnemyHit, DeathByPlayerHit, DeathByFall,
    DeathByDrowning, DeathByBurning, DeathByFreezing, DeathByPoisoned, DeathBySmoke, DeathByWater,
    DeathByEdgeOfWorld, DeathByImpact, DeathByCart, DeathByTree, DeathBySelf, DeathByStructural, DeathByTurret,
    DeathByBoat, DeathByStalagtite, DeathByCatapult, DeathByCinderFire, DeathByAshlandsOcean, DeathByIncinerator,
    DeathByDrawBridge, DeathByAshlandsLava, DistanceTraveled, DistanceWalk, DistanceRun, DistanceSail, DistanceAir,
    DistanceSailHelm, PortalsUsed, PortalDungeonIn, PortalDungeonOut, TreasureBuriedFound, TreasureDungeonFound,
    TreasureLocationFound, LeviathanSink, LavaLeviathanSink, ExploreNorth, ExploreSouth, ExploreEast, ExploreWest,
    ExploreNorthNoMap, ExploreSouthNoMap, ExploreEastNoMap, ExploreWestNoMap, CraftsOrUpgrades, Crafts, Upgrades,
    CraftFood, CraftFoodBonus, CraftGrill, CraftGrillBurnt, CraftGrillBonus, CraftWeapon, CraftArmor, CraftTrinket,
    CraftAmmo, CraftMaterial, CraftTool, CraftTorch, CraftBait, CraftOther, ItemsPickedUp, TreeChops, Tree,
    LogChops, Logs, MineHits, Mines, TreeFir, TreeOak, TreePine, TreeAshlands, TreeYggdrasilShoot, TreeSwamp,
    TreeBeech, TreeBirch, TreeSnowFir, TreeSnowPine, BeesHarvested, SapHarvested, FishHooked, FishLost, FishCaught,
    FishCaughtTier0, FishCaughtTier1, FishCaughtTier2, FishCaughtTier3, FishCaughtTier4, FishCaughtTier5,
    FishCaughtTier6, Builds, BuiltPieces, BuildPiecesRemoved, MaxComfort, FoodEaten, HarvestCrop, HarvestBerry,
    HarvestMushroom, HarvestVine, HarvestBonus
}

public class Achievements
{
    public static Achievements m_instance;
    public static bool m_platformInitialized;
    public List<AchievementList> m_achievementLists = new List<AchievementList>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanGetAchievements() => !Game.isModded;
}

public class AchievementList
{
    public List<Achievement> m_achievements = new List<Achievement>();
}

public class Achievement
{
    public enum Difficulty { Normal, Hard, VeryHard }
    public enum StatOperator { AtLeast, AtMost, Equal, NotEqual }
    public enum EnemyModifier { Total, Unarmed, Magic, Ranged, Melee }

    public class PlayerStatRequirement
    {
        public PlayerStatType m_stat;
        public float m_amountAboveEquals;
    }

    public class DictStatRequirement
    {
        public string m_stat;
        public float m_amount;
        public StatOperator m_operator;
    }

    public class EnemyStatRequirement : DictStatRequirement
    {
        public EnemyModifier m_modifier;
    }

    public string m_id;
    public string m_name;
    public string m_description;
    public Sprite m_icon;
    public bool m_unlocked;
    public bool m_isSecret;
    public Difficulty m_difficultyRequirement;
    public bool m_lenientBuildAchievement;
    public List<PlayerStatRequirement> m_statTrigger;
    public List<DictStatRequirement> m_knownWorldTriggers;
    public List<DictStatRequirement> m_knownWorldKeysTriggers;
    public List<DictStatRequirement> m_knownCommandsTriggers;
    public List<EnemyStatRequirement> m_enemyStatsTriggers;
    public List<DictStatRequirement> m_itemPickupTriggers;
    public List<DictStatRequirement> m_itemCraftTriggers;
    public List<DictStatRequirement> m_foodEatenTriggers;
    public List<DictStatRequirement> m_pickableTriggers;
    public List<DictStatRequirement> m_piecePlacedTriggers;
    public List<Achievement> m_otherAchievementTriggers;
}

public class Character : MonoBehaviour { public string m_name; }

public class Player : Character { public static Player m_localPlayer; }

public class Piece : MonoBehaviour { public string m_name; }

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData { public string m_name; }
    }
}

public class ObjectDB
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item != null && item.name == name);
}

public class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab != null && prefab.name == name);
}

public class Localization
{
    public static Localization instance;
    public Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)",
        token => m_translations.TryGetValue(token.Groups[1].Value, out string word) ? word : token.Value);
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public bool m_visible;

    public static bool IsVisible() => instance != null && instance.m_visible;

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.Escape)) m_visible = true;
    }
}

public class Console
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Chat
{
    public static Chat instance;
    public bool m_focused;

    public bool HasFocus() => m_focused;
}

public class TextInput
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public bool m_visible;
    public bool m_achievementsOpen;

    public static bool IsVisible() => instance != null && instance.m_visible;

    private void Awake() => instance = this;

    public void Show() => m_visible = true;

    public void Hide() => m_visible = m_achievementsOpen = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnOpenAchievements() => m_achievementsOpen = true;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;

    private void Awake() => instance = this;

    public bool IsVisible() => m_rootObject != null && m_rootObject.activeInHierarchy;
}

public static class ZInput
{
    public static bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);
    public static bool GetKey(KeyCode key) => Input.GetKey(key);
    public static bool GetButtonDown(string name) => Input.GetButtonDown(name);
}
