/*
 * Builds and maintains a Unity UI statistics browser: a category column on the left and, on the
 * right, a search box, a coverage note, column headings and a scrolling list of recorded values,
 * some with nested breakdown lists. Create builds the widgets once and leaves them hidden;
 * SetVisible shows them and triggers Render, which tears down and rebuilds every row from the
 * current snapshot. SetSnapshot compares a fingerprint string of what would be shown against the
 * one saved at the last Render, and rebuilds only when the layout would change; otherwise it just
 * rewrites the value texts in place. Scroll offsets, expanded rows and rows collapsed during a
 * search are kept across rebuilds and are reset when the character id changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunestoneRecords
{
    /// <summary>
    /// Create must run before anything else has an effect, because every public method returns
    /// early while root or scroll is null.
    /// </summary>
    internal sealed class StatisticsPanel : IDisposable
    {
        private readonly Plugin owner;
        private GameObject root;
        private InputField search;
        private ScrollRect scroll;
        private TextMeshProUGUI state;
        private TextMeshProUGUI historyNote;
        private RectTransform columnHeadings;
        private RectTransform main;
        /// <summary>
        /// Name of the selected category; the value "All" disables category filtering in
        /// VisibleItems.
        /// </summary>
        private string category;
        /// <summary>
        /// Main list offset in content pixels (anchoredPosition.y) rather than a normalized value,
        /// so it still means the same place after a rebuild changes the content height.
        /// </summary>
        private float mainPosition;
        /// <summary>
        /// Viewport width used by the last Render; row text is measured against it, and Resize
        /// rebuilds when it drifts.
        /// </summary>
        private float listWidth;
        private long characterId;
        private readonly Dictionary<string, Button> categories = new Dictionary<string, Button>();
        /// <summary>
        /// Maps a record id, top-level or nested, to the value label drawn for it, so SetSnapshot
        /// can update numbers without rebuilding rows.
        /// </summary>
        private readonly Dictionary<string, ValueView> values = new Dictionary<string, ValueView>();
        /// <summary>
        /// Ids the user explicitly opened.
        /// </summary>
        private readonly HashSet<string> expanded = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Ids the user closed while a search would otherwise auto-open them; emptied whenever the
        /// search text changes.
        /// </summary>
        private readonly HashSet<string> searchCollapsed = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Normalized positions of nested breakdown lists, keyed by the parent record id.
        /// </summary>
        private readonly Dictionary<string, float> detailPositions = new Dictionary<string, float>(StringComparer.Ordinal);
        private readonly Dictionary<string, ScrollRect> details = new Dictionary<string, ScrollRect>(StringComparer.Ordinal);
        private StatisticsSnapshot snapshot = StatisticsSnapshot.Waiting("Loading statistics...");
        private string searchText = "";
        /// <summary>
        /// Fingerprint from VisibleStructure at the last Render; an empty string means no rows have
        /// been built yet.
        /// </summary>
        private string structure = "";

        internal StatisticsPanel(Plugin plugin)
        {
            owner = plugin;
            category = plugin.StatisticsCategory;
        }

        internal bool IsVisible => root != null && root.activeInHierarchy;

        internal bool HasTextFocus => IsVisible && search != null && search.isFocused;

        /// <summary>
        /// A CharacterId of 0 means no character is loaded, so the snapshot state message is shown
        /// instead of a name.
        /// </summary>
        internal string Summary => snapshot.CharacterId == 0 ? snapshot.State ?? "Recorded statistics" : snapshot.CharacterName + " — Recorded statistics";

        internal void Create(Transform parent)
        {
            // Repeated calls are ignored, so the widgets and listeners are only built once per
            // instance.
            if (root != null)
            {
                return;
            }

            root = AchievementUi.Fill(parent, "Statistics Content", Vector2.zero, Vector2.zero).gameObject;
            RectTransform categoryRoot = AchievementUi.Box(root.transform, "Statistics Categories", AchievementUi.Dark, Vector2.zero, new Vector2(0f, 1f), new Vector2(14f, 14f), new Vector2(224f, -148f), false);
            Rect(AchievementUi.Text(categoryRoot, "Heading", "CATEGORIES", 19, AchievementUi.Gold).rectTransform, new Vector2(0f, 1f), Vector2.one, new Vector2(14f, -38f), new Vector2(-10f, -8f));
            ScrollRect categoryList = AchievementUi.Scroll(categoryRoot, "Statistics Category List", 180f);
            Rect(categoryList.transform as RectTransform, Vector2.zero, Vector2.one, new Vector2(8f, 52f), new Vector2(-8f, -43f));
            // Each foreach iteration has its own name variable, so each listener selects its own
            // category; Render(false) sends the new list back to the top.
            foreach (string name in StatisticsCatalog.Categories)
            {
                Button button = AchievementUi.Button(categoryList.content, "Category " + name, name, 16);
                button.gameObject.AddComponent<LayoutElement>().preferredHeight = 43f;
                button.onClick.AddListener(() =>
                {
                    category = name;
                    owner.SaveStatisticsCategory(name);
                    Render(false);
                });
                categories[name] = button;
            }
            Rect(AchievementUi.Text(categoryRoot, "Hint", "F7  •  Esc to close", 14, AchievementUi.Muted).rectTransform, Vector2.zero, new Vector2(1f, 0f), new Vector2(12f, 12f), new Vector2(-10f, 38f));

            main = AchievementUi.Box(root.transform, "Statistics Main", new Color(0.095f, 0.075f, 0.06f, 0.93f), Vector2.zero, Vector2.one, new Vector2(234f, 14f), new Vector2(-14f, -148f), false);
            RectTransform searchBox = AchievementUi.Box(main, "Statistics Search", new Color(0.045f, 0.04f, 0.035f, 1f), new Vector2(0f, 1f), Vector2.one, new Vector2(10f, -43f), new Vector2(-10f, -7f), true);
            search = searchBox.gameObject.AddComponent<InputField>();
            Text input = LegacyText(searchBox, "Input", searchText, AchievementUi.Ink);
            Text placeholder = LegacyText(searchBox, "Placeholder", "Search statistics and recorded items...", AchievementUi.Muted);
            search.textComponent = input;
            search.placeholder = placeholder;
            // Puts back search text that survived an earlier Dispose without firing
            // onValueChanged, which would otherwise clear searchCollapsed and rebuild.
            search.SetTextWithoutNotify(searchText);
            // Manual collapses belonged to the previous query, so they are dropped, and the list
            // restarts at the top.
            search.onValueChanged.AddListener(text =>
            {
                searchText = text;
                searchCollapsed.Clear();
                Render(false);
            });
            historyNote = AchievementUi.Text(main, "History Coverage", "Recorded totals for this character. Historical coverage varies; earlier activity may be missing. — means unavailable.", 14, AchievementUi.Muted, TextAlignmentOptions.TopLeft);
            Rect(historyNote.rectTransform, new Vector2(0f, 1f), Vector2.one, new Vector2(13f, -98f), new Vector2(-13f, -50f));
            RectTransform headings = AchievementUi.Box(main, "Column Headings", AchievementUi.Dark, new Vector2(0f, 1f), Vector2.one, new Vector2(10f, -126f), new Vector2(-10f, -99f), false);
            columnHeadings = headings;
            Rect(AchievementUi.Text(headings, "Statistic Column", "STATISTIC", 14, AchievementUi.Gold).rectTransform, Vector2.zero, new Vector2(.65f, 1f), new Vector2(10f, 0f), Vector2.zero);
            Rect(AchievementUi.Text(headings, "Value Column", "RECORDED VALUE", 13, AchievementUi.Gold, TextAlignmentOptions.MidlineRight).rectTransform, new Vector2(.65f, 0f), Vector2.one, Vector2.zero, new Vector2(-23f, 0f));
            scroll = AchievementUi.Scroll(main, "Statistics List", 260f);
            Rect(scroll.transform as RectTransform, Vector2.zero, Vector2.one, new Vector2(10f, 11f), new Vector2(-10f, -132f));
            // The empty-state label sits inside the scroll content; Render skips it when
            // destroying rows and only toggles it.
            state = AchievementUi.Text(scroll.content, "Statistics State", "", 19, AchievementUi.Muted, TextAlignmentOptions.Center);
            state.gameObject.AddComponent<LayoutElement>().preferredHeight = 100f;
            root.SetActive(false);
        }

        internal void SetVisible(bool visible)
        {
            if (root == null)
            {
                return;
            }

            // Positions are saved before deactivating because RememberPositions does nothing once
            // IsVisible is false.
            if (!visible)
            {
                RememberPositions();
            }

            root.SetActive(visible);
            if (visible)
            {
                Render();
            }
        }

        internal void SetSnapshot(StatisticsSnapshot current)
        {
            // A new character invalidates every per-row state, so expansion, collapses, saved
            // offsets and row lookups are all reset and the list is moved back to the top.
            bool characterChanged = current.CharacterId != characterId;
            if (characterChanged)
            {
                characterId = current.CharacterId;
                expanded.Clear();
                searchCollapsed.Clear();
                detailPositions.Clear();
                mainPosition = 0f;
                structure = "";
                details.Clear();
                values.Clear();
                if (scroll != null)
                {
                    scroll.StopMovement();
                    scroll.content.anchoredPosition = Vector2.zero;
                }
            }
            snapshot = current;
            if (!IsVisible)
            {
                return;
            }
            // Displayed values are not part of the fingerprint, so a snapshot that only changes
            // numbers skips this rebuild; offsets are kept only for the same character, since a
            // new one was already reset above.
            if (VisibleStructure() != structure)
            {
                Render(!characterChanged);
                return;
            }
            foreach (StatisticRecord item in snapshot.Items)
            {
                Refresh(item);
            }
            if (state.gameObject.activeSelf)
            {
                state.text = snapshot.State ?? "No statistics match your search.";
            }
        }

        internal void Resize()
        {
            if (!IsVisible || scroll == null)
            {
                return;
            }
            // The canvas is refreshed so the viewport rect reflects the new window size;
            // differences of 1 px or less do not rebuild.
            Canvas.ForceUpdateCanvases();
            if (Mathf.Abs(listWidth - scroll.viewport.rect.width) > 1f)
            {
                Render();
            }
        }

        internal void RememberPositions()
        {
            if (!IsVisible || scroll == null)
            {
                return;
            }
            mainPosition = scroll.content.anchoredPosition.y;
            foreach (KeyValuePair<string, ScrollRect> detail in details)
            {
                if (detail.Value != null)
                {
                    detailPositions[detail.Key] = detail.Value.verticalNormalizedPosition;
                }
            }
        }

        /// <summary>
        /// Moves the event-system selection to the current category's button; nothing happens if
        /// that category name has no button.
        /// </summary>
        internal void FocusCategory()
        {
            if (EventSystem.current != null && categories.TryGetValue(category, out Button button))
            {
                EventSystem.current.SetSelectedGameObject(button.gameObject);
            }
        }

        private IEnumerable<StatisticRecord> VisibleItems() => snapshot.Items.Where(i => (category == "All" || i.Category == category) && StatisticsQuery.Matches(i, searchText));

        /// <summary>
        /// A row is open if the user opened it, or if a non-blank search is active, the row has a
        /// breakdown, and the user has not closed it during that search.
        /// </summary>
        private bool IsExpanded(StatisticRecord item) => expanded.Contains(item.Id) || (!string.IsNullOrWhiteSpace(searchText) && item.Breakdown.Count > 0 && !searchCollapsed.Contains(item.Id));

        /// <summary>
        /// Flattens at most two levels below a record; when the parent's label itself contains the
        /// trimmed search text, grandchildren are listed unfiltered, otherwise they are filtered by
        /// the search too.
        /// </summary>
        private IEnumerable<StatisticRecord> VisibleDetails(StatisticRecord item)
        {
            foreach (StatisticRecord child in StatisticsQuery.Children(item, searchText))
            {
                yield return child;
                string childSearch = string.IsNullOrWhiteSpace(searchText) || item.Label.IndexOf(searchText.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0 ? "" : searchText;
                foreach (StatisticRecord grandchild in StatisticsQuery.Children(child, childSearch))
                {
                    yield return grandchild;
                }
            }
        }

        /// <summary>
        /// Fingerprint of everything that affects layout but not the displayed values. Ids are
        /// prefixed with their length to keep their boundaries unambiguous. For example, an
        /// unopened record with id "a", label "Kills", no note and a breakdown gives
        /// "1:a:Kills::expandable", and the snapshot state is appended after the final "|".
        /// </summary>
        private string VisibleStructure() => string.Join("|", VisibleItems().Select(i => i.Id.Length + ":" + i.Id + ":" + i.Label + ":" + i.Note + ":" + (IsExpanded(i) ? string.Join(",", VisibleDetails(i).Select(child => child.Id.Length + ":" + child.Id + ":" + child.Label)) : i.Breakdown.Count > 0 ? "expandable" : "plain"))) + "|" + snapshot.State;

        /// <summary>
        /// preserve=false discards saved offsets so the list and every nested list open at the top.
        /// </summary>
        private void Render(bool preserve = true)
        {
            if (!IsVisible || scroll == null)
            {
                return;
            }
            // Before the first Render after Create, structure is "" and the fresh scroll holds no
            // position worth keeping, so the saved one is restored instead.
            if (preserve && structure != "")
            {
                RememberPositions();
            }
            else
            {
                mainPosition = 0f;
                detailPositions.Clear();
            }
            // Stops scroll inertia so it does not carry over into the rebuilt content.
            scroll.StopMovement();
            foreach (Transform child in scroll.content)
            {
                if (child != state.transform)
                {
                    // Destroy takes effect only at the end of the frame, so rows are deactivated
                    // first to drop out of layout before the canvas is measured below.
                    child.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }
            values.Clear();
            details.Clear();

            // Reserve space in this rebuild; changing the offsets later would invalidate the scroll layout.
            Canvas.ForceUpdateCanvases();
            // The note is measured at the main area's width minus its 13 px side insets. For
            // example, a 41.3 px measurement gives 42 + 6 = 48, so the note spans -98 to -50, the
            // headings -128 to -101 and the list starts at -134; 38 is the floor.
            float historyHeight = Mathf.Max(38f, Mathf.Ceil(historyNote.GetPreferredValues(historyNote.text, Mathf.Max(80f, main.rect.width - 26f), 0f).y) + 6f);
            float headerTop = 50f + historyHeight;
            float top = headerTop + 3f;
            Rect(historyNote.rectTransform, new Vector2(0f, 1f), Vector2.one, new Vector2(13f, -50f - historyHeight), new Vector2(-13f, -50f));
            Rect(columnHeadings, new Vector2(0f, 1f), Vector2.one, new Vector2(10f, -top - 27f), new Vector2(-10f, -top));
            scroll.GetComponent<RectTransform>().offsetMax = new Vector2(-10f, -top - 33f);

            Canvas.ForceUpdateCanvases();
            // Measured after the list offsets above are applied, because CreateRow and
            // DetailHeight size text against this width.
            listWidth = scroll.viewport.rect.width;
            List<StatisticRecord> items = VisibleItems().ToList();
            foreach (StatisticRecord item in items)
            {
                CreateRow(item);
            }
            state.gameObject.SetActive(items.Count == 0);
            state.text = snapshot.State ?? "No statistics match your search.";
            foreach (KeyValuePair<string, Button> item in categories)
            {
                AchievementUi.Caption(item.Value, item.Key, category == item.Key ? AchievementUi.Gold : AchievementUi.Ink);
            }
            // Recorded after rows are built so SetSnapshot compares against exactly what is on
            // screen.
            structure = VisibleStructure();

            Canvas.ForceUpdateCanvases();
            // travel is how far the content can scroll. For example, content 1000 and viewport 400
            // give travel 600, and a saved offset of 150 restores 1 − 150/600 = 0.75. The clamp
            // handles content that shrank, and content that fits is pinned to the top (1).
            float travel = Mathf.Max(0f, scroll.content.rect.height - scroll.viewport.rect.height);
            scroll.verticalNormalizedPosition = travel <= .01f ? 1f : 1f - Mathf.Clamp(mainPosition, 0f, travel) / travel;
            foreach (KeyValuePair<string, ScrollRect> detail in details)
            {
                // Nested lists without a saved position open at the top.
                detail.Value.verticalNormalizedPosition = detailPositions.TryGetValue(detail.Key, out float position) ? position : 1f;
            }
        }

        private void CreateRow(StatisticRecord item)
        {
            bool expandable = item.Breakdown.Count > 0;
            // open is fixed when the row is built; the click handler toggles from this value and
            // then rebuilds.
            bool open = expandable && IsExpanded(item);
            List<StatisticRecord> visibleDetails = open ? VisibleDetails(item).ToList() : new List<StatisticRecord>();
            LayoutElement row = AchievementUi.Layout(scroll.content, "Statistic " + item.Id, 46f);
            Image rowBackground = row.gameObject.AddComponent<Image>();
            rowBackground.color = AchievementUi.Row;
            rowBackground.raycastTarget = false;
            Button header = AchievementUi.Button(row.transform, "Statistic Header", "");
            header.interactable = expandable;
            if (expandable)
            {
                header.onClick.AddListener(() =>
                {
                    // Closing also marks the row in searchCollapsed so an active search does not
                    // reopen it. Removing the row from details stops the preserving Render from
                    // saving the offset again, so the toggled list starts at the top.
                    RememberPositions();
                    if (open)
                    {
                        expanded.Remove(item.Id);
                        searchCollapsed.Add(item.Id);
                    }
                    else
                    {
                        expanded.Add(item.Id);
                        searchCollapsed.Remove(item.Id);
                    }
                    detailPositions.Remove(item.Id);
                    details.Remove(item.Id);
                    Render();
                });
            }
            TextMeshProUGUI label = AchievementUi.Text(header.transform, "Statistic", (expandable ? (open ? "−  " : "+  ") : "") + item.Label, 17, AchievementUi.Ink);
            label.richText = false; // Statistic names/display records must remain inert game text.
            // The label gets the left 65% of the list minus padding, with a 70 px floor; for
            // example, a list width of 600 gives 360 px, and the row is at least 44 px tall.
            float textWidth = Mathf.Max(70f, listWidth * 0.65f - 30f);
            float labelHeight = Mathf.Max(44f, Mathf.Ceil(label.GetPreferredValues(label.text, textWidth, 0f).y) + 16f);
            Rect(header.transform as RectTransform, new Vector2(0f, 1f), Vector2.one, new Vector2(0f, -labelHeight), Vector2.zero);
            Rect(label.rectTransform, Vector2.zero, new Vector2(.65f, 1f), new Vector2(12f, 4f), new Vector2(-8f, -4f));
            TextMeshProUGUI value = AchievementUi.Text(header.transform, "Recorded Value", item.Display, 17, AchievementUi.Gold, TextAlignmentOptions.MidlineRight);
            Rect(value.rectTransform, new Vector2(.65f, 0), Vector2.one, new Vector2(2f, 4f), new Vector2(-12f, -4f));
            value.enableAutoSizing = true;
            value.fontSizeMin = 12f;
            value.fontSizeMax = 17f;
            // Nested entries share this dictionary, so a repeated id keeps only the last label
            // built for it.
            values[item.Id] = new ValueView { Value = value };
            float noteHeight = 0f;
            if (!string.IsNullOrEmpty(item.Note))
            {
                TextMeshProUGUI note = AchievementUi.Text(row.transform, "Statistic Note", item.Note, 13, AchievementUi.Muted, TextAlignmentOptions.TopLeft);
                noteHeight = Mathf.Ceil(note.GetPreferredValues(item.Note, Mathf.Max(80f, listWidth - 30f), 0f).y) + 10f;
                Rect(note.rectTransform, new Vector2(0f, 1f), Vector2.one, new Vector2(12f, -labelHeight - noteHeight), new Vector2(-12f, -labelHeight));
            }
            // Nested entries are summed, then clamped between 34 and 252 px plus 12 for the
            // insets, and taller lists scroll inside. For example, five 34 px entries give 182,
            // and ten give 264.
            float detailHeight = open ? Mathf.Min(252f, Mathf.Max(34f, visibleDetails.Sum(DetailHeight))) + 12f : 0f;
            row.preferredHeight = labelHeight + noteHeight + detailHeight;
            if (!open)
            {
                return;
            }
            // The breakdown box fills the row from below the label and note to the row's bottom
            // edge.
            RectTransform detailParent = AchievementUi.Box(row.transform, "Statistic Breakdown", AchievementUi.Dark, new Vector2(0f, 1f), Vector2.one, new Vector2(6f, -row.preferredHeight), new Vector2(-6f, -labelHeight - noteHeight), false);
            // Passing scroll here matches the trailing comment: the main list must still scroll
            // when the pointer is over a nested list.
            ScrollRect detailList = AchievementUi.Scroll(detailParent, "Recorded Entries", 220f, scroll); // Nested rows often cover their viewport; parent scroll must still work there.
            Rect(detailList.transform as RectTransform, Vector2.zero, Vector2.one, new Vector2(6f, 6f), new Vector2(-6f, -6f));
            VerticalLayoutGroup group = detailList.content.GetComponent<VerticalLayoutGroup>();
            group.padding = new RectOffset();
            group.spacing = 0f;
            details[item.Id] = detailList;
            foreach (StatisticRecord child in visibleDetails)
            {
                // Each entry uses the same height formula that sized the box, so the box and its
                // contents agree.
                LayoutElement childRow = AchievementUi.Layout(detailList.content, "Entry " + child.Id, DetailHeight(child));
                TextMeshProUGUI childLabel = AchievementUi.Text(childRow.transform, "Entry", child.Label, 15, AchievementUi.Ink);
                childLabel.richText = false;
                if (child.Breakdown.Count > 0)
                {
                    // Entries that have their own breakdown are drawn in gold.
                    childLabel.color = AchievementUi.Gold;
                }
                Rect(childLabel.rectTransform, Vector2.zero, new Vector2(.65f, 1f), new Vector2(9f, 3f), new Vector2(-8f, -3f));
                TextMeshProUGUI childValue = AchievementUi.Text(childRow.transform, "Value", child.Display, 15, AchievementUi.Muted, TextAlignmentOptions.MidlineRight);
                Rect(childValue.rectTransform, new Vector2(.65f, 0), Vector2.one, Vector2.zero, new Vector2(-9f, 0f));
                childValue.enableAutoSizing = true;
                childValue.fontSizeMin = 11f;
                childValue.fontSizeMax = 15f;
                values[child.Id] = new ValueView { Value = childValue };
            }
        }

        /// <summary>
        /// Measures with the state label's font and scales by 15 / its font size to estimate the 15
        /// pt entry text. Width is the nested list width minus 48, taken at 65% minus 17 for
        /// padding. For example, at size 19 a 25 px result gives 19.7 → 20 + 10 = 30, raised to the
        /// 34 floor.
        /// </summary>
        private float DetailHeight(StatisticRecord child) => Mathf.Max(34f, Mathf.Ceil(state.GetPreferredValues(child.Label, Mathf.Max(70f, (listWidth - 48f) * .65f - 17f), 0f).y * 15f / state.fontSize) + 10f);


        /// <summary>
        /// Walks the whole breakdown tree recursively, but only ids that have a built label are
        /// updated, and text is assigned only when it differs.
        /// </summary>
        private void Refresh(StatisticRecord item)
        {
            if (values.TryGetValue(item.Id, out ValueView view) && view.Value.text != item.Display)
            {
                view.Value.text = item.Display;
            }
            foreach (StatisticRecord child in item.Breakdown)
            {
                Refresh(child);
            }
        }

        /// <summary>
        /// InputField requires the legacy Text type for its text and placeholder, so TextMeshPro
        /// cannot be used here.
        /// </summary>
        private static Text LegacyText(Transform parent, string name, string value, Color color)
        {
            Text text = AchievementUi.Fill(parent, name, new Vector2(10f, 2f), new Vector2(-9f, -2f)).gameObject.AddComponent<Text>();
            text.font = GUIManager.Instance.AveriaSerif;
            text.fontSize = 17;
            text.alignment = TextAnchor.MiddleLeft;
            text.color = color;
            text.text = value;
            return text;
        }

        /// <summary>
        /// Anchors are fractions of the parent rect; the offsets are pixel distances from those
        /// anchors to the bottom-left and top-right corners.
        /// </summary>
        internal static void Rect(RectTransform rect, Vector2 min, Vector2 max, Vector2 offsetMin, Vector2 offsetMax)
        {
            rect.anchorMin = min;
            rect.anchorMax = max;
            rect.offsetMin = offsetMin;
            rect.offsetMax = offsetMax;
        }

        /// <summary>
        /// Offsets are saved before the widgets are destroyed; nulling root lets a later Create
        /// build a fresh set, while expansion and search state remain on this instance.
        /// </summary>
        public void Dispose()
        {
            RememberPositions();
            if (root != null)
            {
                UnityEngine.Object.Destroy(root);
            }
            root = null;
            search = null;
            scroll = null;
            state = null;
            categories.Clear();
            values.Clear();
            details.Clear();
            structure = "";
            listWidth = 0f;
        }

        /// <summary>
        /// Reference holder for a value label, stored in values and rewritten by Refresh.
        /// </summary>
        private sealed class ValueView
        {
            internal TextMeshProUGUI Value;
        }
    }
}
