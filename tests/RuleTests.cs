/*
 * These tests call the plugin's helpers directly with hand-made values: achievement comparison and
 * lenient math, statistic formatting, building and searching, explorer labels, tracker text and
 * list visibility. The last test runs AchievementReader against game singletons filled in by hand.
 * The assembly attribute below turns off parallel runs because these tests and JobTests set the
 * same static state, such as Game.instance and CultureInfo.CurrentCulture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RunestoneRecords.Tests
{
    /// <summary>The rules the jobs rest on, each group through the project's own code.</summary>
    public class RuleTests
    {
        [Fact]
        public void AchievementMathComparesOnlyRecordedValues()
        {
            // Arguments read as value, target, operator and whether the value is recorded. The
            // results follow StatOperator's order: 0 at least, 1 at most, 2 equal, 3 not equal. An
            // operator outside that range is never met.
            Assert.True(AchievementMath.Met(5, 5, 0, true));
            Assert.True(AchievementMath.Met(3, 5, 1, true));
            Assert.False(AchievementMath.Met(4, 5, 2, true));
            Assert.True(AchievementMath.Met(4, 5, 3, true));
            Assert.False(AchievementMath.Met(5, 5, 7, true));
            // An unrecorded value is never met, even 0 against 0. NaN fails every operator,
            // including not-equal.
            Assert.False(AchievementMath.Met(0, 0, 1, false));
            Assert.False(AchievementMath.Met(float.NaN, 5, 3, true));
            // For at-least, the fraction is value over target: 30 / 120 = 0.25. A broken at-most
            // bound gives 0, and so does an unrecorded value.
            Assert.Equal(0.25f, AchievementMath.Fraction(30, 120, 0, true));
            Assert.Equal(0f, AchievementMath.Fraction(6, 5, 1, true));
            Assert.Equal(0f, AchievementMath.Fraction(30, 120, 0, false));
        }

        [Fact]
        public void LenientAllowanceCapsEachShareAndNeedsTheTotal()
        {
            // Each share is value over target with a cap. The expected 0.875 is what a cap of 1.15
            // gives: (1.15 + 0.6) / 2, which falls short of 1.
            var capped = new[] { Tuple.Create(150f, 100f), Tuple.Create(60f, 100f) };
            Assert.Equal(0.875f, AchievementMath.LenientFraction(capped));
            Assert.False(AchievementMath.LenientMet(capped));
            var exact = new[] { Tuple.Create(100f, 100f), Tuple.Create(100f, 100f) };
            Assert.Equal(1f, AchievementMath.LenientFraction(exact));
            Assert.True(AchievementMath.LenientMet(exact));
            // Overshoot within the cap can cover a shortfall elsewhere: (1.15 + 0.9) / 2 = 1.025.
            Assert.True(AchievementMath.LenientMet(new[] { Tuple.Create(115f, 100f), Tuple.Create(90f, 100f) }));
        }

        [Fact]
        public void StatisticsFormattingShowsDashesDistancesAndLongDurations()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Missing values and NaN both show a dash.
            Assert.Equal("—", StatisticsFormatting.Format(null, StatisticFormat.Number));
            Assert.Equal("—", StatisticsFormatting.Format(double.NaN, StatisticFormat.Distance));
            // Distances below 1000 m show metres with one decimal, while 1500 becomes 1.50 km.
            Assert.Equal("999.0 m", StatisticsFormatting.Format(999, StatisticFormat.Distance));
            Assert.Equal("1.50 km", StatisticsFormatting.Format(1500, StatisticFormat.Distance));
            // Durations drop the fraction, not round it, and let hours pass 24: 90061 s is 25 h 1
            // min 1 s. Negative durations clamp to zero.
            Assert.Equal("25:01:01", StatisticsFormatting.Format(90061.7, StatisticFormat.Duration));
            Assert.Equal("00:00:00", StatisticsFormatting.Format(-5, StatisticFormat.Duration));
            // Plain numbers round to whole units with group separators, so 1234.6 gives 1,235.
            Assert.Equal("1,235", StatisticsFormatting.Format(1234.6, StatisticFormat.Number));
        }

        [Fact]
        public void StatisticsBuilderKeepsAbsentApartFromEmptyAndFindsCreaturesUnderOneMethod()
        {
            // Null stats and collections make every record absent, and absent records show a dash.
            var absent = StatisticsBuilder.Build(1, "A", null, null, null, key => key);
            Assert.Equal("—", absent.ById["stat:Jumps"].Display);
            Assert.Equal("—", absent.ById["worlds:count"].Display);
            var enemies = new List<IDictionary<string, float>> { new Dictionary<string, float>(), null, null, new Dictionary<string, float> { ["Neck"] = 2 } };
            // Empty dictionaries count as present, so counts read 0 instead of a dash. The last
            // argument localizes labels, here by adding "The ".
            var empty = StatisticsBuilder.Build(1, "A", new Dictionary<string, float>(),
                new Dictionary<string, IDictionary<string, float>> { ["worlds"] = new Dictionary<string, float>() }, enemies, key => "The " + key);
            Assert.Equal("0", empty.ById["stat:Jumps"].Display);
            Assert.Equal("0", empty.ById["worlds:count"].Display);
            // Neck is recorded only in the fourth enemy dictionary but still appears exactly once.
            // Its own value comes from the first, empty dictionary, hence 0.
            StatisticRecord neck = Assert.Single(empty.ById["enemies"].Breakdown);
            Assert.Equal("The Neck", neck.Label);
            Assert.Equal("0", neck.Display);
            // The four per-method entries follow the dictionaries after the first. Null
            // dictionaries and the missing fifth give dashes, and the fourth gives 2.
            Assert.Equal(new[] { "—", "—", "2", "—" }, neck.Breakdown.Select(m => m.Display));
        }

        [Fact]
        public void StatisticsQueryMatchesThroughLabelsAndBreakdowns()
        {
            var wood = new StatisticRecord("w", "Wood", "Gathering & Fishing", 1);
            var stone = new StatisticRecord("s", "Stone", "Gathering & Fishing", 1);
            var pickups = new StatisticRecord("p", "Items picked up", "Gathering & Fishing", 2, breakdown: new[] { wood, stone });
            // Queries are trimmed and case-insensitive, and they match breakdown labels too.
            Assert.True(StatisticsQuery.Matches(pickups, "  WOOD "));
            Assert.False(StatisticsQuery.Matches(pickups, "flint"));
            // Children returns only the matching children, or all of them when the parent's own
            // label matches.
            Assert.Equal(new[] { wood }, StatisticsQuery.Children(pickups, "wood"));
            Assert.Equal(2, StatisticsQuery.Children(pickups, "picked").Count());
        }

        [Fact]
        public void ExplorerStatDisplayNamesEachDirectionAndCapsProgress()
        {
            // The direction and the NoMap suffix become words, and the value is capped at the
            // target: 1500 of 1000 shows 1000 / 1000.
            Assert.True(ExplorerStatDisplay.TryFormat("ExploreEastNoMap", 1500, 1000, out string label, out string value));
            Assert.Equal("Explore East without map", label);
            Assert.Equal("1000 / 1000", value);
            Assert.True(ExplorerStatDisplay.TryFormat("ExploreWest", 2.5f, 10, out label, out value));
            Assert.Equal("Explore West", label);
            Assert.Equal("2.5 / 10", value);
            // Stats that are not exploration ones return false and are left to other formatting.
            Assert.False(ExplorerStatDisplay.TryFormat("Jumps", 1, 1, out label, out value));
        }

        [Fact]
        public void TrackerRequirementsFallBackToTheSummary()
        {
            var met = new CriterionProgress("Jumps", "5 / 5", 1, true, false);
            var locked = new AchievementProgress("a", "A", "", "General", "Normal", null, false, new[] { met, met }, 0);
            // A locked record whose requirements are all met still shows the count summary. An
            // unlocked record shows Completed.
            Assert.Equal("2 / 2 requirements", TrackerRequirements.Format(locked).Text);
            Assert.Equal("Completed", TrackerRequirements.Format(new AchievementProgress("b", "B", "", "General", "Normal", null, true, new[] { met }, 1)).Text);
        }

        [Fact]
        public void VisibilityHidesOnlyLockedSecretsAndCompletedOnRequest()
        {
            var open = new CriterionProgress("a", "0 / 1", 0, false, false);
            var done = new CriterionProgress("b", "1 / 1", 1, true, false);
            var secret = new AchievementProgress("s", "S", "", "General", "Normal", null, false, new[] { done, open }, 0, true);
            var unlocked = new AchievementProgress("u", "U", "", "General", "Normal", null, true, new CriterionProgress[0], 1, true);
            // With hide-locked-secrets on, a locked secret is hidden but an unlocked one stays.
            // With hide-completed on, the unlocked one is hidden instead.
            Assert.False(AchievementVisibility.IsVisibleInList(secret, true, false));
            Assert.True(AchievementVisibility.IsVisibleInList(secret, false, true));
            Assert.True(AchievementVisibility.IsVisibleInList(unlocked, true, false));
            Assert.False(AchievementVisibility.IsVisibleInList(unlocked, false, true));
            // Only unmet requirements remain visible, so of [met, unmet] only index 1 is left.
            Assert.Equal(new[] { 1 }, AchievementVisibility.VisibleCriterionIndexes(secret, true));
            var pins = new List<string> { "s", "u", "gone" };
            // Pins for records hidden by the same flag are removed and counted. Ids with no record
            // at all, such as gone, are kept.
            Assert.Equal(1, AchievementVisibility.RemoveHiddenPins(pins, new AchievementSnapshot(new[] { secret, unlocked }, null, 1), true));
            Assert.Equal(new[] { "u", "gone" }, pins);
        }
    
        [Fact]
        public void AchievementReaderKeepsFirstIdsAndMarksWhatIsMissing()
        {
            Game.instance = new Game { m_playerProfile = new PlayerProfile(5, "Runa") };
            PlayerProfile.PlayerStats normal = Game.instance.m_playerProfile.m_playerStats[0];
            // Cutting the profile to one PlayerStats leaves only Normal statistics, so the Hard
            // achievement has none to read.
            Game.instance.m_playerProfile.m_playerStats = new[] { normal };
            // Index 4 is Melee's position in EnemyModifier.
            normal.m_enemyStats[4]["Boar"] = 3;
            // Translations are looked up by the token after $, so $enemy_boar becomes Boar.
            Localization.instance = new Localization { m_translations = { ["enemy_boar"] = "Boar", ["ach_a"] = "First", ["item_club"] = "Club" } };
            ZNetScene.instance = new ZNetScene();
            ObjectDB.instance = new ObjectDB();
            GameObject boar = new GameObject("Boar");
            boar.AddComponent<Character>().m_name = "$enemy_boar";
            ZNetScene.instance.m_prefabs.Add(boar);
            GameObject club = new GameObject("Club");
            club.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_club";
            ObjectDB.instance.m_items.Add(club);
            var first = new Achievement
            {
                m_id = "a", m_name = "$ach_a",
                m_enemyStatsTriggers = new List<Achievement.EnemyStatRequirement>
                {
                    new Achievement.EnemyStatRequirement { m_stat = "Boar", m_amount = 3, m_modifier = Achievement.EnemyModifier.Melee },
                    new Achievement.EnemyStatRequirement { m_stat = "Boar", m_amount = 1, m_modifier = (Achievement.EnemyModifier)9 },
                },
                m_itemCraftTriggers = new List<Achievement.DictStatRequirement>
                {
                    new Achievement.DictStatRequirement { m_stat = "Club", m_amount = 2, m_operator = Achievement.StatOperator.AtMost },
                    new Achievement.DictStatRequirement { m_stat = "Pickable_Mushroom", m_amount = 1 },
                },
            };
            var hard = new Achievement { m_id = "h", m_difficultyRequirement = Achievement.Difficulty.Hard };
            Achievements.m_instance = new Achievements();
            // The second achievement reuses id a and is dropped; the first one is kept.
            Achievements.m_instance.m_achievementLists.Add(new AchievementList { m_achievements = { first, new Achievement { m_id = "a", m_name = "Again" }, hard } });
            Achievements.m_platformInitialized = false;
            // Before the platform is initialized, the reader returns no achievements.
            Assert.Empty(new AchievementReader().Read().Items);

            Achievements.m_platformInitialized = true;
            AchievementSnapshot snapshot = new AchievementReader().Read();
            Assert.Equal(new[] { "a", "h" }, snapshot.Items.Select(i => i.Id));
            AchievementProgress read = snapshot.ById["a"];
            Assert.Equal("First", read.Name);
            Assert.Equal("Combat", read.Category);
            // Labels combine the localized creature and the modifier, falling back to the raw
            // number when the modifier is out of range. A prefab that cannot be found keeps its
            // id, with underscores turned into spaces.
            Assert.Equal(new[] { "Boar — Melee", "Boar — 9", "Craft Club", "Craft Pickable Mushroom" }, read.Criteria.Select(c => c.Label));
            // Only the melee boar kills are met. The unknown modifier and the unrecorded crafts
            // are not.
            Assert.Equal(new[] { true, false, false, false }, read.Criteria.Select(c => c.Met));
            // An unrecorded craft still displays 0 against the at-most bound of 2, even though it
            // is not met.
            Assert.Equal("0 ≤ 2", read.Criteria[2].Value);
            // Missing Hard statistics reduce that achievement to a single unavailable criterion.
            Assert.Equal("Character statistics unavailable", Assert.Single(snapshot.ById["h"].Criteria).Label);
        }
    }
}
