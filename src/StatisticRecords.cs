/*
 * Defines the immutable records a statistics view is built from, and how their values are
 * formatted. A definition pairs a key with a label, category and format. A record holds one read
 * value with an optional nested breakdown and note, and formats itself when read. The snapshot
 * freezes a character's records into a list plus an id lookup. StatisticsFormatting turns a
 * nullable value into text according to its format kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace RunestoneRecords
{
    internal sealed class StatisticDefinition
    {
        internal readonly string Key;
        internal readonly string Label;
        internal readonly string Category;
        internal readonly StatisticFormat Format;

        internal StatisticDefinition(string key, string label, string category,
            StatisticFormat format = StatisticFormat.Number)
        {
            Key = key;
            Label = label;
            Category = category;
            Format = format;
        }
    }

    internal sealed class StatisticRecord
    {
        internal readonly string Id;
        internal readonly string Label;
        internal readonly string Category;
        internal readonly double? Value;
        internal readonly StatisticFormat Format;
        internal readonly ReadOnlyCollection<StatisticRecord> Breakdown;
        internal readonly string Note;

        internal StatisticRecord(string id, string label, string category, double? value,
            StatisticFormat format = StatisticFormat.Number,
            IEnumerable<StatisticRecord> breakdown = null,
            string note = null)
        {
            Id = id;
            Label = label;
            Category = category;
            Value = value;
            Format = format;
            Note = note;
            // The breakdown is copied into a new list, so later changes to the caller's sequence
            // do not reach the record. A null breakdown becomes empty.
            Breakdown = new ReadOnlyCollection<StatisticRecord>(
                (breakdown ?? Enumerable.Empty<StatisticRecord>()).ToList());
        }

        /// <summary>
        /// The value is formatted in the current culture every time this property is read.
        /// </summary>
        internal string Display { get { return StatisticsFormatting.Format(Value, Format); } }
    }

    internal sealed class StatisticsSnapshot
    {
        internal readonly long CharacterId;
        internal readonly string CharacterName;
        internal readonly ReadOnlyCollection<StatisticRecord> Items;
        internal readonly IReadOnlyDictionary<string, StatisticRecord> ById;
        internal readonly string State;

        internal StatisticsSnapshot(long characterId, string characterName,
            IEnumerable<StatisticRecord> items, string state = null)
        {
            CharacterId = characterId;
            CharacterName = characterName;
            State = state;
            Items = new ReadOnlyCollection<StatisticRecord>(items.ToList());
            // ToDictionary throws on duplicate ids, so every record in a snapshot needs a distinct
            // Id. Lookups are ordinal and case-sensitive.
            ById = new ReadOnlyDictionary<string, StatisticRecord>(Items.ToDictionary(
                i => i.Id, StringComparer.Ordinal));
        }

        internal static StatisticsSnapshot Waiting(string state)
        {
            // A waiting snapshot has id 0, an empty name and no records, so only State carries
            // information.
            return new StatisticsSnapshot(0, "", Enumerable.Empty<StatisticRecord>(), state);
        }
    }

    internal static class StatisticsFormatting
    {
        internal static string Format(double? raw, StatisticFormat format)
        {
            // A missing, NaN or infinite value shows as a dash.
            if (!raw.HasValue || double.IsNaN(raw.Value) || double.IsInfinity(raw.Value))
            {
                return "—";
            }

            double value = raw.Value;
            if (format == StatisticFormat.Distance)
            {
                // Values below 1000 in magnitude print in metres with one decimal, larger ones in
                // kilometres with two. In an English culture, 850 gives 850.0 m and 12340 gives
                // 12.34 km.
                return Math.Abs(value) < 1000
                    ? value.ToString("N1", System.Globalization.CultureInfo.CurrentCulture) + " m"
                    : (value / 1000).ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " km";
            }

            if (format == StatisticFormat.Duration)
            {
                // Durations are whole seconds clamped at 0 and shown as hours:minutes:seconds. For
                // example, 3725 gives 01:02:05, and hours above 99 simply print wider.
                double total = Math.Floor(Math.Max(0, value));
                return Math.Floor(total / 3600).ToString("00", System.Globalization.CultureInfo.CurrentCulture)
                    + ":" + (Math.Floor(total / 60) % 60).ToString("00", System.Globalization.CultureInfo.CurrentCulture)
                    + ":" + (total % 60).ToString("00", System.Globalization.CultureInfo.CurrentCulture);
            }

            // Plain numbers are rounded to integers and printed with group separators.
            return value.ToString("N0", System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
