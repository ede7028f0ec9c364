/*
 * Sets up a single-player scene the plug-in can run against and drives it from text commands. The
 * constructor builds the character, an achievement catalog with one entry per requirement kind,
 * item and creature prefabs with translations, the pause menu, the inventory panel and two
 * canvases. It then adds the plug-in while no custom GUI layer exists, and only afterwards creates
 * that layer and raises the availability event. Run turns each command into input, stat changes or
 * GUI events and then advances one frame, in which the plug-in and menu get Update and all
 * one-frame input is cleared. Show and Print read the active GUI tree back as indented text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RunestoneRecords.Example
{
    /// <summary>
    /// Plays the host's part: BepInEx loads the plug-in, Jotunn provides the GUI canvas, and the game provides a
    /// character, a small achievement catalog, input and frames. Commands come one a line (see README.md).
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Item prefab names; each is registered with a lower-case $item_ token that translates
        /// back to this spelling. The forager achievement takes only the first seven, so Club is
        /// left out of it.
        /// </summary>
        private static readonly string[] Items = { "Wood", "Stone", "Flint", "Resin", "Mushroom", "Raspberry", "Feathers", "Club" };
        /// <summary>
        /// Creature prefab names; each one's position in this array also sets the amount and
        /// modifier of its hunter requirement.
        /// </summary>
        private static readonly string[] Creatures = { "Troll", "Greyling", "Deer", "Neck", "Boar" };
        /// <summary>
        /// Display names by achievement id; Add looks ids up here, so an id missing from this table
        /// throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>
        {
            ["jumper"] = "Light on Your Feet", ["worldly"] = "Eikthyr Falls", ["hunter"] = "Hunter of the Meadows",
            ["forager"] = "Forager", ["builder"] = "Master Builder", ["explorer"] = "Far North",
            ["secret"] = "Valhalla Awaits", ["homestead"] = "Homestead", ["legend"] = "Legend",
        };

        /// <summary>
        /// Receives command feedback, Show output and settings text; the constructor also routes
        /// Console output to it.
        /// </summary>
        private readonly TextWriter output;
        /// <summary>
        /// The two canvases whose active trees Visible searches and Show prints, the GUI canvas
        /// first, then the HUD canvas.
        /// </summary>
        private readonly GameObject guiCanvas;
        private readonly GameObject hudCanvas;
        /// <summary>
        /// Holds the plug-in component; Frame sends it Update and Dispose destroys it.
        /// </summary>
        private readonly GameObject pluginObject;
        /// <summary>
        /// Receives Update in each frame, right after the plug-in.
        /// </summary>
        private readonly GameObject menuObject;

        public Host(string configFolder, TextWriter output)
        {
            this.output = output;
            // Anything written through Console, including by the plug-in, ends up in the same
            // writer as the command output.
            System.Console.SetOut(output);
            Directory.CreateDirectory(configFolder);
            // The full path keeps the settings file inside the chosen folder whatever the working
            // directory is; the config command reads it back from there.
            Paths.ConfigPath = Path.GetFullPath(configFolder);
            // Fixed screen size and clock start; Frame advances the clock by half a second per
            // command.
            Screen.width = 1920;
            Screen.height = 1080;
            Time.unscaledTime = 0;
            // Gives click, type and drag an event system to build pointer data with and to set the
            // selected object on.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            guiCanvas = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
            hudCanvas = new GameObject("HUD", typeof(RectTransform), typeof(Canvas));
            // The HUD root fills the HUD canvas and is handed to Hud, so whatever the plug-in
            // attaches there is found by Visible and Show.
            GameObject hudRoot = Layer(hudCanvas, "hudroot");
            Hud hud = new GameObject("Hud").AddComponent<Hud>();
            hud.m_rootObject = hudRoot;
            menuObject = new GameObject("Menu");
            menuObject.AddComponent<Menu>();
            new GameObject("InventoryGui").AddComponent<InventoryGui>();
            // The character, catalog and prefabs are in place before the plug-in component is
            // added below.
            PlayTheGame();

            // BepInEx loads the plug-in before Jotunn's GUI exists; Jotunn then announces it.
            GUIManager.CustomGUIFront = null;
            // Adding the component starts the plug-in while CustomGUIFront is still null, so
            // anything it builds on the GUI layer has to wait for the event raised two lines
            // later.
            pluginObject = new GameObject("BepInEx_Manager");
            Plugin = pluginObject.AddComponent<Plugin>();
            // The new layer stretches over the GUI canvas; the window the plug-in builds goes
            // under it.
            GUIManager.CustomGUIFront = Layer(guiCanvas, "CustomGUIFront");
            GUIManager.RaiseCustomGUIAvailable();
        }

        public Plugin Plugin { get; }
        /// <summary>
        /// Null after a 'character 0' command, which also makes the stats lookup in Run null.
        /// </summary>
        public PlayerProfile Profile => Game.instance.GetPlayerProfile();
        /// <summary>
        /// Achievements by id, filled by PlayTheGame; the unlock command flips flags on these same
        /// objects.
        /// </summary>
        public Dictionary<string, Achievement> Catalog { get; } = new Dictionary<string, Achievement>();

        /// <summary>
        /// Creates a child of the canvas anchored at both corners with zero size delta, so it
        /// always covers the whole canvas.
        /// </summary>
        private static GameObject Layer(GameObject canvas, string name)
        {
            GameObject layer = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)layer.transform;
            rect.SetParent(canvas.transform, false);
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.sizeDelta = Vector2.zero;
            return layer;
        }

        /// <summary>
        /// Builds the world the plug-in reads: the game with a modded flag and a profile, a local
        /// player, hidden console and text input, translations, prefabs, and a catalog covering
        /// each requirement kind. The achievement manager is created last, from the finished
        /// catalog, and is marked as platform-initialized.
        /// </summary>
        private void PlayTheGame()
        {
            Game.isModded = true;
            Game.instance = new Game { m_playerProfile = new PlayerProfile(1, "Astrid") };
            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            Chat.instance = new Chat();
            Console.m_visible = false;
            TextInput.m_visible = false;
            Localization.instance = new Localization();
            ObjectDB.instance = new ObjectDB();
            ZNetScene.instance = new ZNetScene();
            // Each item gets a prefab whose shared name is a $item_ token, plus a translation for
            // that token without the $; for example Wood gives $item_wood, translated to Wood.
            foreach (string item in Items)
            {
                GameObject prefab = new GameObject(item);
                prefab.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + item.ToLowerInvariant();
                ObjectDB.instance.m_items.Add(prefab);
                Localization.instance.m_translations["item_" + item.ToLowerInvariant()] = item;
            }
            // Creatures follow the same pattern with $enemy_ tokens on a Character in the scene
            // prefabs; the workbench below does the same with a Piece.
            foreach (string creature in Creatures)
            {
                GameObject prefab = new GameObject(creature);
                prefab.AddComponent<Character>().m_name = "$enemy_" + creature.ToLowerInvariant();
                ZNetScene.instance.m_prefabs.Add(prefab);
                Localization.instance.m_translations["enemy_" + creature.ToLowerInvariant()] = creature;
            }
            GameObject workbench = new GameObject("piece_workbench");
            workbench.AddComponent<Piece>().m_name = "$piece_workbench";
            ZNetScene.instance.m_prefabs.Add(workbench);
            Localization.instance.m_translations["piece_workbench"] = "Workbench";

            Add("jumper", a => a.m_statTrigger = Stats((PlayerStatType.Jumps, 100)));
            Add("worldly", a => a.m_knownWorldKeysTriggers = Needs(("defeated_eikthyr", 1)));
            // The index does double duty: Troll needs 1 kill with modifier 0 and Greyling 2 with
            // modifier 1, up to Boar with 5 and modifier 4.
            Add("hunter", a => a.m_enemyStatsTriggers = Creatures.Select((creature, method) => new Achievement.EnemyStatRequirement
            { m_stat = creature, m_amount = method + 1, m_modifier = (Achievement.EnemyModifier)method }).ToList());
            // Seven items, each needing 10 pickups; Club is not among them.
            Add("forager", a => a.m_itemPickupTriggers = Needs(Items.Take(7).Select(item => (item, 10f)).ToArray()));
            Add("builder", a =>
            {
                // Two stat thresholds together, with the lenient build flag set.
                a.m_statTrigger = Stats((PlayerStatType.Builds, 100), (PlayerStatType.BuiltPieces, 50));
                a.m_lenientBuildAchievement = true;
            });
            Add("explorer", a => a.m_statTrigger = Stats((PlayerStatType.ExploreNorth, 600)));
            // A single death unlocks it, and it is marked secret, so the hide-locked-secrets
            // setting applies to it.
            Add("secret", a => { a.m_statTrigger = Stats((PlayerStatType.Deaths, 1)); a.m_isSecret = true; });
            // Needs one entry in each of six dictionary-based requirement kinds, matching the
            // collection names the record command accepts.
            Add("homestead", a =>
            {
                a.m_knownWorldTriggers = Needs(("Midgard", 60));
                a.m_knownCommandsTriggers = Needs(("help", 1));
                a.m_itemCraftTriggers = Needs(("Club", 1));
                a.m_foodEatenTriggers = Needs(("Raspberry", 1));
                a.m_pickableTriggers = Needs(("Pickable_Mushroom", 5));
                a.m_piecePlacedTriggers = Needs(("piece_workbench", 1));
            });
            // Legend holds the two earlier achievements by reference, so it must be added after
            // jumper and worldly or the Catalog lookup throws.
            Add("legend", a => a.m_otherAchievementTriggers = new List<Achievement> { Catalog["jumper"], Catalog["worldly"] });
            Achievements.m_instance = new Achievements();
            // All catalog entries go into a single achievement list.
            Achievements.m_instance.m_achievementLists.Add(new AchievementList { m_achievements = Catalog.Values.ToList() });
            Achievements.m_platformInitialized = true;
        }

        /// <summary>
        /// Creates an achievement with $ach_ name and description tokens and an empty sprite,
        /// registers both translations, and lets requirements fill in the triggers. Only then is it
        /// stored, so a requirement that throws leaves nothing in the catalog.
        /// </summary>
        private void Add(string id, Action<Achievement> requirements)
        {
            Achievement achievement = new Achievement { m_id = id, m_name = "$ach_" + id, m_description = "$ach_" + id + "_desc", m_icon = new Sprite() };
            Localization.instance.m_translations["ach_" + id] = Names[id];
            Localization.instance.m_translations["ach_" + id + "_desc"] = "Earn " + Names[id] + ".";
            requirements(achievement);
            Catalog[id] = achievement;
        }

        /// <summary>
        /// Turns (stat, amount) pairs into player-stat thresholds that are met at or above the
        /// amount.
        /// </summary>
        private static List<Achievement.PlayerStatRequirement> Stats(params (PlayerStatType stat, float amount)[] needs) =>
            needs.Select(n => new Achievement.PlayerStatRequirement { m_stat = n.stat, m_amountAboveEquals = n.amount }).ToList();

        /// <summary>
        /// Turns (key, amount) pairs into dictionary-stat requirements; for example ("help", 1)
        /// asks for one known command.
        /// </summary>
        private static List<Achievement.DictStatRequirement> Needs(params (string stat, float amount)[] needs) =>
            needs.Select(n => new Achievement.DictStatRequirement { m_stat = n.stat, m_amount = n.amount }).ToList();

        /// <summary>Carries out one command, then runs one frame.</summary>
        public void Run(string line)
        {
            // Words are split on spaces with empty entries dropped; a blank line returns before
            // any frame runs.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            // Everything after the first word, trimmed; for example 'click  Hide completed ' gives
            // 'Hide completed'.
            string rest = line.Trim().Substring(words[0].Length).Trim();
            // Statistics of the current character; null when no profile is set, so stat, record
            // and kill need a character.
            PlayerProfile.PlayerStats stats = Profile?.m_playerStats[0];
            switch (words[0])
            {
                case "key":
                    // The first key is pressed this frame and any further keys are held, as in
                    // 'key F7 LeftShift'; Frame clears both afterwards.
                    Input.KeysDown.Add(Enum.Parse<KeyCode>(words[1]));
                    foreach (string modifier in words.Skip(2)) Input.KeysHeld.Add(Enum.Parse<KeyCode>(modifier));
                    break;
                case "button": Input.ButtonsDown.Add(rest); break;
                case "click":
                    // Takes the first active button, in GUI-then-HUD tree order, whose own name,
                    // parent's name or text label equals the rest of the line.
                    Button button = Visible().Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null &&
                        (b.name == rest || b.transform.parent?.name == rest || b.GetComponentInChildren<TextMeshProUGUI>()?.text == rest));
                    if (button == null) output.WriteLine("No button " + rest);
                    else button.OnPointerClick(new PointerEventData(EventSystem.current));
                    break;
                case "type":
                    // The first visible input field gets the selection and the text; with none
                    // visible, the selection is cleared and nothing is typed.
                    InputField field = Visible().Select(o => o.GetComponent<InputField>()).FirstOrDefault(f => f != null);
                    EventSystem.current.SetSelectedGameObject(field?.gameObject);
                    if (field != null) field.text = rest;
                    break;
                // Two numbers give the screen delta, and the remaining words give the object name,
                // which may contain spaces.
                case "drag": Drag(new Vector2(Number(words[1]), Number(words[2])), string.Join(" ", words.Skip(3))); break;
                case "inventory":
                    InventoryGui.instance.Show();
                    InventoryGui.instance.OnOpenAchievements();
                    break;
                // Overwrites a stat with the given number; the enum name must match exactly or
                // Enum.Parse throws.
                case "stat": stats.m_stats[Enum.Parse<PlayerStatType>(words[1])] = Number(words[2]); break;
                // Sets one key in a named collection, as in 'record pickups Wood 10'.
                case "record": Collection(stats, words[1])[words[2]] = Number(words[3]); break;
                case "kill":
                    // The optional fourth word names the modifier; without it the count goes into
                    // the modifier-0 table.
                    int method = words.Length > 3 ? (int)Enum.Parse<Achievement.EnemyModifier>(words[3]) : 0;
                    stats.m_enemyStats[method][words[1]] = Number(words[2]);
                    break;
                case "unlock": Catalog[words[1]].m_unlocked = true; break;
                case "character":
                    long id = long.Parse(words[1], CultureInfo.InvariantCulture);
                    // Id 0 removes the profile; any other id starts a new character named by the
                    // remaining words.
                    Game.instance.m_playerProfile = id == 0 ? null : new PlayerProfile(id, string.Join(" ", words.Skip(2)));
                    break;
                case "scene": SceneManager.LoadScene("main"); break;
                case "gate": output.WriteLine("Achievement gate: " + (Achievements.m_instance.CanGetAchievements() ? "open" : "closed")); break;
                case "show": output.Write(Show()); break;
                case "config":
                    string path = Plugin.Config.ConfigFilePath;
                    output.Write(File.Exists(path) ? File.ReadAllText(path) : "No settings file yet.\n");
                    break;
                default: output.WriteLine("Unknown command: " + line); break;
            }
            // Every non-blank line, even an unknown command, ends with one frame.
            Frame();
        }

        /// <summary>
        /// One game frame: the clock moves on half a second, the plug-in and then the menu get
        /// Update, and all one-frame input is cleared, so a key or button counts in exactly one
        /// Update.
        /// </summary>
        private void Frame()
        {
            Time.unscaledTime += .5f;
            pluginObject.SendMessage("Update");
            menuObject.SendMessage("Update");
            Input.KeysDown.Clear();
            Input.KeysHeld.Clear();
            Input.ButtonsDown.Clear();
        }

        /// <summary>
        /// Parses with the invariant culture, so decimals always use a dot.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Maps a command's collection name to the matching dictionary in the stats; any other name
        /// throws ArgumentException.
        /// </summary>
        private static Dictionary<string, float> Collection(PlayerProfile.PlayerStats stats, string name)
        {
            switch (name)
            {
                case "worlds": return stats.m_knownWorlds;
                case "worldkeys": return stats.m_knownWorldKeys;
                case "commands": return stats.m_knownCommands;
                case "pickups": return stats.m_itemPickupStats;
                case "crafted": return stats.m_itemCraftStats;
                case "gathered": return stats.m_pickableStats;
                case "food": return stats.m_foodEatenStats;
                case "pieces": return stats.m_piecesPlacedStats;
                default: throw new ArgumentException("Unknown collection " + name);
            }
        }

        /// <summary>Drags from the object's pivot by the given screen units (y up), through its drag handler.</summary>
        private void Drag(Vector2 delta, string name)
        {
            // Only active objects on either canvas that have a drag handler and exactly this name
            // qualify.
            GameObject target = Visible().FirstOrDefault(o => o.name == name && o.GetComponent<IDragHandler>() != null);
            if (target == null)
            {
                output.WriteLine("Nothing to drag called " + name);
                return;
            }
            // The press starts at the target's pivot position, and the whole begin, drag and end
            // sequence happens within one command. The begin and end handlers are optional; the
            // drag handler is not.
            Vector2 start = target.transform.position;
            PointerEventData pointer = new PointerEventData(EventSystem.current) { position = start };
            target.GetComponent<IBeginDragHandler>()?.OnBeginDrag(pointer);
            pointer.position = start + delta;
            target.GetComponent<IDragHandler>().OnDrag(pointer);
            target.GetComponent<IEndDragHandler>()?.OnEndDrag(pointer);
        }

        /// <summary>
        /// Active objects of the GUI canvas, then of the HUD canvas, in depth-first order with each
        /// parent before its children.
        /// </summary>
        private IEnumerable<GameObject> Visible() => Active(guiCanvas.transform).Concat(Active(hudCanvas.transform));

        private static IEnumerable<GameObject> Active(Transform transform)
        {
            // An inactive object ends its branch, so the children of a hidden parent are never
            // reached even though only activeSelf is checked.
            if (!transform.gameObject.activeSelf) yield break;
            yield return transform.gameObject;
            foreach (Transform child in transform)
            {
                foreach (GameObject found in Active(child)) yield return found;
            }
        }

        /// <summary>What the screen shows: each active text, button and progress bar, indented by depth.</summary>
        public string Show()
        {
            // Status lines for the pause menu, the game's own achievement panel and blocked input
            // come before the tree.
            StringWriter screen = new StringWriter();
            if (Menu.IsVisible()) screen.WriteLine("(pause menu)");
            if (InventoryGui.instance.m_achievementsOpen) screen.WriteLine("(the game's achievement panel)");
            if (GUIManager.IsInputBlocked) screen.WriteLine("(game input blocked)");
            Print(screen, guiCanvas.transform, 0);
            Print(screen, hudCanvas.transform, 0);
            return screen.ToString();
        }

        /// <summary>
        /// Prints one object and then recurses into its children; objects without text add no line
        /// and no indentation.
        /// </summary>
        private static void Print(StringWriter screen, Transform transform, int depth)
        {
            GameObject item = transform.gameObject;
            if (!item.activeSelf) return;
            // Buttons print as their name in brackets. An object named Fill under an Image prints
            // its anchorMax.x as a percentage, so 0.456 gives 'bar 46%'. Anything else uses its
            // TextMeshPro or legacy text.
            string text = item.GetComponent<Button>() != null ? "[" + item.name + "]"
                : item.name == "Fill" && item.transform.parent.GetComponent<Image>() != null
                    ? "bar " + Mathf.Round(((RectTransform)item.transform).anchorMax.x * 100) + "%"
                    : item.GetComponent<TextMeshProUGUI>()?.text ?? item.GetComponent<Text>()?.text;
            // Two spaces per depth level, with the continuation lines of multi-line text indented
            // two more.
            if (!string.IsNullOrEmpty(text)) screen.WriteLine(new string(' ', depth * 2) + text.Replace("\n", "\n" + new string(' ', depth * 2 + 2)));
            foreach (Transform child in transform) Print(screen, child, string.IsNullOrEmpty(text) ? depth : depth + 1);
        }

        /// <summary>
        /// Only the plug-in object is destroyed; the canvases and game objects remain.
        /// </summary>
        public void Dispose() => UnityEngine.Object.Destroy(pluginObject);
    }
}
