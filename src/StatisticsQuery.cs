/*
 * Filters record trees by search text: a trimmed term matches when it appears in a label, ignoring
 * case in the current culture.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace RunestoneRecords
{
    internal static class StatisticsQuery
    {
        /// <summary>
        /// A blank term matches everything, and any matching descendant keeps its ancestor visible.
        /// </summary>
        internal static bool Matches(StatisticRecord item, string term)
        {
            return string.IsNullOrWhiteSpace(term) ||
                item.Label.IndexOf(term.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                item.Breakdown.Any(child => Matches(child, term));
        }
        /// <summary>
        /// When the parent's own label matches or the term is blank, all children are shown;
        /// otherwise only the children that match are kept.
        /// </summary>
        internal static IEnumerable<StatisticRecord> Children(StatisticRecord item, string term)
        {
            return !string.IsNullOrWhiteSpace(term) &&
                item.Label.IndexOf(term.Trim(), StringComparison.CurrentCultureIgnoreCase) < 0 ?
                item.Breakdown.Where(child => Matches(child, term)) : item.Breakdown;
        }
    }
}
