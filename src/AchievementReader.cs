/*
 * Builds a snapshot of the live achievement catalog, with progress rows for each criterion of the
 * loaded character. Read first checks that the game, profile, achievement instance and a private
 * platform-ready flag are available, and returns a waiting snapshot otherwise. It then walks every
 * list and picks the character's statistics for each achievement's difficulty. The Add helpers
 * turn each requirement kind into labelled CriterionProgress rows, with met and fraction values
 * taken from AchievementMath. Names pass through ResolveName, Localize and Humanize, and Classify
 * files each achievement under a single category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace RunestoneRecords
{
    internal sealed class AchievementReader
    {
        /// <summary>
        /// The field is static, so it is read later with a null instance. If the lookup finds
        /// nothing, this stays null and Read keeps returning the waiting snapshot.
        /// </summary>
        private static readonly FieldInfo PlatformInitialized =
            AccessTools.Field(typeof(Achievements), "m_platformInitialized");

        // Reads the live client catalog. It never invokes Valheim reward/discovery logic.
        internal AchievementSnapshot Read()
        {
            Game game = Game.instance;
            PlayerProfile profile = game == null ? null : game.GetPlayerProfile();
            Achievements instance = Achievements.m_instance;
            // If any of these pieces is missing, the catalog is treated as not ready, and the
            // snapshot carries only a status message.
            if (profile == null || instance == null || instance.m_achievementLists == null
                || PlatformInitialized == null || !(bool)PlatformInitialized.GetValue(null))
            {
                return AchievementSnapshot.Waiting("Waiting for the character and Valheim achievements...");
            }

            List<AchievementProgress> achievements = new List<AchievementProgress>();
            // The set compares ids ordinally. An id that appears in several lists is reported
            // once, from the first list that holds it. Entries with a null or empty id are
            // dropped.
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            PlayerProfile.PlayerStats[] stats = profile.m_playerStats;
            // The order counter records catalog position across all lists. It advances only for
            // achievements that are actually added.
            int order = 0;

            foreach (AchievementList list in instance.m_achievementLists)
            {
                if (list == null || list.m_achievements == null)
                {
                    continue;
                }

                foreach (Achievement item in list.m_achievements)
                {
                    if (item == null || string.IsNullOrEmpty(item.m_id) || !seen.Add(item.m_id))
                    {
                        continue;
                    }

                    List<CriterionProgress> criteria = new List<CriterionProgress>();
                    // The difficulty requirement is used as an index into the profile's
                    // per-difficulty statistics array. An index outside that array leaves
                    // playerStats null.
                    int difficulty = (int)item.m_difficultyRequirement;
                    PlayerProfile.PlayerStats playerStats = stats != null && difficulty >= 0 && difficulty < stats.Length
                        ? stats[difficulty] : null;

                    if (playerStats == null)
                    {
                        // Without statistics for that difficulty, this single unmet row with zero
                        // progress replaces every statistic-based criterion. Linked achievements
                        // are still listed below it.
                        criteria.Add(new CriterionProgress("Character statistics unavailable", "—", 0f, false, false));
                    }
                    else
                    {
                        // Each requirement kind is checked against its own recorded dictionary.
                        // The verb becomes the label prefix. The last argument is true for the
                        // item-like kinds and false for worlds, world keys and commands.
                        AddPlayerStats(criteria, item.m_statTrigger, playerStats.m_stats);
                        AddDictionary(criteria, item.m_knownWorldTriggers, playerStats.m_knownWorlds, "World", false);
                        AddDictionary(criteria, item.m_knownWorldKeysTriggers, playerStats.m_knownWorldKeys, "World key", false);
                        AddDictionary(criteria, item.m_knownCommandsTriggers, playerStats.m_knownCommands, "Command", false);
                        AddEnemy(criteria, item.m_enemyStatsTriggers, playerStats.m_enemyStats);
                        AddDictionary(criteria, item.m_itemPickupTriggers, playerStats.m_itemPickupStats, "Find", true);
                        AddDictionary(criteria, item.m_itemCraftTriggers, playerStats.m_itemCraftStats, "Craft", true);
                        AddDictionary(criteria, item.m_foodEatenTriggers, playerStats.m_foodEatenStats, "Eat", true);
                        AddDictionary(criteria, item.m_pickableTriggers, playerStats.m_pickableStats, "Gather", true);
                        AddDictionary(criteria, item.m_piecePlacedTriggers, playerStats.m_piecesPlacedStats, "Build", true);

                        // The allowance row comes after the ordinary stat rows, which still show
                        // each target separately.
                        if (item.m_lenientBuildAchievement)
                        {
                            List<Tuple<float, float>> leniency = new List<Tuple<float, float>>();
                            foreach (Achievement.PlayerStatRequirement requirement in item.m_statTrigger)
                            {
                                // A statistic that was never recorded leaves recorded at 0, the
                                // default out value, so it adds nothing to the pooled sum.
                                playerStats.m_stats.TryGetValue(requirement.m_stat, out float recorded);
                                leniency.Add(Tuple.Create(recorded, requirement.m_amountAboveEquals));
                            }

                            float fraction = AchievementMath.LenientFraction(leniency);
                            bool complete = AchievementMath.LenientMet(leniency);
                            // Example: targets 100 and 100 with 130 and 75 recorded pool to 115 +
                            // 75 = 190 of 200, which is shown as 95%.
                            string leniencyValue = (fraction * 100f).ToString(
                                "0", CultureInfo.InvariantCulture) + "%";
                            // The fraction is clamped at 1, while completion needs the capped sum
                            // to reach the total. Should the bar read 100% and still be
                            // incomplete, the suffix marks that state.
                            if (fraction >= 1f && !complete)
                            {
                                leniencyValue += " — exceed total";
                            }

                            criteria.Add(new CriterionProgress(
                                "Construction allowance", leniencyValue, fraction, complete, false));
                        }
                    }

                    // Linked achievements are listed whether or not statistics were found. Each
                    // one counts as complete only once it is unlocked in the client.
                    if (item.m_otherAchievementTriggers != null)
                    {
                        foreach (Achievement other in item.m_otherAchievementTriggers)
                        {
                            if (other == null)
                            {
                                continue;
                            }

                            criteria.Add(new CriterionProgress(
                                "Achievement: " + Localize(other.m_name),
                                other.m_unlocked ? "Completed" : "Incomplete",
                                other.m_unlocked ? 1f : 0f,
                                other.m_unlocked,
                                false));
                        }
                    }

                    // The difficulty's enum name is passed as it is, without localization.
                    string difficultyName = item.m_difficultyRequirement.ToString();
                    achievements.Add(new AchievementProgress(
                        item.m_id, Localize(item.m_name), Localize(item.m_description),
                        Classify(item), difficultyName, item.m_icon, item.m_unlocked, criteria, order++,
                        item.m_isSecret));
                }
            }

            // An empty result after the readiness checks is treated as a catalog that is still
            // loading, not as a character with no achievements.
            string emptyState = achievements.Count == 0
                ? "Waiting for Valheim's achievement catalog..."
                : null;
            return new AchievementSnapshot(achievements, emptyState, profile.GetPlayerID());
        }

        /// <summary>
        /// Player-stat requirements are always at-least tests, so the operation is fixed at 0. A
        /// null requirements list adds no rows.
        /// </summary>
        private static void AddPlayerStats(List<CriterionProgress> output,
            List<Achievement.PlayerStatRequirement> requirements,
            Dictionary<PlayerStatType, float> recorded)
        {
            if (requirements == null)
            {
                return;
            }

            foreach (Achievement.PlayerStatRequirement requirement in requirements)
            {
                // A missing dictionary or key reads as 0, so the value can still be shown as 0 /
                // target.
                if (!(recorded != null && recorded.TryGetValue(requirement.m_stat, out float current)))
                {
                    current = 0f;
                }

                float target = requirement.m_amountAboveEquals;
                const int operation = 0;
                // This second lookup separates a recorded 0 from a missing key. Only a recorded
                // statistic can count as met or show progress.
                bool wasRecorded = recorded != null && recorded.TryGetValue(requirement.m_stat, out _);
                string rawKey = requirement.m_stat.ToString();
                string label, value;
                // The eight exploration keys get direction labels and a capped value. Any other
                // stat falls back to its humanized enum name, so 12.5 against 100 reads 12.5 /
                // 100.
                if (!ExplorerStatDisplay.TryFormat(
                    rawKey, current, target, out label, out value))
                {
                    label = Humanize(rawKey);
                    value = Display(current) + " / " + Display(target);
                }
                output.Add(new CriterionProgress(
                    label, value, AchievementMath.Fraction(current, target, operation, wasRecorded),
                    AchievementMath.Met(current, target, operation, wasRecorded), false));
            }
        }

        /// <summary>
        /// Handles every string-keyed requirement kind. The operator comes from the requirement
        /// itself. The label is the verb followed by the resolved display name of the key.
        /// </summary>
        private static void AddDictionary(List<CriterionProgress> output,
            List<Achievement.DictStatRequirement> requirements,
            Dictionary<string, float> recorded, string verb, bool collection)
        {
            if (requirements == null)
            {
                return;
            }

            foreach (Achievement.DictStatRequirement requirement in requirements)
            {
                if (!(recorded != null && recorded.TryGetValue(requirement.m_stat, out float current)))
                {
                    current = 0f;
                }

                float target = requirement.m_amount;
                int operation = (int)requirement.m_operator;
                // As in AddPlayerStats, a zero read for a missing key never counts as recorded.
                bool wasRecorded = recorded != null && recorded.TryGetValue(requirement.m_stat, out _);
                // A ratio is shown only for at-least tests. Any other operator prints the
                // comparison, so 3 recorded against an at-most target of 5 reads 3 ≤ 5.
                string value = AchievementMath.Operator(operation) == "/"
                    ? Display(current) + " / " + Display(target)
                    : Display(current) + " " + AchievementMath.Operator(operation) + " " + Display(target);
                output.Add(new CriterionProgress(
                    verb + " " + ResolveName(requirement.m_stat), value,
                    AchievementMath.Fraction(current, target, operation, wasRecorded),
                    AchievementMath.Met(current, target, operation, wasRecorded), collection));
            }
        }

        /// <summary>
        /// The requirement's modifier is used as an index into the per-modifier enemy dictionaries.
        /// An out-of-range modifier or a missing key reads as 0 and unrecorded, so the row stays
        /// unmet.
        /// </summary>
        private static void AddEnemy(List<CriterionProgress> output,
            List<Achievement.EnemyStatRequirement> requirements,
            Dictionary<string, float>[] recorded)
        {
            if (requirements == null)
            {
                return;
            }

            foreach (Achievement.EnemyStatRequirement requirement in requirements)
            {
                int modifier = (int)requirement.m_modifier;
                Dictionary<string, float> values = recorded != null && modifier >= 0 && modifier < recorded.Length
                    ? recorded[modifier] : null;
                if (!(values != null && values.TryGetValue(requirement.m_stat, out float current)))
                {
                    current = 0f;
                }

                float target = requirement.m_amount;
                int operation = (int)requirement.m_operator;
                bool wasRecorded = values != null && values.TryGetValue(requirement.m_stat, out _);
                // Uses the same display rule as AddDictionary, but tests the code directly instead
                // of comparing the symbol.
                string value = operation == 0
                    ? Display(current) + " / " + Display(target)
                    : Display(current) + " " + AchievementMath.Operator(operation) + " " + Display(target);
                // The label pairs the enemy's display name with the humanized modifier name.
                output.Add(new CriterionProgress(
                    ResolveName(requirement.m_stat) + " — " + Humanize(requirement.m_modifier.ToString()), value,
                    AchievementMath.Fraction(current, target, operation, wasRecorded),
                    AchievementMath.Met(current, target, operation, wasRecorded), true));
            }
        }

        // Broad categories for a stable list. Each achievement is filed exactly once,
        // under the first area below that it matches.
        private static string Classify(Achievement achievement)
        {
            // Order decides the result, so an achievement with both enemy and crafting triggers
            // lands in Combat. Stat names are matched by substring, so any stat whose name
            // contains Kill counts here.
            if (Count(achievement.m_enemyStatsTriggers) > 0
                || HasStat(achievement, "Kill", "Hit", "Boss", "Arrow"))
            {
                return "Combat";
            }
            if (Count(achievement.m_piecePlacedTriggers) > 0 || HasStat(achievement, "Build", "Piece"))
            {
                return "Building";
            }
            if (Count(achievement.m_itemCraftTriggers) > 0 || HasStat(achievement, "Craft", "Upgrade"))
            {
                return "Crafting";
            }
            if (Count(achievement.m_knownWorldTriggers) > 0
                || Count(achievement.m_knownWorldKeysTriggers) > 0
                || HasStat(achievement, "Travel", "Walk", "Run", "Sail", "Portal", "World", "Explore"))
            {
                return "Exploration";
            }
            if (Count(achievement.m_foodEatenTriggers) > 0
                || HasStat(achievement, "Food", "Death", "Sleep", "Tame"))
            {
                return "Survival";
            }
            // Linked-achievement triggers only decide the category when none of the earlier checks
            // matched.
            if (Count(achievement.m_itemPickupTriggers) > 0
                || Count(achievement.m_pickableTriggers) > 0
                || Count(achievement.m_otherAchievementTriggers) > 0)
            {
                return "Collections";
            }
            return "General";
        }

        /// <summary>
        /// A null list counts as empty.
        /// </summary>
        private static int Count<T>(List<T> values) { return values == null ? 0 : values.Count; }

        /// <summary>
        /// Tests each stat's enum name against each word by case-insensitive substring. It returns
        /// true on the first hit and false for a null trigger list.
        /// </summary>
        private static bool HasStat(Achievement achievement, params string[] words)
        {
            if (achievement.m_statTrigger == null)
            {
                return false;
            }

            foreach (Achievement.PlayerStatRequirement requirement in achievement.m_statTrigger)
            {
                foreach (string word in words)
                {
                    if (requirement.m_stat.ToString().IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Keys starting with $ are localization tokens. Any other key is tried as an item prefab
        /// and then as a scene prefab. The first ItemDrop, Piece or Character component found
        /// supplies the name. StatisticsReader also passes this method as its name resolver.
        /// </summary>
        internal static string ResolveName(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return "Unknown";
            }
            if (key[0] == '$')
            {
                return Localize(key);
            }

            try
            {
                GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(key) : null;
                // The scene lookup is consulted only when the item lookup returned nothing.
                prefab = prefab != null ? prefab
                    : (ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(key) : null);
                if (prefab != null)
                {
                    ItemDrop item = prefab.GetComponent<ItemDrop>();
                    if (item != null && item.m_itemData != null)
                    {
                        return Localize(item.m_itemData.m_shared.m_name);
                    }
                    Piece piece = prefab.GetComponent<Piece>();
                    if (piece != null)
                    {
                        return Localize(piece.m_name);
                    }
                    Character character = prefab.GetComponent<Character>();
                    if (character != null)
                    {
                        return Localize(character.m_name);
                    }
                }
            }
            catch
            {
                // A missing prefab leaves a stable, readable internal name.
            }

            // An empty key has already returned Unknown. A key that cannot be resolved, or whose
            // prefab has none of the three components, is humanized.
            return Humanize(key);
        }

        /// <summary>
        /// Empty input gives an empty string. Without a localization instance, or if localizing
        /// throws, the raw value is returned.
        /// </summary>
        private static string Localize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            try
            {
                return Localization.instance == null ? value : Localization.instance.Localize(value);
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Underscores and hyphens become spaces, and a space is inserted where a lowercase letter
        /// is followed by an uppercase one. For example, EnemyKills_Total becomes Enemy Kills
        /// Total, while a run of capitals such as HP stays together.
        /// </summary>
        private static string Humanize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "Unknown";
            }

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '_' || c == '-')
                {
                    builder.Append(' ');
                    continue;
                }

                if (i > 0 && char.IsUpper(c) && char.IsLower(value[i - 1]))
                {
                    builder.Append(' ');
                }
                builder.Append(c);
            }
            return builder.ToString();
        }

        private static string Display(float value)
        {
            // Uses invariant culture with up to two decimals: 12.5 shows as 12.5, 3 as 3, and
            // 1.234 as 1.23.
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
