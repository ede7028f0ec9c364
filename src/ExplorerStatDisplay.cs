/*
 * Gives the eight exploration statistics a direction-based label and a value capped at the target.
 * Any other key is refused, so the caller can fall back to its own formatting.
 */
using System.Globalization;

namespace RunestoneRecords
{
    // Each exploration key is displayed under its own direction; the shown
    // progress is capped at the target.
    internal static class ExplorerStatDisplay
    {
        internal static bool TryFormat(string stat, float current, float target,
            out string label, out string value)
        {
            string cardinal;
            bool noMap;
            switch (stat)
            {
                case "ExploreNorth": cardinal = "North"; noMap = false; break;
                case "ExploreSouth": cardinal = "South"; noMap = false; break;
                case "ExploreEast": cardinal = "East"; noMap = false; break;
                case "ExploreWest": cardinal = "West"; noMap = false; break;
                case "ExploreNorthNoMap": cardinal = "North"; noMap = true; break;
                case "ExploreSouthNoMap": cardinal = "South"; noMap = true; break;
                case "ExploreEastNoMap": cardinal = "East"; noMap = true; break;
                case "ExploreWestNoMap": cardinal = "West"; noMap = true; break;
                // For an unknown key, both outputs are left null and the method returns false.
                default: label = null; value = null; return false;
            }

            // The NoMap keys add a suffix, so ExploreWestNoMap reads Explore West without map.
            label = "Explore " + cardinal + (noMap ? " without map" : "");
            // Overshoot is hidden: 1500 recorded against a target of 1000 shows 1000 / 1000.
            float shown = current >= target ? target : current;
            value = shown.ToString("0.##", CultureInfo.InvariantCulture)
                + " / " + target.ToString("0.##", CultureInfo.InvariantCulture);
            return true;
        }
    }
}
