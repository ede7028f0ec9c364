/*
 * Turns raw per-character statistic dictionaries into a flat list of StatisticRecord rows inside a
 * StatisticsSnapshot. Build adds rows in a fixed order: one row per catalog scalar, then one
 * parent row with sorted children per named collection, then a world count row, and last a single
 * enemies row that holds per-creature rows with per-method subrows. A missing source dictionary
 * gives a null value, while a missing key inside a present dictionary gives zero. resolveName
 * turns raw collection and creature keys into display labels.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace RunestoneRecords
{
    /// <summary>
    /// Stateless builder; every call to Build works only from its arguments and the static catalog.
    /// </summary>
    internal static class StatisticsBuilder
    {
        /// <summary>
        /// Returns one snapshot whose row order is the order of the Add calls below, so moving a
        /// block changes display order.
        /// </summary>
        internal static StatisticsSnapshot Build(long characterId, string characterName,
            IDictionary<string, float> scalars,
            IDictionary<string, IDictionary<string, float>> collections,
            IList<IDictionary<string, float>> enemies, Func<string, string> resolveName)
        {
            var rows = new List<StatisticRecord>();
            foreach (var definition in StatisticsCatalog.Scalars)
            {
                // Ordinal StartsWith is case-sensitive, so in the catalog only the eight Explore
                // and ExploreNoMap duration entries get this note.
                var note = definition.Key.StartsWith("Explore", StringComparison.Ordinal)
                    ? "Recorded time at the far world edge in this direction." : null;
                // The "stat:" prefix keeps scalar ids apart from the "collection:", "worlds:" and
                // "enemy" ids built later, even when a raw key repeats.
                rows.Add(new StatisticRecord("stat:" + definition.Key, definition.Label,
                    definition.Category, Read(scalars, definition.Key), definition.Format, null,
                    note));
            }
            // World keys are shown as they stand through the identity function instead of
            // resolveName, and their values are formatted as durations.
            AddCollection(rows, collections, "worlds", "Recorded world time", "General",
                StatisticFormat.Duration, key => key,
                "Native world time updates when Valheim saves; it is recorded elapsed time, not active playtime.");
            AddCollection(rows, collections, "pickups", "Items picked up by type", "Gathering & Fishing",
                StatisticFormat.Number, resolveName);
            AddCollection(rows, collections, "crafted", "Items crafted by type", "Crafting",
                StatisticFormat.Number, resolveName);
            AddCollection(rows, collections, "gathered", "Gathered items by type", "Gathering & Fishing",
                StatisticFormat.Number, resolveName);
            AddCollection(rows, collections, "food", "Food consumed by type", "Food & Farming",
                StatisticFormat.Number, resolveName);
            AddCollection(rows, collections, "pieces", "Pieces placed by type", "Building",
                StatisticFormat.Number, resolveName);
            // A missing "worlds" collection gives a null count, and an empty one gives 0.
            var worlds = Collection(collections, "worlds");
            rows.Add(new StatisticRecord("worlds:count", "Worlds recorded", "General", worlds == null ? (double?)null : worlds.Count));
            AddEnemies(rows, enemies, resolveName);
            return new StatisticsSnapshot(characterId, characterName, rows, null);
        }
        private static double? Read(IDictionary<string, float> values, string key)
        {
            // Null dictionary gives null ("not available"), a present dictionary without the key
            // gives 0, and a stored 3.5f becomes 3.5.
            return values == null ? (double?)null : (values.TryGetValue(key, out var v) ? v : 0d);
        }
        private static IDictionary<string, float> Collection(
            IDictionary<string, IDictionary<string, float>> collections, string key)
        {
            // Null when either the outer dictionary is null or the key is absent, which callers
            // treat as "no data".
            return collections != null && collections.TryGetValue(key, out var values) ? values : null;
        }
        private static void AddCollection(List<StatisticRecord> rows,
            IDictionary<string, IDictionary<string, float>> collections, string key, string label,
            string category, StatisticFormat format, Func<string, string> resolve, string note = null)
        {
            var values = Collection(collections, key);
            // Children are sorted by resolved label, ignoring case in the current culture, with
            // ordinal id order as the tiebreak. So if keys "A" and "B" both resolve to "Wood",
            // "collection:x:A" always comes before "collection:x:B".
            var children = values == null ? new List<StatisticRecord>() : values
                .Select(pair => new StatisticRecord("collection:" + key + ":" + pair.Key,
                    resolve(pair.Key), category, pair.Value, format))
                .OrderBy(item => item.Label, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(item => item.Id, StringComparer.Ordinal).ToList();
            // The parent value is the sum of all child values, added up as doubles: an empty
            // dictionary gives 0 and a null one gives null.
            rows.Add(new StatisticRecord("collection:" + key, label, category,
                values == null ? (double?)null : values.Values.Sum(v => (double)v), format, children, note));
        }
        private static void AddEnemies(List<StatisticRecord> rows, IList<IDictionary<string, float>> enemies,
            Func<string, string> resolve)
        {
            // Index 0 holds creature totals; indices 1 to 4 hold the counts for the methods named
            // at the same index below.
            var totals = enemies != null && enemies.Count > 0 ? enemies[0] : null;
            var rowsByType = new List<StatisticRecord>();
            var methods = new[] { "Total", "Unarmed", "Magic", "Ranged", "Melee" };
            var types = new HashSet<string>(StringComparer.Ordinal);
            if (enemies != null)
            {
                // Types come from the union of keys across the first five dictionaries, and any
                // later entries are ignored. A creature seen under only one method still gets a
                // row, whose total reads 0 (or null if there is no totals dictionary).
                foreach (var values in enemies.Take(methods.Length))
                    if (values != null) types.UnionWith(values.Keys);
            }
            foreach (var type in types)
            {
                var name = resolve(type);
                var children = new List<StatisticRecord>();
                // Starting at 1 skips "Total", which the parent row carries. Child ids use the
                // numeric index, for example "enemy:Troll:3" for Ranged.
                for (var mode = 1; mode < methods.Length; mode++)
                {
                    // A method dictionary that is absent gives null for that child, not 0.
                    var values = enemies != null && enemies.Count > mode ? enemies[mode] : null;
                    children.Add(new StatisticRecord("enemy:" + type + ":" + mode,
                        name + " — " + methods[mode], "Combat", Read(values, type)));
                }
                rowsByType.Add(new StatisticRecord("enemy:" + type, name, "Combat", Read(totals, type), StatisticFormat.Number, children));
            }
            // The headline value sums only the totals dictionary, so method subrows are not added
            // in twice. Creature rows are sorted here because HashSet order is not defined.
            rows.Add(new StatisticRecord("enemies", "Creature kills by type and combat method", "Combat",
                totals == null ? (double?)null : totals.Values.Sum(v => (double)v), StatisticFormat.Number,
                rowsByType.OrderBy(item => item.Label, StringComparer.CurrentCultureIgnoreCase)
                    .ThenBy(item => item.Id, StringComparer.Ordinal),
                "Creature totals include mixed combat. Combat-method counts are subsets, not additional kills."));
        }
    }
}
