/*
 * Reads the loaded character's statistics from the first per-difficulty entry of the profile. It
 * copies them into string-keyed collections and passes them to StatisticsBuilder, together with
 * AchievementReader.ResolveName for display names. With no profile, it returns a waiting snapshot.
 * With no statistics entry, it returns an empty snapshot that still carries the character's id and
 * name.
 */
using System.Collections.Generic;
using System;

namespace RunestoneRecords
{
    internal sealed class StatisticsReader
    {
        internal StatisticsSnapshot Read()
        {
            var game = Game.instance;
            var profile = game == null ? null : game.GetPlayerProfile();
            if (profile == null) return StatisticsSnapshot.Waiting("Load a character to see recorded statistics.");
            var stats = profile.m_playerStats;
            // Only the entry at index 0 is read, whereas AchievementReader picks an entry by each
            // achievement's difficulty.
            var current = stats == null || stats.Length == 0 ? null : stats[0];
            if (current == null)
                return new StatisticsSnapshot(profile.GetPlayerID(), profile.GetName(), new StatisticRecord[0], "Character statistics are not available yet.");
            Dictionary<string, float> scalars = null;
            if (current.m_stats != null)
            {
                scalars = new Dictionary<string, float>(StringComparer.Ordinal);
                // Enum keys are stored under their names, so scalars are keyed by string.
                foreach (var pair in current.m_stats) scalars[pair.Key.ToString()] = pair.Value;
            }
            var collections = new Dictionary<string, IDictionary<string, float>>(StringComparer.Ordinal)
            {
                ["worlds"] = current.m_knownWorlds,
                ["pickups"] = current.m_itemPickupStats,
                ["crafted"] = current.m_itemCraftStats,
                ["gathered"] = current.m_pickableStats,
                ["food"] = current.m_foodEatenStats,
                ["pieces"] = current.m_piecesPlacedStats
            };
            IList<IDictionary<string, float>> enemies = null;
            if (current.m_enemyStats != null)
            {
                enemies = new List<IDictionary<string, float>>();
                // Entries keep the order of the profile array, so each list index equals the
                // modifier code used by AchievementReader.
                foreach (var values in current.m_enemyStats) enemies.Add(values);
            }
            return StatisticsBuilder.Build(profile.GetPlayerID(), profile.GetName(), scalars,
                collections, enemies, AchievementReader.ResolveName);
        }
    }
}
