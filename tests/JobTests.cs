/*
 * Each test starts an example Host on its own temporary folder and drives it with text commands
 * such as key, click, drag and stat. It then checks three things: the rendered screen returned by
 * Show, the captured log, and the plugin's saved .cfg file. Settings are read back from lines of
 * the form "key = value" in that file, so the assertions cover what was persisted. Dispose
 * releases the host and deletes the folder, so no test sees another test's files.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using Jotunn.Managers;
using RunestoneRecords.Example;
using Xunit;

namespace RunestoneRecords.Tests
{
    /// <summary>One test a job of shared/PROJECT.md, each through the example host as a player would.</summary>
    public sealed class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets a fresh GUID and its
        /// own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "runestone-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The host writes its log here, and tests search this text for expected lines.
        /// </summary>
        private readonly StringWriter log = new StringWriter();
        private Host host;

        /// <summary>
        /// The host is kept in the field so Dispose can release it. Starting again replaces it,
        /// which is why the import test disposes the first host before its second Start.
        /// </summary>
        private Host Start() => host = new Host(folder, log);
        private string Config => File.ReadAllText(Path.Combine(folder, Plugin.PluginGuid + ".cfg"));
        /// <summary>
        /// Multiline mode anchors the pattern to one whole line. A key that is absent and a key
        /// with no value both read as an empty string.
        /// </summary>
        private string Setting(string key) => Regex.Match(Config, "^" + key + " = (.*)$", RegexOptions.Multiline).Groups[1].Value;
        private void Run(params string[] commands) { foreach (string command in commands) host.Run(command); }
        /// <summary>
        /// Seeds a .cfg under any plugin GUID before Start, either the current plugin's or the
        /// previous plugin's.
        /// </summary>
        private void Write(string guid, string text) { Directory.CreateDirectory(folder); File.WriteAllText(Path.Combine(folder, guid + ".cfg"), text); }

        public void Dispose()
        {
            host?.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoadBindsSettingsPatchesTheGameAndBuildsJournalAndTracker()
        {
            Start();
            Assert.Contains("[Info   :Runestone Records] Runestone Records ready | RunestoneRecords | 1.4.0", log.ToString());
            // Counts lines of the form "Name = ", so exactly thirteen settings must be bound.
            // Adding or removing a setting changes this count.
            Assert.Equal(13, Regex.Matches(Config, @"^\w+ = ", RegexOptions.Multiline).Count);
            foreach (var method in new[] { AccessTools.Method(typeof(Achievements), "CanGetAchievements"),
                AccessTools.Method(typeof(InventoryGui), "OnOpenAchievements"), AccessTools.Method(typeof(Menu), "Update") })
            {
                // Each of the three game methods must carry a prefix owned by the plugin's GUID.
                Assert.Contains(Harmony.GetPatchInfo(method).Prefixes, patch => patch.owner == Plugin.PluginGuid);
            }
            // Exactly one child is expected under each parent: the journal under Jotunn's front
            // GUI canvas and the tracker under the HUD root.
            Assert.Equal(1, GUIManager.CustomGUIFront.transform.childCount);
            Assert.Equal(1, Hud.instance.m_rootObject.transform.childCount);
        }

        [Fact]
        public void AchievementGateLetsProgressCountOnlyWhileEnabled()
        {
            Start();
            // The same command reports the gate open, then closed once Enabled is switched off at
            // run time. This shows the setting is read on every call, not only at load.
            Run("gate");
            Plugin.Enabled.Value = false;
            Run("gate");
            Assert.Equal(new[] { "Achievement gate: open", "Achievement gate: closed" },
                log.ToString().Split('\n').Where(line => line.StartsWith("Achievement gate")).Select(line => line.Trim()));
        }

        [Fact]
        public void ToggleKeyOpensAndEscapeClosesTheJournalInsteadOfThePauseMenu()
        {
            Start();
            // F7 is the default toggle key. An open journal blocks game input through GUIManager.
            Run("key F7");
            Assert.True(GUIManager.IsInputBlocked);
            Assert.Contains("Light on Your Feet", host.Show());
            // Escape closes the journal, and the pause menu must not open from that same press.
            Run("key Escape");
            Assert.False(GUIManager.IsInputBlocked);
            Assert.False(Menu.IsVisible());
            Assert.DoesNotContain("Light on Your Feet", host.Show());
            // The inventory button opens the journal instead of the game's own achievements page.
            // Both the inventory and m_achievementsOpen stay off.
            Run("inventory");
            Assert.True(GUIManager.IsInputBlocked);
            Assert.False(InventoryGui.IsVisible());
            Assert.False(InventoryGui.instance.m_achievementsOpen);
            // JoyButtonB closes the journal from a gamepad. Two more F7 presses then open and
            // close it, leaving input free.
            Run("button JoyButtonB", "key F7", "key F7");
            Assert.False(GUIManager.IsInputBlocked);
        }
    
        [Fact]
        public void AchievementsTabShowsLiveProgressRequirementsAndWaitingStates()
        {
            Start();
            // Sets up 40 of 100 jumps, building stats, four ranged Neck kills, twelve Wood pickups
            // and an unlocked worldly, then expands two entries.
            Run("stat Jumps 40", "stat Builds 100", "stat BuiltPieces 50", "kill Neck 4 Ranged", "record pickups Wood 12",
                "unlock worldly", "key F7", "click Achievement builder", "click Achievement hunter");
            string screen = host.Show();
            Assert.Contains("EXPLORATION  •  1 / 2 completed", screen);
            // The selected jumper entry shows current over target, its first unmet requirement,
            // and a bar at 40 / 100 = 40%.
            Assert.Contains("[Achievement jumper]\n  Light on Your Feet\n  General  •  Normal\n  40 / 100\n    Next: Jumps  40 / 100\n  bar 40%", screen);
            Assert.Contains("Master Builder\n  Building  •  Normal\n  3 / 3 requirements", screen);
            Assert.Contains("Construction allowance\n  100%\n", screen);
            // Enemy requirements are labelled by creature and modifier. There are no Troll kills
            // yet, while four ranged Neck kills meet a target of 4.
            Assert.Contains("COLLECTION\n  Troll — Total\n  0 / 1", screen);
            Assert.Contains("Neck — Ranged\n  4 / 4", screen);
            // Only Wood, at 12 of 10, is met out of seven requirements, so Next names the first
            // unmet one, Stone at 0.
            Assert.Contains("Forager\n  Collections  •  Normal\n  1 / 7 requirements\n    Next: Find Stone  0 / 10", screen);
            // Progress is read live: the new value appears on the next Show without reopening the
            // journal.
            Run("stat Jumps 70");
            Assert.Contains("Next: Jumps  70 / 100\n  bar 70%", host.Show());
            // After this character change the journal shows its waiting text instead of any
            // records.
            Run("character 0", "key F7");
            Assert.Contains("Waiting for the character and Valheim achievements...", host.Show());
        }

        [Fact]
        public void FiltersHideCompletedLockedSecretsAndMetRequirements()
        {
            Start();
            // Once Hide completed is on, the unlocked jumper leaves the list.
            Run("unlock jumper", "record pickups Wood 12", "key F7", "click Pin secret", "click Hide completed");
            Assert.DoesNotContain("[Achievement jumper]", host.Show());
            // Hiding locked secrets removes the secret entry and saves the flag. It also drops
            // that entry's pin, leaving PinnedByCharacter empty.
            Run("click Hide locked secrets");
            Assert.DoesNotContain("[Achievement secret]", host.Show());
            Assert.Equal("true", Setting("HideLockedSecrets"));
            Assert.Equal("", Setting("PinnedByCharacter"));
            // The expanded forager entry lists the met Wood requirement until Missing requirements
            // only hides met ones. The unmet Feathers requirement stays.
            Run("click Achievement forager");
            Assert.Contains("Find Wood", host.Show());
            Run("click Missing requirements only");
            Assert.DoesNotContain("Find Wood", host.Show());
            Assert.Contains("Find Feathers", host.Show());
        }

        [Fact]
        public void PinsAreKeptPerCharacterAndShownInTheTracker()
        {
            Start();
            Run("key F7", "click Pin forager", "click Pin hunter", "click Pin jumper", "click Pin legend");
            // Pins are stored as characterId|ids with the ids comma-separated. The fourth pin,
            // legend, is refused because three is the limit.
            Assert.Equal("1|forager,hunter,jumper", Setting("PinnedByCharacter"));
            string screen = host.Show();
            Assert.Contains("TRACKED RECORDS\nForager\nFind Wood  0 / 10\n", screen);
            // The first tracked record lists only part of its requirements, then a "+2 more" line
            // and its bar, before the next pinned record begins.
            Assert.Contains("… +2 more\nbar 0%\nHunter of the Meadows", screen);
            // Character 2 has no pins yet, so no tracker is shown.
            Run("character 2 Bjorn");
            Assert.DoesNotContain("TRACKED RECORDS", host.Show());
            // Character 2's pin is stored under its own id, after a semicolon. The scene change
            // leaves input unblocked, so the journal does not stay open across it.
            Run("key F7", "click Pin explorer", "scene");
            Assert.Equal("1|forager,hunter,jumper;2|explorer", Setting("PinnedByCharacter"));
            Assert.False(GUIManager.IsInputBlocked);
            Assert.Contains("TRACKED RECORDS\nFar North", host.Show());
        }

        [Fact]
        public void TrackerIsMovedAndScaledOnScreenWhileTheJournalIsOpen()
        {
            Start();
            // While the journal is open, dragging the handles moves and scales the tracker, and
            // the position is saved as whole numbers.
            Run("key F7", "click Pin jumper", "drag -100 -50 Drag Tracker", "drag 0 -60 Resize Tracker");
            Assert.Equal("-120", Setting("PositionX"));
            Assert.Equal("-285", Setting("PositionY"));
            Assert.InRange(float.Parse(Setting("Scale"), CultureInfo.InvariantCulture), 1.2f, 1.8f);
            // Oversized drags are clamped: X stops at 0 and Scale stops at its 1.8 maximum.
            Run("drag 5000 5000 Drag Tracker", "drag 0 -2000 Resize Tracker");
            Assert.Equal("0", Setting("PositionX"));
            Assert.Equal("1.8", Setting("Scale"));
            // With the journal closed the handles are gone, and the drag reports that in the log.
            Run("key F7", "drag 0 60 Resize Tracker");
            Assert.Contains("Nothing to drag called Resize Tracker", log.ToString());
        }

        [Fact]
        public void StatisticsTabFormatsSearchesAndRemembersItsPlace()
        {
            // Number formatting follows the current culture, so the invariant culture fixes the
            // decimal points used in these checks.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Start();
            Run("stat DistanceWalk 1500", "stat ExploreNorth 90061", "stat ExploreEast 30", "stat ExploreWestNoMap 20", "record pickups Wood 12", "key F7", "click Statistics", "click Category Exploration");
            string screen = host.Show();
            Assert.Contains("Astrid — Recorded statistics", screen);
            // Distances over 1000 m switch to km, and exploration times show hours past 24: 90061
            // s is 25:01:01.
            Assert.Contains("Distance walked\n  1.50 km", screen);
            Assert.Contains("Explore North\n  25:01:01", screen);
            Assert.Contains("Explore East\n  00:00:30", screen);
            Assert.Contains("Explore West without map\n  00:00:20", screen);
            Assert.DoesNotContain("Jumps", screen);
            // Searching for wood narrows All to records whose label or breakdown matches. The
            // pickups breakdown then shows only Wood.
            Run("click Category All", "type wood");
            screen = host.Show();
            Assert.Contains("−  Items picked up by type\n  12\nWood\n12", screen);
            Assert.DoesNotContain("Distance walked", screen);
            // Clicking a statistic toggles its breakdown between − (open) and + (closed).
            Run("click Statistic collection:pickups");
            Assert.Contains("+  Items picked up by type\n  12\n///", host.Show());
            // Reopening the journal restores the last tab and category, both of which are stored
            // in the config.
            Run("key Escape", "key F7");
            Assert.Contains("CATEGORIES", host.Show());
            Assert.Equal("Statistics", Setting("SelectedTab"));
            Assert.Equal("All", Setting("Category"));
        }

        [Fact]
        public void JournalCornerResizesAndSavesWholeUnits()
        {
            Start();
            // The height grows from 700 to 750 for an upward drag of 50. The fractional 100.4
            // still saves a whole-number width.
            Run("key F7", "drag 100.4 -50 Resize Journal");
            Assert.Equal("1180", Setting("Width"));
            Assert.Equal("750", Setting("Height"));
            // Shrinking drags stop at the minimum size of 720 by 480.
            Run("drag -1000 5000 Resize Journal");
            Assert.Equal("720", Setting("Width"));
            Assert.Equal("480", Setting("Height"));
        }

        [Fact]
        public void PreviousSettingsAreImportedOnlyWithoutACurrentFile()
        {
            // The previous plugin's file is copied in only because no current config exists. Keys
            // it lacks, such as Height, take their defaults.
            Write("local.valheimcito.achievements", "[Window]\nWidth = 900\n");
            Start();
            Assert.Contains("Imported settings from the previous achievement plugin.", log.ToString());
            Assert.Equal("900", Setting("Width"));
            Assert.Equal("700", Setting("Height"));
            host.Dispose();
            // A current file now exists, so the changed old file is ignored and Width stays 900.
            Write("local.valheimcito.achievements", "[Window]\nWidth = 800\n");
            Start();
            Assert.Equal("900", Setting("Width"));
        }

        [Fact]
        public void ToggleKeyNeedsItsModifiersAndIsIgnoredWhileTextOrGameMenusHaveFocus()
        {
            // With a modifier in the key setting, F7 alone no longer opens the journal.
            Write(Plugin.PluginGuid, "[Window]\nToggleKey = F7 + LeftControl\n");
            Start();
            Run("key F7");
            Assert.False(GUIManager.IsInputBlocked);
            // Each of the pause menu, console, chat and text input blocks the shortcut while
            // active. Each is reset before the next is tried.
            foreach (Action<bool> busy in new Action<bool>[] { on => Menu.instance.m_visible = on, on => Console.m_visible = on,
                on => Chat.instance.m_focused = on, on => TextInput.m_visible = on })
            {
                busy(true);
                Run("key F7 LeftControl");
                busy(false);
                Assert.False(GUIManager.IsInputBlocked);
            }
            // After typing into the statistics search field, the second toggle is ignored with a
            // log line, so the journal stays open.
            Run("key F7 LeftControl", "click Statistics", "type wood", "key F7 LeftControl");
            Assert.True(GUIManager.IsInputBlocked);
            Assert.Contains("Achievement shortcut ignored while a text field has focus.", log.ToString());
        }

        [Fact]
        public void DisabledJournalLeavesTheInventoryButtonToTheGame()
        {
            // With Enabled false, neither the key nor the inventory button opens the journal, and
            // the game's own achievements page opens instead.
            Write(Plugin.PluginGuid, "[Window]\nEnabled = false\n");
            Start();
            Run("key F7", "inventory");
            Assert.False(GUIManager.IsInputBlocked);
            Assert.True(InventoryGui.instance.m_achievementsOpen);
        }

        [Fact]
        public void PinFormatKeepsOtherCharactersAndAllowsThreePins()
        {
            // The entries for characters 7 and 421 are kept as written. For 42, the duplicate
            // forager is dropped and only forager, legend and explorer load, so builder is refused
            // at 3 / 3.
            Write(Plugin.PluginGuid, "[Tracker]\nPinnedByCharacter = 7|jumper;421|hunter;42|forager,forager,legend,explorer,builder\n");
            Start();
            Run("character 42 Bjorn", "key F7", "click Pin builder");
            Assert.Contains("Pinned 3 / 3", host.Show());
            // Unpinning forager frees a slot that hunter takes, so builder is refused again. Pins
            // keep the order in which they were added.
            Run("click Pin forager", "click Pin hunter", "click Pin builder");
            Assert.Equal("7|jumper;421|hunter;42|legend,explorer,hunter", Setting("PinnedByCharacter"));
        }
    }
}
