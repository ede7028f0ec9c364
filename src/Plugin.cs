/*
 * Runs a Valheim BepInEx plugin that shows an achievement and statistics journal window plus a
 * small pinned-achievement tracker. Awake binds the config, can import an older config file,
 * patches three game methods through Harmony and creates the window and tracker once Jotunn's GUI
 * layer exists. Update checks the toggle shortcut every frame. About every half second it reloads
 * progress snapshots for the current character and pushes them to the window and tracker. Pins are
 * kept per character in one config string. The progress classes hold read-only data, and
 * AchievementVisibility decides which locked secrets are hidden or unpinned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RunestoneRecords
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id, so UnpatchSelf in OnDestroy removes only these patches.
        /// BepInEx names the config file after it, which MigratePreviousSettings relies on.
        /// </summary>
        public const string PluginGuid = "local.runestonerecords";
        public const string PluginName = "Runestone Records";
        public const string PluginVersion = "1.4.0";

        /// <summary>
        /// Only used to find the older config file, named after this id, that is copied once into
        /// the current config path.
        /// </summary>
        private const string PreviousPluginGuid = "local.valheimcito.achievements";

        /// <summary>
        /// Static because the static Harmony prefix AllowAchievementsPrefix reads it without an
        /// instance.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;

        private readonly AchievementReader reader = new AchievementReader();
        private readonly StatisticsReader statisticsReader = new StatisticsReader();
        /// <summary>
        /// Pins for the current character only: at most three ids with no duplicates, enforced by
        /// ToggleTracked and LoadPins.
        /// </summary>
        private readonly List<string> trackedIds = new List<string>();
        /// <summary>
        /// Lets the static Harmony prefixes reach the live plugin; cleared in OnDestroy.
        /// </summary>
        private static Plugin instance;

        private ConfigEntry<bool> windowEnabled;
        private ConfigEntry<KeyboardShortcut> toggleKey;
        private ConfigEntry<bool> hideLockedSecrets;
        private ConfigEntry<float> windowWidth;
        private ConfigEntry<float> windowHeight;
        private ConfigEntry<string> selectedTab;
        private ConfigEntry<string> statisticsCategory;
        private ConfigEntry<bool> trackerEnabled;
        /// <summary>
        /// Stored as groups split by ';', each "characterId|id,id,id". Example: "123|a,b;456|c"
        /// gives character 456 the single pin c.
        /// </summary>
        private ConfigEntry<string> pinnedByCharacter;
        private ConfigEntry<float> trackerX;
        private ConfigEntry<float> trackerY;
        private ConfigEntry<float> trackerScale;
        private Harmony harmony;
        private AchievementWindow window;

        private AchievementTracker tracker;
        /// <summary>
        /// A Waiting snapshot has no items and CharacterId 0, so PruneHiddenPins and the refresh in
        /// Update treat it as not yet loaded.
        /// </summary>
        private AchievementSnapshot snapshot = AchievementSnapshot.Waiting("Loading...");
        private StatisticsSnapshot statisticsSnapshot = StatisticsSnapshot.Waiting("Loading statistics...");
        private long characterId;
        /// <summary>
        /// Working copies that change while the tracker is dragged or scaled; the config entries
        /// are written only by PersistTrackerPosition and PersistTrackerLayout.
        /// </summary>
        private Vector2 trackerPosition;
        private float trackerScaleValue;
        /// <summary>
        /// True only while this class holds a GUIManager.BlockInput(true), so CloseWindow releases
        /// the block exactly once.
        /// </summary>
        private bool inputBlocked;
        private bool readyLogged;
        /// <summary>
        /// Measured in unscaled time, so the refresh keeps running while the game's time scale is
        /// changed.
        /// </summary>
        private float nextRefresh;
        /// <summary>
        /// Last screen size seen; starting at zero makes the first refresh resize the window and
        /// place the tracker.
        /// </summary>
        private int screenWidth;
        private int screenHeight;

        internal IReadOnlyList<string> TrackedIds { get { return trackedIds; } }
        internal Vector2 TrackerPosition { get { return trackerPosition; } }
        internal float TrackerScale { get { return trackerScaleValue; } }
        /// <summary>
        /// The tracker shows only when it is enabled and at least one achievement is pinned.
        /// </summary>
        internal bool ShowTracker { get { return trackerEnabled != null && trackerEnabled.Value && trackedIds.Count > 0; } }
        internal bool HideLockedSecrets { get { return hideLockedSecrets != null && hideLockedSecrets.Value; } }
        internal Vector2 WindowSize { get { return new Vector2(windowWidth.Value, windowHeight.Value); } }
        /// <summary>
        /// Any stored value other than "Statistics", including a mistyped one, falls back to
        /// "Achievements".
        /// </summary>
        internal string SelectedTab { get { return selectedTab.Value == "Statistics" ? "Statistics" : "Achievements"; } }
        /// <summary>
        /// A stored category missing from StatisticsCatalog.Categories falls back to "All".
        /// </summary>
        internal string StatisticsCategory { get { return StatisticsCatalog.Categories.Contains(statisticsCategory.Value) ? statisticsCategory.Value : "All"; } }

        private void Awake()
        {
            instance = this;

            // Runs before the Bind calls so that the copied and reloaded file supplies their
            // values instead of the defaults.
            bool migratedConfig = MigratePreviousSettings();
            Enabled = Config.Bind("General", "EnableAchievementsWithMods", true, "Allow achievement progress while BepInEx or other mods are installed.");
            windowEnabled = Config.Bind("Window", "Enabled", true, "Enable the achievement and statistics journal.");
            toggleKey = Config.Bind("Window", "ToggleKey", new KeyboardShortcut(KeyCode.F7), "Open or close the achievement window.");
            hideLockedSecrets = Config.Bind("Window", "HideLockedSecrets", false, "Hide locked secret achievements. Completed secrets remain visible. Hidden secret pins are removed.");
            windowWidth = Config.Bind("Window", "Width", 1080f, "Achievement journal width in UI units. Drag its lower-right corner to change this.");
            windowHeight = Config.Bind("Window", "Height", 700f, "Achievement journal height in UI units. Drag its lower-right corner to change this.");
            selectedTab = Config.Bind("Window", "SelectedTab", "Achievements", "Last journal tab: Achievements or Statistics.");
            statisticsCategory = Config.Bind("Statistics", "Category", "All", "Last statistics category selected in the journal.");
            trackerEnabled = Config.Bind("Tracker", "Enabled", true, "Show pinned achievements below the minimap.");
            pinnedByCharacter = Config.Bind("Tracker", "PinnedByCharacter", "", "Up to three achievement IDs per character. Maintained by the achievement window.");
            trackerX = Config.Bind("Tracker", "PositionX", -20f, "Tracker position from the right screen edge.");
            trackerY = Config.Bind("Tracker", "PositionY", -235f, "Tracker position from the top screen edge.");
            trackerScale = Config.Bind("Tracker", "Scale", 1f, "Tracker size multiplier. Drag its lower-right corner while the journal is open to change this.");

            // Saves only after a migration, so the imported file also gains any keys it did not
            // have.
            if (migratedConfig) Config.Save();
            trackerPosition = new Vector2(trackerX.Value, trackerY.Value);
            trackerScaleValue = trackerScale.Value;
            window = new AchievementWindow(this);
            tracker = new AchievementTracker(this);
            hideLockedSecrets.SettingChanged += OnHideLockedSecretsChanged;

            harmony = new Harmony(PluginGuid);
            // When the method is missing, nothing is patched and achievement eligibility keeps the
            // game's own rule.
            MethodInfo gate = AccessTools.Method(typeof(Achievements), "CanGetAchievements");
            if (gate != null)
            {
                harmony.Patch(gate, prefix: new HarmonyMethod(typeof(Plugin), "AllowAchievementsPrefix"));
                Logger.LogInfo("Achievement progress is enabled for this modded client.");
            }
            else
            {
                Logger.LogError("Valheim's achievement gate changed; achievement eligibility was not modified.");
            }

            // Sends the game's inventory achievements button to this window; the prefix falls back
            // to the vanilla screen if the window cannot open.
            MethodInfo vanilla = AccessTools.Method(typeof(InventoryGui), "OnOpenAchievements");
            if (vanilla != null)
            {
                harmony.Patch(vanilla, prefix: new HarmonyMethod(typeof(Plugin), "OpenInventoryAchievementsPrefix"));
            }

            // Lets Escape or the gamepad B button close this window instead of reaching the game
            // menu.
            MethodInfo menuUpdate = AccessTools.Method(typeof(Menu), "Update");
            if (menuUpdate != null)
            {
                harmony.Patch(menuUpdate, prefix: new HarmonyMethod(typeof(Plugin), "MenuUpdatePrefix"));
            }

            GUIManager.OnCustomGUIAvailable += OnCustomGuiAvailable;
            SceneManager.activeSceneChanged += OnSceneChanged;
            // Covers the case where Jotunn's GUI already exists; otherwise OnCustomGuiAvailable
            // builds the UI later.
            EnsureUi();
        }

        /// <summary>
        /// Copies the old file only when it exists and the current one does not, so an existing
        /// config is never overwritten. Returns true only after a successful copy and reload.
        /// </summary>
        private bool MigratePreviousSettings()
        {
            string previous = Path.Combine(Paths.ConfigPath, PreviousPluginGuid + ".cfg");
            string current = Config.ConfigFilePath;
            if (!File.Exists(previous) || File.Exists(current))
            {
                return false;
            }

            try
            {
                File.Copy(previous, current);
                Config.Reload();
                Logger.LogInfo("Imported settings from the previous achievement plugin.");
                return true;
            }
            catch (Exception exception)
            {
                Logger.LogWarning("Could not import previous achievement settings: " + exception);
                return false;
            }
        }

        private void OnCustomGuiAvailable()
        {
            EnsureUi();
        }

        /// <summary>
        /// The UI objects belong to the old scene, so they are disposed here and rebuilt later by
        /// EnsureUi. Setting characterId to 0 makes the next refresh see a character change and
        /// load that character's pins.
        /// </summary>
        private void OnSceneChanged(Scene previous, Scene next)
        {
            CloseWindow();
            if (window != null) window.Dispose();
            if (tracker != null) tracker.Dispose();
            readyLogged = false;
            snapshot = AchievementSnapshot.Waiting("Loading...");
            statisticsSnapshot = StatisticsSnapshot.Waiting("Loading statistics...");
            window?.SetStatisticsSnapshot(statisticsSnapshot);
            characterId = 0L;
            trackedIds.Clear();
        }

        /// <summary>
        /// Returns false until Jotunn's CustomGUIFront exists, then creates whichever of the window
        /// and tracker is missing. The ready message is logged once per scene because
        /// OnSceneChanged resets readyLogged. On an exception both are torn down so a later call
        /// starts again.
        /// </summary>
        private bool EnsureUi()
        {
            if (GUIManager.CustomGUIFront == null) return false;

            try
            {
                if (!window.Exists) window.Create();
                if (!tracker.Exists) tracker.Create();
                if (window.Exists && tracker.Exists && !readyLogged)
                {
                    readyLogged = true;
                    Logger.LogInfo(PluginName + " ready | " + GetType().Assembly.GetName().Name + " | " + PluginVersion);
                }
                return window.Exists && tracker.Exists;
            }
            catch (Exception exception)
            {
                Logger.LogError("Achievement window creation failed: " + exception);
                CloseWindow();
                window.Dispose();
                tracker.Dispose();
                return false;
            }
        }

        private void Update()
        {
            // Disabling the window in the config closes it even while it is open.
            if (!windowEnabled.Value && window.IsOpen)
            {
                CloseWindow();
            }

            if (windowEnabled.Value && ShortcutPressed())
            {
                // Text focus is checked first so typing the shortcut key into a chat or search
                // field neither opens nor closes the window.
                if (window.HasTextFocus || HasOtherTextFocus())
                {
                    Logger.LogInfo("Achievement shortcut ignored while a text field has focus.");
                }
                else if (window.IsOpen)
                {
                    CloseWindow();
                }
                else if (CanOpen())
                {
                    if (OpenWindow()) Logger.LogInfo("Achievement shortcut opened the window.");
                }
                else
                {
                    Logger.LogInfo("Achievement shortcut ignored while another game menu or text entry is active.");
                }
            }

            // If the window object is gone while input is still blocked, this releases the block
            // so the game does not stay frozen.
            if (!window.Exists && inputBlocked) CloseWindow();
            if (Time.unscaledTime < nextRefresh) return;
            // Throttles the refresh below to twice a second; a pass at 10.0 s makes the next one
            // wait until 10.5 s.
            nextRefresh = Time.unscaledTime + 0.5f;

            try
            {
                if (windowEnabled.Value) EnsureUi();
                Game game = Game.instance;
                PlayerProfile profile = game == null ? null : game.GetPlayerProfile();
                long currentCharacter = profile == null ? 0L : profile.GetPlayerID();
                // A new or missing character (id 0 when there is no profile) closes the window,
                // resets both snapshots and reloads pins, so data from the previous character is
                // never shown.
                if (currentCharacter != characterId)
                {
                    if (window.IsOpen) CloseWindow();
                    characterId = currentCharacter;
                    snapshot = AchievementSnapshot.Waiting("Loading...");
                    statisticsSnapshot = StatisticsSnapshot.Waiting("Loading statistics...");
                    window.SetStatisticsSnapshot(statisticsSnapshot);
                    LoadPins();
                }

                // Achievements are read only while something uses them: an open window, any pin,
                // or an empty snapshot that still needs a first good read.
                if (window.IsOpen || trackedIds.Count > 0 || snapshot.Items.Count == 0)
                {
                    ReadAchievements();
                }
                // Statistics are read only while their tab is visible.
                if (window.IsOpen && window.ShowingStatistics)
                {
                    ReadStatistics();
                }
                PruneHiddenPins();

                if (window.IsOpen)
                {
                    window.SetSnapshot(snapshot);
                    window.SetStatisticsSnapshot(statisticsSnapshot);
                }
                tracker.Update(snapshot, window.IsOpen, trackerEnabled.Value);
                // The tracker is placed from the screen's right and top edges, so it is re-placed
                // whenever the screen or canvas size changes.
                if (Screen.width != screenWidth || Screen.height != screenHeight || window.CanvasSizeChanged)
                {
                    screenWidth = Screen.width;
                    screenHeight = Screen.height;
                    window.Resize();
                    tracker.SetPosition(trackerPosition);
                }
            }
            catch (Exception exception)
            {
                Logger.LogError("Achievement display refresh failed: " + exception);
                snapshot = AchievementSnapshot.Waiting("Achievement progress is temporarily unavailable.");
                statisticsSnapshot = StatisticsSnapshot.Waiting("Recorded statistics are temporarily unavailable.");
                if (window.IsOpen)
                {
                    window.SetSnapshot(snapshot);
                    window.SetStatisticsSnapshot(statisticsSnapshot);
                }
            }
        }

        /// <summary>
        /// Checks both legacy UI InputField and TextMeshPro TMP_InputField components on the
        /// selected object or any of its parents.
        /// </summary>
        private static bool HasOtherTextFocus()
        {
            EventSystem eventSystem = EventSystem.current;
            GameObject selected = eventSystem == null ? null : eventSystem.currentSelectedGameObject;
            if (selected == null) return false;

            InputField legacy = selected.GetComponentInParent<InputField>();
            TMP_InputField modern = selected.GetComponentInParent<TMP_InputField>();
            return (legacy != null && legacy.isFocused) || (modern != null && modern.isFocused);
        }

        /// <summary>
        /// Uses ZInput for the main key and every modifier, and falls back to
        /// KeyboardShortcut.IsDown. A main key of None turns the shortcut off. Example: with
        /// Ctrl+F7 the shortcut fires only on the frame F7 goes down while Ctrl is held.
        /// </summary>
        private bool ShortcutPressed()
        {
            KeyboardShortcut shortcut = toggleKey.Value;
            if (shortcut.MainKey == KeyCode.None) return false;

            bool pressed = ZInput.GetKeyDown(shortcut.MainKey);
            if (pressed)
            {
                foreach (KeyCode modifier in shortcut.Modifiers)
                {
                    if (!ZInput.GetKey(modifier))
                    {
                        pressed = false;
                        break;
                    }
                }
            }
            return pressed || shortcut.IsDown();
        }

        /// <summary>
        /// Needs a running game with a local player, and no menu, console, focused chat or text
        /// input dialog open.
        /// </summary>
        private static bool CanOpen()
        {
            return Game.instance != null
                && Player.m_localPlayer != null
                && !Menu.IsVisible()
                && !Console.IsVisible()
                && !(Chat.instance != null && Chat.instance.HasFocus())
                && !TextInput.IsVisible();
        }

        /// <summary>
        /// Reloads pins if the character changed, reads both snapshots fresh and opens the window.
        /// Blocks input once, hides the inventory and tells the tracker the window is open. Returns
        /// false when the window is disabled, the UI cannot be built or the window did not open;
        /// OpenInventoryAchievementsPrefix relies on that to fall back to the vanilla screen.
        /// </summary>
        internal bool OpenWindow()
        {
            if (!windowEnabled.Value || !EnsureUi()) return false;
            PlayerProfile profile = Game.instance == null ? null : Game.instance.GetPlayerProfile();
            long currentCharacter = profile == null ? 0L : profile.GetPlayerID();
            if (currentCharacter != characterId)
            {
                characterId = currentCharacter;
                LoadPins();
            }
            ReadAchievements();
            ReadStatistics();
            PruneHiddenPins();
            window.Open(snapshot, statisticsSnapshot);
            if (!window.IsOpen) return false;
            if (!inputBlocked)
            {
                GUIManager.BlockInput(true);
                inputBlocked = true;
            }

            InventoryGui inventory = InventoryGui.instance;
            if (inventory != null && InventoryGui.IsVisible()) inventory.Hide();
            tracker.Update(snapshot, true, trackerEnabled.Value);
            return true;
        }

        /// <summary>
        /// A failed read leaves an empty Waiting snapshot, so the condition in Update keeps
        /// retrying it.
        /// </summary>
        private void ReadAchievements()
        {
            try
            {
                snapshot = reader.Read();
            }
            catch (Exception exception)
            {
                Logger.LogError("Achievement progress is unavailable: " + exception);
                snapshot = AchievementSnapshot.Waiting("Achievement progress is temporarily unavailable.");
            }
        }

        private void ReadStatistics()
        {
            try
            {
                statisticsSnapshot = statisticsReader.Read();
            }
            catch (Exception exception)
            {
                Logger.LogWarning("Recorded statistics are temporarily unavailable: " + exception);
                statisticsSnapshot = StatisticsSnapshot.Waiting("Recorded statistics are temporarily unavailable.");
            }
        }

        /// <summary>
        /// Reads statistics at once so the new tab does not wait up to half a second for the next
        /// refresh.
        /// </summary>
        internal void SaveSelectedTab(string tab)
        {
            selectedTab.Value = tab;
            if (tab == "Statistics")
            {
                ReadStatistics();
                window.SetStatisticsSnapshot(statisticsSnapshot);
            }
            Config.Save();
        }

        internal void SaveStatisticsCategory(string category)
        {
            statisticsCategory.Value = category;
            Config.Save();
        }

        /// <summary>
        /// Can be called when the window is already closed or not yet created; input is unblocked
        /// only if this class blocked it.
        /// </summary>
        internal void CloseWindow()
        {
            if (window != null) window.Close();
            if (inputBlocked)
            {
                GUIManager.BlockInput(false);
                inputBlocked = false;
            }
            if (tracker != null) tracker.CloseModal();
        }

        internal bool IsTracked(string id)
        {
            return trackedIds.Contains(id);
        }

        /// <summary>
        /// Returns early when the value is unchanged, which avoids a SettingChanged event and a
        /// config write.
        /// </summary>
        internal void SetHideLockedSecrets(bool value)
        {
            if (hideLockedSecrets.Value == value) return;
            hideLockedSecrets.Value = value;
            Config.Save();
        }

        /// <summary>
        /// When hiding is switched on, achievements are re-read first so pruning sees current
        /// unlock states. The window and tracker are then rebuilt from the result.
        /// </summary>
        private void OnHideLockedSecretsChanged(object sender, EventArgs args)
        {
            if (HideLockedSecrets)
            {
                try { snapshot = reader.Read(); }
                catch (Exception exception)
                {
                    Logger.LogWarning("Could not refresh secret achievement visibility: " + exception);
                    snapshot = AchievementSnapshot.Waiting("Achievement progress is temporarily unavailable.");
                }
            }

            PruneHiddenPins();
            window?.SetSnapshot(snapshot);
            window?.Resize();
            window?.RenderList(true);
            tracker?.Update(snapshot, window != null && window.IsOpen, trackerEnabled.Value);
        }

        private void PruneHiddenPins()
        {
            // Skips pruning unless hiding is on, a character is known and the snapshot belongs to
            // that character with items in it. This keeps a Waiting or stale snapshot from
            // removing valid pins.
            if (!HideLockedSecrets || characterId == 0 || snapshot.CharacterId != characterId || snapshot.Items.Count == 0) return;
            if (AchievementVisibility.RemoveHiddenPins(trackedIds, snapshot, true) > 0) SavePins();
        }

        /// <summary>
        /// Unpins an id that is pinned, or pins it if fewer than three are pinned. A fourth pin is
        /// ignored and nothing is refreshed.
        /// </summary>
        internal void ToggleTracked(string id)
        {
            if (trackedIds.Remove(id))
            {
                SavePins();
            }
            else if (trackedIds.Count < 3)
            {
                trackedIds.Add(id);
                SavePins();
            }
            else
            {
                return;
            }

            window.Resize();
            tracker.Update(snapshot, window.IsOpen, trackerEnabled.Value);
        }

        /// <summary>
        /// Uses the first group whose text before '|' equals the character id. Groups without '|'
        /// are skipped, duplicate ids are dropped and reading stops at three. Example:
        /// "123|a,b;456|c,c" with character 456 gives [c].
        /// </summary>
        private void LoadPins()
        {
            trackedIds.Clear();
            if (characterId == 0L) return;
            string[] groups = pinnedByCharacter.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string group in groups)
            {
                int separator = group.IndexOf('|');
                if (separator < 0) continue;
                if (group.Substring(0, separator) != characterId.ToString(CultureInfo.InvariantCulture)) continue;
                string[] ids = group.Substring(separator + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string id in ids)
                {
                    if (trackedIds.Count >= 3) break;
                    if (!trackedIds.Contains(id)) trackedIds.Add(id);
                }
                break;
            }
        }

        private void SavePins()
        {
            if (characterId == 0L) return;
            // The prefix includes the '|', so id 12 does not match the group "123|a".
            string prefix = characterId.ToString(CultureInfo.InvariantCulture) + "|";
            List<string> groups = pinnedByCharacter.Value
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(group => !group.StartsWith(prefix, StringComparison.Ordinal))
                .ToList();
            // When no pins are left, the character's group is dropped entirely instead of being
            // saved as "id|".
            if (trackedIds.Count > 0) groups.Add(prefix + string.Join(",", trackedIds));
            pinnedByCharacter.Value = string.Join(";", groups);
            Config.Save();
        }

        /// <summary>
        /// Only updates the in-memory position; PersistTrackerPosition writes it to the config.
        /// </summary>
        internal void SaveTrackerPosition(Vector2 value)
        {
            trackerPosition = value;
        }

        /// <summary>
        /// Only updates the in-memory scale; PersistTrackerLayout writes it to the config.
        /// </summary>
        internal void SaveTrackerScale(float value)
        {
            trackerScaleValue = value;
        }

        internal void PersistWindowSize(Vector2 value)
        {
            // Stored rounded to whole UI units, so a drag ending at 1080.4 by 699.6 saves 1080 by
            // 700.
            windowWidth.Value = Mathf.Round(value.x);
            windowHeight.Value = Mathf.Round(value.y);
            Config.Save();
        }

        /// <summary>
        /// Writes only the position; PersistTrackerLayout writes the scale as well.
        /// </summary>
        internal void PersistTrackerPosition()
        {
            trackerX.Value = trackerPosition.x;
            trackerY.Value = trackerPosition.y;
            Config.Save();
        }

        internal void PersistTrackerLayout()
        {
            trackerX.Value = trackerPosition.x;
            trackerY.Value = trackerPosition.y;
            trackerScale.Value = trackerScaleValue;
            Config.Save();
        }

        /// <summary>
        /// Undoes what Awake set up: event handlers, input block, UI objects and Harmony patches.
        /// The static instance is cleared only if it still points here.
        /// </summary>
        private void OnDestroy()
        {
            if (hideLockedSecrets != null) hideLockedSecrets.SettingChanged -= OnHideLockedSecretsChanged;
            GUIManager.OnCustomGUIAvailable -= OnCustomGuiAvailable;
            SceneManager.activeSceneChanged -= OnSceneChanged;
            CloseWindow();
            if (window != null) window.Dispose();
            if (tracker != null) tracker.Dispose();
            if (harmony != null) harmony.UnpatchSelf();
            if (instance == this) instance = null;
        }

        /// <summary>
        /// Harmony prefix: returning false skips the game's check, and __result true reports the
        /// player as eligible. When the setting is off, it returns true and the original check
        /// runs.
        /// </summary>
        private static bool AllowAchievementsPrefix(ref bool __result)
        {
            if (Enabled == null || !Enabled.Value) return true;
            __result = true;
            return false;
        }

        /// <summary>
        /// Skips the vanilla achievements screen only when this window really opened.
        /// </summary>
        private static bool OpenInventoryAchievementsPrefix(InventoryGui __instance)
        {
            if (instance == null || !instance.windowEnabled.Value) return true;
            if (!instance.OpenWindow()) return true;
            return false;
        }

        /// <summary>
        /// While the window is open, this skips the game's Menu.Update on every frame and lets
        /// Escape or gamepad B close the window.
        /// </summary>
        private static bool MenuUpdatePrefix()
        {
            if (instance == null || instance.window == null || !instance.window.IsOpen) return true;
            if (ZInput.GetKeyDown(KeyCode.Escape) || ZInput.GetButtonDown("JoyButtonB")) instance.CloseWindow();
            return false;
        }
    }

    /// <summary>
    /// One requirement of an achievement. Fraction is clamped into 0..1, so 1.3 becomes 1 and -0.2
    /// becomes 0.
    /// </summary>
    internal sealed class CriterionProgress
    {
        internal readonly string Label;
        internal readonly string Value;
        internal readonly float Fraction;
        internal readonly bool Met;
        internal readonly bool CollectionEntry;

        internal CriterionProgress(string label, string value, float fraction, bool met, bool collectionEntry)
        {
            Label = label;
            Value = value;
            Fraction = Math.Max(0f, Math.Min(1f, fraction));
            Met = met;
            CollectionEntry = collectionEntry;
        }
    }

    /// <summary>
    /// Read-only progress for one achievement. The criteria are copied into its own list. MetCount
    /// counts the met criteria. Fraction is 1 when unlocked, 0 with no criteria, and otherwise the
    /// mean of the criterion fractions; for example 0.5, 1 and 0 give 0.5.
    /// </summary>
    internal sealed class AchievementProgress
    {
        internal readonly string Id;
        internal readonly string Name;
        internal readonly string Description;
        internal readonly bool IsSecret;
        internal readonly string Category;
        internal readonly string Difficulty;
        internal readonly Sprite Icon;
        internal readonly bool Unlocked;
        internal readonly System.Collections.ObjectModel.ReadOnlyCollection<CriterionProgress> Criteria;
        internal readonly int GameOrder;
        internal readonly float Fraction;
        internal readonly int MetCount;

        internal AchievementProgress(string id, string name, string description, string category,
            string difficulty, Sprite icon, bool unlocked, IList<CriterionProgress> criteria, int order, bool isSecret = false)
        {
            Id = id;
            Name = name;
            Description = description;
            IsSecret = isSecret;
            Category = category;
            Difficulty = difficulty;
            Icon = icon;
            Unlocked = unlocked;
            Criteria = new System.Collections.ObjectModel.ReadOnlyCollection<CriterionProgress>(new List<CriterionProgress>(criteria));
            GameOrder = order;
            MetCount = Criteria.Count(c => c.Met);
            Fraction = unlocked ? 1f : (Criteria.Count == 0 ? 0f : Criteria.Average(c => c.Fraction));
        }

        /// <summary>
        /// For a locked achievement with several criteria, two of three met reads "2 / 3
        /// requirements". A single criterion shows that criterion's own value text.
        /// </summary>
        internal string Summary
        {
            get
            {
                if (Unlocked) return "Completed";
                if (Criteria.Count == 0) return "No recorded requirements";
                if (Criteria.Count == 1) return Criteria[0].Value;
                return MetCount + " / " + Criteria.Count + " requirements";
            }
        }

        /// <summary>
        /// Null when every criterion is met or there are none.
        /// </summary>
        internal CriterionProgress NextIncomplete
        {
            get { return Criteria.FirstOrDefault(c => !c.Met); }
        }
    }

    /// <summary>
    /// Read-only list of achievement progress for one character, with an id lookup and a key that
    /// describes the catalog's shape.
    /// </summary>
    internal sealed class AchievementSnapshot
    {
        internal readonly System.Collections.ObjectModel.ReadOnlyCollection<AchievementProgress> Items;
        internal readonly string State;
        internal readonly long CharacterId;
        internal readonly string CatalogKey;
        internal readonly Dictionary<string, AchievementProgress> ById;

        internal AchievementSnapshot(IList<AchievementProgress> items, string state, long characterId)
        {
            Items = new System.Collections.ObjectModel.ReadOnlyCollection<AchievementProgress>(new List<AchievementProgress>(items));
            State = state;
            CharacterId = characterId;
            ById = new Dictionary<string, AchievementProgress>(StringComparer.Ordinal);
            // With duplicate ids, the later item wins in ById while both stay in Items.
            foreach (AchievementProgress item in Items) ById[item.Id] = item;
            // Example: "a:2:0|b:1:1". The key changes when items, criterion counts or unlock
            // states change, but not when only progress fractions move.
            CatalogKey = string.Join("|", Items.Select(i => i.Id + ":" + i.Criteria.Count + ":" + (i.Unlocked ? "1" : "0")));
        }

        /// <summary>
        /// Empty placeholder with CharacterId 0 that carries a status message to show while no real
        /// data is available.
        /// </summary>
        internal static AchievementSnapshot Waiting(string state)
        {
            return new AchievementSnapshot(new List<AchievementProgress>(), state, 0L);
        }
    }

    /// <summary>
    /// Rules for hiding locked secret achievements in the list and unpinning them.
    /// </summary>
    internal static class AchievementVisibility
    {
        /// <summary>
        /// Hidden only when hiding is on and the item is both secret and locked.
        /// </summary>
        internal static bool IsVisible(AchievementProgress item, bool hideLockedSecrets)
        {
            return !hideLockedSecrets || !item.IsSecret || item.Unlocked;
        }

        /// <summary>
        /// Also hides completed items when hideCompleted is set.
        /// </summary>
        internal static bool IsVisibleInList(AchievementProgress item, bool hideLockedSecrets, bool hideCompleted)
        {
            return IsVisible(item, hideLockedSecrets) && (!hideCompleted || !item.Unlocked);
        }

        /// <summary>
        /// The exact opposite of IsVisible, so a pin is removed exactly when its item would be
        /// hidden.
        /// </summary>
        internal static bool ShouldUnpin(AchievementProgress item, bool hideLockedSecrets)
        {
            return hideLockedSecrets && item.IsSecret && !item.Unlocked;
        }

        /// <summary>
        /// Ids missing from the snapshot are kept, since there is nothing to judge them by. Returns
        /// how many pins were removed.
        /// </summary>
        internal static int RemoveHiddenPins(List<string> ids, AchievementSnapshot snapshot, bool hideLockedSecrets)
        {
            return ids.RemoveAll(id =>
            {
                AchievementProgress item;
                return snapshot.ById.TryGetValue(id, out item) && ShouldUnpin(item, hideLockedSecrets);
            });
        }

        /// <summary>
        /// Returns indexes into item.Criteria; with missingOnly only unmet criteria are kept, so
        /// all met gives an empty list.
        /// </summary>
        internal static List<int> VisibleCriterionIndexes(AchievementProgress item, bool missingOnly)
        {
            List<int> indexes = new List<int>();
            for (int index = 0; index < item.Criteria.Count; index++)
            {
                if (!missingOnly || !item.Criteria[index].Met) indexes.Add(index);
            }
            return indexes;
        }
    }
}
