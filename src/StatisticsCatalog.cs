/*
 * Holds the fixed category list and the ordered scalar definitions that StatisticsBuilder walks to
 * emit one row per definition, in this order. Each definition pairs a raw key, which is looked up
 * verbatim in the scalars dictionary, with a display label, a category and a display format. Every
 * category used by a definition here, or by a collection or enemy row in the builder, is an entry
 * of Categories. "All" is the only entry that no definition or builder row uses.
 */
using System.Collections.Generic;
using System;

namespace RunestoneRecords
{
    /// <summary>
    /// Static, read-only data; nothing here changes after type initialization, so callers can share
    /// these lists freely.
    /// </summary>
    internal static class StatisticsCatalog
    {
        /// <summary>
        /// Array.AsReadOnly wraps the array so that IList mutation through this reference throws.
        /// The list order here is the order in which the categories are listed, and the strings
        /// must match the category names on definitions and builder rows exactly, including the
        /// ampersands and spacing.
        /// </summary>
        internal static readonly IReadOnlyList<string> Categories = Array.AsReadOnly(new[]
        {
            "All", "General", "Combat", "Survival", "Exploration",
            "Crafting", "Gathering & Fishing", "Building", "Food & Farming"
        });
        /// <summary>
        /// Shorthand factory that keeps each catalog line short. Format defaults to Number, so only
        /// the distance and duration entries below pass a format explicitly.
        /// </summary>
        private static StatisticDefinition D(string key, string label,
            string category, StatisticFormat format = StatisticFormat.Number)
        { return new StatisticDefinition(key, label, category, format); }
        /// <summary>
        /// The order here is the order of scalar rows, and each row id becomes "stat:" plus the
        /// key, so a repeated key would produce two rows with the same id. Keys must match the
        /// source dictionary exactly, because a misspelled key silently reads 0 rather than
        /// failing. Entries grouped under a category do not have to sit together, but they are kept
        /// in blocks here. Every key starting with "Explore" also receives the far-edge note in the
        /// builder.
        /// </summary>
        internal static readonly IReadOnlyList<StatisticDefinition> Scalars = Array.AsReadOnly(new[]
        {
            D("Jumps","Jumps","General"),D("WorldLoads","World loads","General"),
            D("DoorsOpened","Doors opened","General"),
            D("DoorsClosed","Doors closed","General"),
            D("ItemStandUses","Item stand uses","General"),
            D("ArmorStandUses","Armor stand uses","General"),

            D("EnemyKills","Enemy kills","Combat"),
            D("EnemyKillsLastHits","Enemy final blows","Combat"),
            D("EnemyHits","Hits on enemies","Combat"),
            D("PlayerHits","Hits on players","Combat"),
            D("PlayerKills","Player kills","Combat"),
            D("HitsTakenEnemies","Hits taken from enemies","Combat"),
            D("HitsTakenPlayers","Hits taken from players","Combat"),
            D("BossKills","Boss kills","Combat"),
            D("BossLastHits","Boss final blows","Combat"),
            D("BossKillSolo","Solo boss kills","Combat"),
            D("BossKillMultiplayer","Multiplayer boss kills","Combat"),
            D("ArrowsShot","Arrows fired","Combat"),
            D("SkeletonSummons","Skeletons summoned","Combat"),
            D("UseGuardianPower","Guardian powers used","Combat"),
            D("UsePowerEikthyr","Eikthyr power uses","Combat"),
            D("UsePowerElder","The Elder power uses","Combat"),
            D("UsePowerBonemass","Bonemass power uses","Combat"),
            D("UsePowerModer","Moder power uses","Combat"),
            D("UsePowerYagluth","Yagluth power uses","Combat"),
            D("UsePowerQueen","The Queen power uses","Combat"),
            D("UsePowerAshlands","Fader power uses","Combat"),
            D("UsePowerDeepNorth","Deep North power uses","Combat"),

            D("Deaths","Deaths","Survival"),
            D("Sleep","Times slept","Survival"),
            D("ConsecutiveDaysSurvived","Current survival streak (days)","Survival"),
            D("ConsecutiveDaysSurvivedMax","Longest survival streak (days)","Survival"),
            D("CreatureTamed","Creatures tamed","Survival"),
            D("TamedPetting","Tamed creatures petted","Survival"),
            D("TamedCommand","Commands given to tamed creatures","Survival"),
            D("TombstonesOpenedOwn","Own tombstones opened","Survival"),
            D("TombstonesOpenedOther","Other players' tombstones opened","Survival"),
            D("DeathByUndefined","Deaths: unknown cause","Survival"),
            D("DeathByEnemyHit","Deaths: enemy","Survival"),
            D("DeathByPlayerHit","Deaths: player","Survival"),
            D("DeathByFall","Deaths: falling","Survival"),
            D("DeathByDrowning","Deaths: drowning","Survival"),
            D("DeathByBurning","Deaths: burning","Survival"),
            D("DeathByFreezing","Deaths: freezing","Survival"),
            D("DeathByPoisoned","Deaths: poison","Survival"),
            D("DeathBySmoke","Deaths: smoke","Survival"),
            D("DeathByWater","Deaths: water","Survival"),
            D("DeathByEdgeOfWorld","Deaths: world edge","Survival"),
            D("DeathByImpact","Deaths: impact","Survival"),
            D("DeathByCart","Deaths: cart","Survival"),
            D("DeathByTree","Deaths: falling tree","Survival"),
            D("DeathBySelf","Deaths: self-inflicted","Survival"),
            D("DeathByStructural","Deaths: collapsing structure","Survival"),
            D("DeathByTurret","Deaths: turret","Survival"),
            D("DeathByBoat","Deaths: boat","Survival"),
            D("DeathByStalagtite","Deaths: stalactite","Survival"),
            D("DeathByCatapult","Deaths: catapult","Survival"),
            D("DeathByCinderFire","Deaths: cinder fire","Survival"),
            D("DeathByAshlandsOcean","Deaths: Ashlands ocean","Survival"),
            D("DeathByIncinerator","Deaths: obliterator","Survival"),
            D("DeathByDrawBridge","Deaths: drawbridge","Survival"),
            D("DeathByAshlandsLava","Deaths: lava","Survival"),

            D("DistanceTraveled","Total distance travelled","Exploration",StatisticFormat.Distance),
            D("DistanceWalk","Distance walked","Exploration",StatisticFormat.Distance),
            D("DistanceRun","Distance run","Exploration",StatisticFormat.Distance),
            D("DistanceSail","Distance sailed","Exploration",StatisticFormat.Distance),
            D("DistanceAir","Airborne distance","Exploration",StatisticFormat.Distance),
            D("DistanceSailHelm","Distance sailed at the helm","Exploration",StatisticFormat.Distance),
            D("PortalsUsed","Portals used","Exploration"),
            D("PortalDungeonIn","Dungeon entries","Exploration"),
            D("PortalDungeonOut","Dungeon exits","Exploration"),
            D("TreasureBuriedFound","Buried treasures found","Exploration"),
            D("TreasureDungeonFound","Dungeon treasures found","Exploration"),
            D("TreasureLocationFound","Location treasures found","Exploration"),
            D("LeviathanSink","Leviathans sunk","Exploration"),
            D("LavaLeviathanSink","Lava leviathans sunk","Exploration"),
            D("ExploreNorth","Explore North","Exploration",StatisticFormat.Duration),
            D("ExploreSouth","Explore South","Exploration",StatisticFormat.Duration),
            D("ExploreEast","Explore East","Exploration",StatisticFormat.Duration),
            D("ExploreWest","Explore West","Exploration",StatisticFormat.Duration),
            D("ExploreNorthNoMap","Explore North without map","Exploration",StatisticFormat.Duration),
            D("ExploreSouthNoMap","Explore South without map","Exploration",StatisticFormat.Duration),
            D("ExploreEastNoMap","Explore East without map","Exploration",StatisticFormat.Duration),
            D("ExploreWestNoMap","Explore West without map","Exploration",StatisticFormat.Duration),

            D("CraftsOrUpgrades","Crafts and upgrades","Crafting"),
            D("Crafts","Items crafted","Crafting"),
            D("Upgrades","Items upgraded","Crafting"),
            D("CraftFood","Food crafted","Crafting"),
            D("CraftFoodBonus","Food crafting bonuses","Crafting"),
            D("CraftGrill","Food cooked","Crafting"),
            D("CraftGrillBurnt","Food burnt","Crafting"),
            D("CraftGrillBonus","Cooking bonuses","Crafting"),
            D("CraftWeapon","Weapons crafted","Crafting"),
            D("CraftArmor","Armor crafted","Crafting"),
            D("CraftTrinket","Trinkets crafted","Crafting"),
            D("CraftAmmo","Ammunition crafted","Crafting"),
            D("CraftMaterial","Materials crafted","Crafting"),
            D("CraftTool","Tools crafted","Crafting"),
            D("CraftTorch","Torches crafted","Crafting"),
            D("CraftBait","Bait crafted","Crafting"),
            D("CraftOther","Other items crafted","Crafting"),

            D("ItemsPickedUp","Items picked up","Gathering & Fishing"),
            D("TreeChops","Tree chop hits","Gathering & Fishing"),
            D("Tree","Trees felled","Gathering & Fishing"),
            D("LogChops","Log chop hits","Gathering & Fishing"),
            D("Logs","Logs broken","Gathering & Fishing"),
            D("MineHits","Mining hits","Gathering & Fishing"),
            D("Mines","Mining objects broken","Gathering & Fishing"),
            D("TreeFir","Fir trees felled","Gathering & Fishing"),
            D("TreeOak","Oak trees felled","Gathering & Fishing"),
            D("TreePine","Pine trees felled","Gathering & Fishing"),
            D("TreeAshlands","Ashlands trees felled","Gathering & Fishing"),
            D("TreeYggdrasilShoot","Yggdrasil shoots felled","Gathering & Fishing"),
            D("TreeSwamp","Swamp trees felled","Gathering & Fishing"),
            D("TreeBeech","Beech trees felled","Gathering & Fishing"),
            D("TreeBirch","Birch trees felled","Gathering & Fishing"),
            D("TreeSnowFir","Snow fir trees felled","Gathering & Fishing"),
            D("TreeSnowPine","Snow pine trees felled","Gathering & Fishing"),
            D("BeesHarvested","Beehives harvested","Gathering & Fishing"),
            D("SapHarvested","Sap harvests","Gathering & Fishing"),
            D("FishHooked","Fish hooked","Gathering & Fishing"),
            D("FishLost","Fish lost","Gathering & Fishing"),
            D("FishCaught","Fish caught","Gathering & Fishing"),
            D("FishCaughtTier0","Fish caught: tier 0","Gathering & Fishing"),
            D("FishCaughtTier1","Fish caught: tier 1","Gathering & Fishing"),
            D("FishCaughtTier2","Fish caught: tier 2","Gathering & Fishing"),
            D("FishCaughtTier3","Fish caught: tier 3","Gathering & Fishing"),
            D("FishCaughtTier4","Fish caught: tier 4","Gathering & Fishing"),
            D("FishCaughtTier5","Fish caught: tier 5","Gathering & Fishing"),
            D("FishCaughtTier6","Fish caught: tier 6","Gathering & Fishing"),

            D("Builds","Build actions","Building"),
            D("BuiltPieces","Pieces built","Building"),
            D("BuildPiecesRemoved","Pieces removed","Building"),
            D("MaxComfort","Highest comfort","Building"),

            D("FoodEaten","Food consumed","Food & Farming"),
            D("HarvestCrop","Crops harvested","Food & Farming"),
            D("HarvestBerry","Berries harvested","Food & Farming"),
            D("HarvestMushroom","Mushrooms harvested","Food & Farming"),
            D("HarvestVine","Vines harvested","Food & Farming"),
            D("HarvestBonus","Harvest bonuses","Food & Farming"),
        });
    }
}
