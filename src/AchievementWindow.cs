/*
 * Builds and runs the journal window: a draggable, resizable panel with a filter column and a
 * scrolling list of achievement rows, beside a statistics tab handled by StatisticsPanel. Create
 * builds everything once under the custom GUI layer and leaves it hidden. Open activates it,
 * applies the saved size and tab, and hands in both snapshots. SetSnapshot rebuilds the list only
 * when ListKey changes and otherwise repaints the existing rows in place through the views kept in
 * rows. The owning plug-in supplies the window size, selected tab, hide-secrets setting and pinned
 * ids, and saves the changes the window makes to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jotunn.Managers;

namespace RunestoneRecords;

/// <summary>
/// The journal: a wood panel under the custom GUI layer with an achievements tab and a statistics
/// tab. It is built once, hidden, and shown by Open.
/// </summary>
internal sealed class AchievementWindow : IDisposable
{
    /// <summary>
    /// The order in which AchievementReader.Classify tests the categories.
    /// </summary>
    private static readonly string[] Categories = { "Combat", "Building", "Crafting", "Exploration", "Survival", "Collections", "General" };
    /// <summary>
    /// The plug-in that owns settings, pins and closing; the button handlers call back into it.
    /// </summary>
    private readonly Plugin owner;
    private readonly StatisticsPanel statistics;
    /// <summary>
    /// Ids of rows opened to show their requirements; kept across rebuilds and across Dispose.
    /// </summary>
    private readonly HashSet<string> expanded = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// Views of the rows built by the latest RenderList, by id, so SetSnapshot can repaint them
    /// without a rebuild.
    /// </summary>
    private readonly Dictionary<string, RowView> rows = new Dictionary<string, RowView>(StringComparer.Ordinal);
    private GameObject root;
    private RectTransform panel;
    private GameObject achievementsContent;
    private TextMeshProUGUI summary;
    private TextMeshProUGUI pinCount;
    private TextMeshProUGUI state;
    private Button achievementsTab;
    private Button statisticsTab;
    private Button hideCompletedFilter;
    private Button hideSecretsFilter;
    private Button missingOnlyFilter;
    private ScrollRect scroll;
    /// <summary>
    /// Shown until the first snapshot arrives; its state text fills the header and the empty-list
    /// message.
    /// </summary>
    private AchievementSnapshot snapshot = AchievementSnapshot.Waiting("Loading...");
    private bool showingStatistics;
    private bool hideCompleted;
    private bool missingOnly;
    /// <summary>
    /// Scroll offset of the list content in units from the top, saved before rebuilds and before
    /// the list is hidden.
    /// </summary>
    private float listPosition;
    /// <summary>
    /// Viewport width measured during the last render, used to wrap row summaries.
    /// </summary>
    private float listWidth;
    /// <summary>
    /// ListKey at the last render; an empty value makes the next SetSnapshot rebuild.
    /// </summary>
    private string renderedKey = "";
    /// <summary>
    /// Canvas size seen by the last ApplySize, which CanvasSizeChanged compares against.
    /// </summary>
    private Vector2 canvasSize;

    internal AchievementWindow(Plugin plugin)
    {
        owner = plugin;
        statistics = new StatisticsPanel(plugin);
    }

    internal bool Exists => root != null;

    internal bool IsOpen => root != null && root.activeSelf;

    /// <summary>
    /// True only while the window is open with the statistics tab selected.
    /// </summary>
    internal bool ShowingStatistics => IsOpen && showingStatistics;

    internal bool HasTextFocus => statistics.HasTextFocus;

    /// <summary>
    /// False when there is no GUI layer; otherwise true when the canvas differs from the size
    /// recorded by ApplySize.
    /// </summary>
    internal bool CanvasSizeChanged => CanvasRect() is RectTransform canvas && (canvas.rect.width != canvasSize.x || canvas.rect.height != canvasSize.y);

    internal void Create()
    {
        // Does nothing when the window is already built or the GUI layer does not exist yet, so it
        // can be called again until it succeeds.
        if (root != null || GUIManager.CustomGUIFront == null) return;
        Vector2 size = owner.WindowSize;
        // The wood panel is centered on the layer at the saved size; it becomes both root and the
        // panel that is moved and resized.
        root = GUIManager.Instance.CreateWoodpanel(GUIManager.CustomGUIFront.transform, new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, size.x, size.y, false);
        root.name = "Runestone Records Journal";
        panel = root.GetComponent<RectTransform>();
        // The header fills the top 148 units, which StatisticsPanel leaves free.
        RectTransform header = AchievementUi.Box(panel, "Drag Journal", AchievementUi.Dark, new Vector2(0, 1), Vector2.one, new Vector2(14, -54), new Vector2(-14, -12), true);
        // Dragging the header moves the whole panel.
        header.gameObject.AddComponent<AchievementDragHandle>().Target = panel;
        // The title leaves 120 units on the right for the Close button.
        StatisticsPanel.Rect(AchievementUi.Text(header, "Title", "RUNESTONE RECORDS", 22, AchievementUi.Gold).rectTransform, Vector2.zero, Vector2.one, new Vector2(14, 1), new Vector2(-120, -1));
        Button close = AchievementUi.Button(panel, "Close", "Close", 16);
        StatisticsPanel.Rect(close.transform as RectTransform, Vector2.one, Vector2.one, new Vector2(-112, -50), new Vector2(-18, -16));
        close.onClick.AddListener(owner.CloseWindow);
        summary = AchievementUi.Text(panel, "Summary", "", 17, AchievementUi.Muted);
        StatisticsPanel.Rect(summary.rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(16, -90), new Vector2(-16, -58));
        // The tabs sit side by side, each 180 wide, at x 14 and x 204.
        achievementsTab = Tab("Achievements", 14);
        statisticsTab = Tab("Statistics", 204);

        // Everything on the achievements tab lives under this one object, so ShowTab can hide it
        // in one step.
        achievementsContent = AchievementUi.Fill(panel, "Achievements Content", Vector2.zero, Vector2.zero).gameObject;
        RectTransform column = AchievementUi.Box(achievementsContent.transform, "Achievement Filters", AchievementUi.Dark, Vector2.zero, new Vector2(0, 1), new Vector2(14, 14), new Vector2(224, -148));
        StatisticsPanel.Rect(AchievementUi.Text(column, "Heading", "FILTERS", 19, AchievementUi.Gold).rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(14, -38), new Vector2(-10, -8));
        // Filter buttons stack 49 units apart from the top of the column, and the pin count sits
        // below the third one.
        hideCompletedFilter = Filter(column, 0, "Hide completed", () => hideCompleted = !hideCompleted);
        // This filter's state lives in the plug-in and is saved there; the other two are kept only
        // by this window.
        hideSecretsFilter = Filter(column, 1, "Hide locked secrets", () => owner.SetHideLockedSecrets(!owner.HideLockedSecrets));
        missingOnlyFilter = Filter(column, 2, "Missing requirements only", () => missingOnly = !missingOnly);
        pinCount = AchievementUi.Text(column, "Pinned", "", 16, AchievementUi.Muted);
        StatisticsPanel.Rect(pinCount.rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(14, -230), new Vector2(-10, -196));
        StatisticsPanel.Rect(AchievementUi.Text(column, "Hint", "F7  •  Esc to close", 14, AchievementUi.Muted).rectTransform, Vector2.zero, new Vector2(1, 0), new Vector2(12, 12), new Vector2(-10, 38));
        RectTransform main = AchievementUi.Box(achievementsContent.transform, "Achievements Main", new Color(.095f, .075f, .06f, .93f), Vector2.zero, Vector2.one, new Vector2(234, 14), new Vector2(-14, -148));
        scroll = AchievementUi.Scroll(main, "Achievement List", 260);
        StatisticsPanel.Rect(scroll.transform as RectTransform, Vector2.zero, Vector2.one, new Vector2(10, 11), new Vector2(-10, -10));
        // The state text lives inside the list content and is the one child that RenderList keeps.
        state = AchievementUi.Text(scroll.content, "Achievement State", "", 19, AchievementUi.Muted, TextAlignmentOptions.Center);
        state.gameObject.AddComponent<LayoutElement>().preferredHeight = 100;

        // The statistics panel is built after the achievements content and before the grip, so the
        // grip stays above both in draw order.
        statistics.Create(panel);
        RectTransform grip = AchievementUi.Box(panel, "Resize Journal", AchievementUi.Dark, new Vector2(1, 0), new Vector2(1, 0), new Vector2(-42, 3), new Vector2(-7, 37), true);
        AchievementUi.Text(grip, "Resize Icon", "///", 23, AchievementUi.Gold, TextAlignmentOptions.Center);
        ResizeHandle resize = grip.gameObject.AddComponent<ResizeHandle>();
        resize.Target = panel;
        // During a drag each change applies the size without saving it; on release the size is
        // saved and the whole window is laid out again.
        resize.Changed = ApplySize;
        resize.Finished = () =>
        {
            owner.PersistWindowSize(panel.sizeDelta);
            Resize();
        };
        // Built hidden; Open shows it.
        root.SetActive(false);
    }

    internal void Open(AchievementSnapshot achievements, StatisticsSnapshot statisticsSnapshot)
    {
        if (root == null) return;
        // Activation comes first because RenderList and RememberListPosition act only on an active
        // list.
        root.SetActive(true);
        // Set before ShowTab, so the list is built from the new snapshot.
        snapshot = achievements;
        ApplySize(owner.WindowSize);
        ShowTab(owner.SelectedTab);
        SetStatisticsSnapshot(statisticsSnapshot);
        // Gamepads need a selected control to navigate from.
        if (showingStatistics) statistics.FocusCategory();
        else if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(hideCompletedFilter.gameObject);
    }

    internal void Close()
    {
        if (root == null) return;
        // Positions are saved before deactivation, because RememberListPosition reads only an
        // active list.
        statistics.RememberPositions();
        RememberListPosition();
        root.SetActive(false);
    }

    internal void SetSnapshot(AchievementSnapshot current)
    {
        snapshot = current;
        UpdateHeader();
        // Rebuilds when the list is hidden or not yet built, or when anything in ListKey changed.
        // A hidden list returns early in RenderList and keeps the old key, so it is rebuilt when
        // shown.
        if (scroll == null || !scroll.gameObject.activeInHierarchy || ListKey() != renderedKey)
        {
            RenderList(true);
            return;
        }
        // An unchanged key means the same rows and criteria, so each row is repainted in place;
        // items without a row, such as filtered ones, are skipped.
        foreach (AchievementProgress item in snapshot.Items)
        {
            if (!rows.TryGetValue(item.Id, out RowView view)) continue;
            view.Summary.text = SummaryText(item);
            AchievementUi.SetBar(view.Bar, item.Fraction);
            AchievementUi.Caption(view.Pin, owner.IsTracked(item.Id) ? "Unpin" : "Pin", AchievementUi.Ink);
            // Each line keeps its criterion index, so its value comes from the same position in
            // the new item.
            foreach (CriterionView line in view.Criteria) Paint(line, item.Criteria[line.Index]);
        }
    }

    internal void SetStatisticsSnapshot(StatisticsSnapshot current)
    {
        statistics.SetSnapshot(current);
        UpdateHeader();
    }

    internal void Resize()
    {
        if (panel == null) return;
        ApplySize(owner.WindowSize);
        statistics.Resize();
        // The list rewraps to the new width; the statistics tab does not need it.
        if (!showingStatistics) RenderList(true);
    }

    internal void RenderList(bool preserve)
    {
        // A hidden list is left alone and is rebuilt when it is shown.
        if (scroll == null || !scroll.gameObject.activeInHierarchy) return;
        // Preserving keeps the current offset; otherwise the list goes back to the top.
        if (preserve) RememberListPosition();
        else listPosition = 0;
        scroll.StopMovement();
        // Children are copied to a list before they are destroyed. Each is deactivated first so it
        // leaves the layout at once instead of at frame end, when Destroy takes effect.
        foreach (Transform child in scroll.content.Cast<Transform>().ToList())
        {
            if (child != state.transform)
            {
                child.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
        rows.Clear();
        // Forces a layout pass so the viewport width used for wrapping is current.
        Canvas.ForceUpdateCanvases();
        listWidth = scroll.viewport.rect.width;
        // Items are filtered once, then grouped in Categories order with a heading for each
        // non-empty group and rows in game order; an item whose category is not in Categories is
        // never listed.
        List<AchievementProgress> items = snapshot.Items.Where(i => AchievementVisibility.IsVisibleInList(i, owner.HideLockedSecrets, hideCompleted)).ToList();
        int shown = 0;
        foreach (string category in Categories)
        {
            List<AchievementProgress> group = items.Where(i => i.Category == category).OrderBy(i => i.GameOrder).ToList();
            if (group.Count == 0) continue;
            LayoutElement heading = AchievementUi.Layout(scroll.content, "Heading " + category, 34);
            // For example 'COMBAT  •  2 / 5 completed'.
            string count = group.Count(i => i.Unlocked) + " / " + group.Count + " completed";
            StatisticsPanel.Rect(AchievementUi.Text(heading.transform, "Heading", category.ToUpperInvariant() + "  •  " + count, 17, AchievementUi.Gold).rectTransform, Vector2.zero, Vector2.one, new Vector2(8, 0), Vector2.zero);
            foreach (AchievementProgress item in group) CreateRow(item);
            shown += group.Count;
        }
        // The state text shows only when no row was built, using the snapshot's state if it has
        // one.
        state.gameObject.SetActive(shown == 0);
        state.text = snapshot.State ?? "No achievements match these filters.";
        // Active filters get a gold caption.
        AchievementUi.Caption(hideCompletedFilter, "Hide completed", hideCompleted ? AchievementUi.Gold : AchievementUi.Ink);
        AchievementUi.Caption(hideSecretsFilter, "Hide locked secrets", owner.HideLockedSecrets ? AchievementUi.Gold : AchievementUi.Ink);
        AchievementUi.Caption(missingOnlyFilter, "Missing requirements only", missingOnly ? AchievementUi.Gold : AchievementUi.Ink);
        renderedKey = ListKey();
        UpdateHeader();

        // Converts the saved offset back: a normalized position of 1 is the top, so with 400 units
        // of travel and an offset of 100 the position is 0.75. Lists that cannot scroll go to the
        // top, which also avoids dividing by zero.
        Canvas.ForceUpdateCanvases();
        float travel = Mathf.Max(0, scroll.content.rect.height - scroll.viewport.rect.height);
        scroll.verticalNormalizedPosition = travel <= .01f ? 1 : 1 - Mathf.Clamp(listPosition, 0, travel) / travel;
    }

    /// <summary>
    /// A tab button saves its name as the selected tab before switching to it.
    /// </summary>
    private Button Tab(string tab, float left)
    {
        Button button = AchievementUi.Button(panel, tab, tab, 17);
        StatisticsPanel.Rect(button.transform as RectTransform, new Vector2(0, 1), new Vector2(0, 1), new Vector2(left, -138), new Vector2(left + 180, -98));
        button.onClick.AddListener(() =>
        {
            owner.SaveSelectedTab(tab);
            ShowTab(tab);
        });
        return button;
    }

    /// <summary>
    /// Each filter flips its flag and rebuilds the list, keeping the scroll offset.
    /// </summary>
    private Button Filter(Transform column, int index, string caption, Action toggle)
    {
        Button button = AchievementUi.Button(column, caption, caption, 16);
        StatisticsPanel.Rect(button.transform as RectTransform, new Vector2(0, 1), Vector2.one, new Vector2(8, -92 - index * 49), new Vector2(-8, -49 - index * 49));
        button.onClick.AddListener(() =>
        {
            toggle();
            RenderList(true);
        });
        return button;
    }

    private void ShowTab(string tab)
    {
        if (root == null) return;
        // Any name other than Statistics shows the achievements tab.
        showingStatistics = tab == "Statistics";
        // The offset is saved while the list is still active, before it is hidden.
        if (showingStatistics) RememberListPosition();
        AchievementUi.Caption(achievementsTab, "Achievements", showingStatistics ? AchievementUi.Ink : AchievementUi.Gold);
        AchievementUi.Caption(statisticsTab, "Statistics", showingStatistics ? AchievementUi.Gold : AchievementUi.Ink);
        achievementsContent.SetActive(!showingStatistics);
        statistics.SetVisible(showingStatistics);
        // When the statistics tab is shown this returns early, because the list is inactive.
        RenderList(true);
        UpdateHeader();
    }

    private void UpdateHeader()
    {
        if (summary == null) return;
        // The statistics tab shows its own summary; the achievements tab shows the snapshot state
        // or a count such as '12 / 40 completed'.
        summary.text = showingStatistics ? statistics.Summary
            : snapshot.State ?? snapshot.Items.Count(i => i.Unlocked) + " / " + snapshot.Items.Count + " completed";
        // The number of pins out of three, such as 'Pinned 2 / 3'.
        pinCount.text = "Pinned " + owner.TrackedIds.Count + " / 3";
    }

    /// <summary>
    /// Everything whose change needs a rebuild. With missing requirements only, a newly met
    /// criterion removes a line, so the met counts count as well.
    /// </summary>
    private string ListKey() => snapshot.CatalogKey + "|" + snapshot.State + "|" + owner.HideLockedSecrets + hideCompleted + missingOnly +
        (missingOnly ? string.Join(",", snapshot.Items.Select(i => i.MetCount)) : "");

    private void RememberListPosition()
    {
        // Only an active list has a meaningful offset; otherwise the last saved value stays.
        if (scroll != null && scroll.gameObject.activeInHierarchy) listPosition = scroll.content.anchoredPosition.y;
    }

    /// <summary>
    /// Clamps the size between 720 x 480 and the canvas and keeps the window on the canvas. The
    /// top-left corner stays put, so the grip follows the pointer while dragging.
    /// </summary>
    private void ApplySize(Vector2 requested)
    {
        RectTransform canvas = CanvasRect();
        // Nothing changes while the panel or the canvas is missing.
        if (panel == null || canvas == null) return;
        canvasSize = new Vector2(canvas.rect.width, canvas.rect.height);
        // A canvas smaller than one unit counts as unbounded.
        float maxWidth = canvasSize.x >= 1 ? canvasSize.x : float.MaxValue;
        float maxHeight = canvasSize.y >= 1 ? canvasSize.y : float.MaxValue;
        // The minimum never exceeds the canvas: on a 1920 x 1080 canvas a request of 600 x 2000
        // becomes 720 x 1080, and on a 640-wide canvas the width is 640.
        Vector2 size = new Vector2(Mathf.Clamp(requested.x, Mathf.Min(720, maxWidth), maxWidth), Mathf.Clamp(requested.y, Mathf.Min(480, maxHeight), maxHeight));
        Vector2 grown = size - panel.sizeDelta;
        panel.sizeDelta = size;
        // The panel is centered on its anchor, so moving the center by half the growth, right and
        // down, keeps the top-left corner fixed; growing 100 wider and 60 taller moves it by (50,
        // -30).
        Vector2 position = panel.anchoredPosition + new Vector2(grown.x, -grown.y) / 2;
        // Half the free space in each direction bounds the center; a 1000-wide window on a 1920
        // canvas may sit up to 460 units to either side.
        float roomX = Mathf.Max(0, (canvasSize.x - size.x) / 2);
        float roomY = Mathf.Max(0, (canvasSize.y - size.y) / 2);
        panel.anchoredPosition = new Vector2(Mathf.Clamp(position.x, -roomX, roomX), Mathf.Clamp(position.y, -roomY, roomY));
    }

    private static RectTransform CanvasRect() => GUIManager.CustomGUIFront == null ? null : GUIManager.CustomGUIFront.GetComponent<RectTransform>();

    /// <summary>
    /// Builds one clickable row: icon, name, category and difficulty, summary, progress bar and pin
    /// button. Clicking the row opens or closes its requirements and rebuilds the list.
    /// </summary>
    private void CreateRow(AchievementProgress item)
    {
        Button row = AchievementUi.Button(scroll.content, "Achievement " + item.Id, "");
        LayoutElement layout = row.gameObject.AddComponent<LayoutElement>();
        row.onClick.AddListener(() =>
        {
            // Remove fails when the row was closed, so the id is added instead.
            if (!expanded.Remove(item.Id)) expanded.Add(item.Id);
            RenderList(true);
        });
        RowView view = new RowView();
        Image icon = AchievementUi.Box(row.transform, "Icon", Color.white, new Vector2(0, 1), new Vector2(0, 1), new Vector2(10, -60), new Vector2(60, -10)).GetComponent<Image>();
        icon.sprite = item.Icon;
        // Rows without an icon keep the space but draw nothing there.
        icon.enabled = item.Icon != null;
        Line(row.transform, "Name", item.Name, 18, item.Unlocked ? AchievementUi.Done : AchievementUi.Ink, 8, 26);
        Line(row.transform, "Category", item.Category + "  •  " + item.Difficulty, 14, AchievementUi.Muted, 34, 20);
        view.Summary = Line(row.transform, "Summary", SummaryText(item), 14, AchievementUi.Ink, 56, 20);
        // The summary is measured at the text width, which is the viewport less 70 on the left and
        // 112 on the right but never under 80; the result gets 4 spare units and is at least 20.
        float summaryHeight = Mathf.Max(20, Mathf.Ceil(view.Summary.GetPreferredValues(view.Summary.text, Mathf.Max(80, listWidth - 182), 0).y) + 4);
        view.Summary.rectTransform.offsetMin = new Vector2(70, -56 - summaryHeight);
        view.Bar = AchievementUi.Bar(row.transform, "Progress", item.Unlocked ? AchievementUi.Done : AchievementUi.Gold);
        // The bar sits 2 units below the summary, so it moves down as the summary wraps.
        StatisticsPanel.Rect(view.Bar.transform.parent as RectTransform, new Vector2(0, 1), Vector2.one, new Vector2(70, -66 - summaryHeight), new Vector2(-112, -58 - summaryHeight));
        AchievementUi.SetBar(view.Bar, item.Fraction);
        view.Pin = AchievementUi.Button(row.transform, "Pin " + item.Id, owner.IsTracked(item.Id) ? "Unpin" : "Pin", 15);
        StatisticsPanel.Rect(view.Pin.transform as RectTransform, Vector2.one, Vector2.one, new Vector2(-100, -46), new Vector2(-12, -12));
        view.Pin.onClick.AddListener(() => owner.ToggleTracked(item.Id));
        // With the minimum summary height of 20 the row is 96 tall; expanded rows add their
        // requirements below that.
        float height = Mathf.Max(70, 76 + summaryHeight);
        layout.preferredHeight = expanded.Contains(item.Id) ? Requirements(row.transform, item, view, height) : height;
        rows[item.Id] = view;
    }

    /// <summary>
    /// Adds the opened row's requirements below its top part and returns the row's new height.
    /// Collection entries follow the others under their own heading.
    /// </summary>
    private float Requirements(Transform row, AchievementProgress item, RowView view, float top)
    {
        // Returns the given height unchanged when no requirement is visible, for example when
        // every one is met and missing requirements only is on.
        List<int> indexes = AchievementVisibility.VisibleCriterionIndexes(item, missingOnly);
        if (indexes.Count == 0) return top;
        List<int> collection = indexes.Where(i => item.Criteria[i].CollectionEntry).ToList();
        // Each line takes 32 units plus 10 of padding, and the collection heading 24 more, so
        // three lines with one collection entry give 130; another 8 separate the box from the next
        // row.
        float height = 10 + indexes.Count * 32 + (collection.Count > 0 ? 24 : 0);
        RectTransform box = AchievementUi.Box(row, "Requirements", AchievementUi.Dark, new Vector2(0, 1), Vector2.one, new Vector2(10, -top - height), new Vector2(-10, -top));
        float y = 5;
        // Ordinary requirements come first, then the heading, then the collection entries.
        foreach (int index in indexes.Except(collection)) y = Criterion(box, item, index, view, y);
        if (collection.Count > 0)
        {
            StatisticsPanel.Rect(AchievementUi.Text(box, "Collection", "COLLECTION", 13, AchievementUi.Gold).rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(10, -y - 22), new Vector2(-10, -y));
            y += 24;
        }
        foreach (int index in collection) y = Criterion(box, item, index, view, y);
        return top + height + 8;
    }

    /// <summary>
    /// Places one requirement at y from the top of the box: the label on the left 60%, the value
    /// right-aligned on the rest and a 5-unit bar below. Returns the y for the next line.
    /// </summary>
    private static float Criterion(Transform box, AchievementProgress item, int index, RowView view, float y)
    {
        CriterionView line = new CriterionView { Index = index };
        line.Label = AchievementUi.Text(box, "Requirement " + index, item.Criteria[index].Label, 14, AchievementUi.Ink);
        StatisticsPanel.Rect(line.Label.rectTransform, new Vector2(0, 1), new Vector2(.6f, 1), new Vector2(10, -y - 22), new Vector2(-4, -y));
        line.Value = AchievementUi.Text(box, "Value " + index, "", 14, AchievementUi.Muted, TextAlignmentOptions.MidlineRight);
        StatisticsPanel.Rect(line.Value.rectTransform, new Vector2(.6f, 1), Vector2.one, new Vector2(4, -y - 22), new Vector2(-10, -y));
        line.Bar = AchievementUi.Bar(box, "Bar " + index, AchievementUi.Gold);
        StatisticsPanel.Rect(line.Bar.transform.parent as RectTransform, new Vector2(0, 1), Vector2.one, new Vector2(10, -y - 29), new Vector2(-10, -y - 24));
        Paint(line, item.Criteria[index]);
        // Registered on the row view so SetSnapshot can repaint it.
        view.Criteria.Add(line);
        return y + 32;
    }

    private static void Paint(CriterionView line, CriterionProgress criterion)
    {
        // Met requirements turn the label, value and bar to the done colour.
        line.Label.color = criterion.Met ? AchievementUi.Done : AchievementUi.Ink;
        line.Value.color = criterion.Met ? AchievementUi.Done : AchievementUi.Muted;
        line.Value.text = criterion.Value;
        line.Bar.color = criterion.Met ? AchievementUi.Done : AchievementUi.Gold;
        AchievementUi.SetBar(line.Bar, criterion.Fraction);
    }

    private static string SummaryText(AchievementProgress item)
    {
        // Unlocked items show only their summary; locked ones add the next incomplete requirement
        // on a second line, when there is one.
        CriterionProgress next = item.Unlocked ? null : item.NextIncomplete;
        return next == null ? item.Summary : item.Summary + "\nNext: " + next.Label + "  " + next.Value;
    }

    /// <summary>
    /// A text line between the icon and the pin column, placed top units below the top of the row.
    /// </summary>
    private static TextMeshProUGUI Line(Transform parent, string name, string value, int size, Color color, float top, float height)
    {
        TextMeshProUGUI text = AchievementUi.Text(parent, name, value, size, color);
        StatisticsPanel.Rect(text.rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(70, -top - height), new Vector2(-112, -top));
        return text;
    }

    /// <summary>
    /// Disposing the statistics panel and destroying root lets Create build the window again.
    /// </summary>
    public void Dispose()
    {
        // The list position is saved before the root is destroyed. References are cleared so
        // Exists becomes false, while expanded rows and the saved offset carry over to the next
        // Create.
        statistics.Dispose();
        RememberListPosition();
        if (root != null) UnityEngine.Object.Destroy(root);
        root = null;
        panel = null;
        summary = null;
        scroll = null;
        rows.Clear();
        renderedKey = "";
    }

    /// <summary>
    /// References into one built row, used to repaint it without a rebuild.
    /// </summary>
    private sealed class RowView
    {
        internal TextMeshProUGUI Summary;
        internal Image Bar;
        internal Button Pin;
        /// <summary>
        /// Filled only for an expanded row.
        /// </summary>
        internal readonly List<CriterionView> Criteria = new List<CriterionView>();
    }

    private sealed class CriterionView
    {
        /// <summary>
        /// Position of the criterion in the item's Criteria list.
        /// </summary>
        internal int Index;
        internal TextMeshProUGUI Label;
        internal TextMeshProUGUI Value;
        internal Image Bar;
    }

    /// <summary>
    /// The journal's corner grip. Like AchievementDragHandle, a drag counts only if the press maps
    /// into the target's parent, and sizes are measured from the drag start.
    /// </summary>
    private sealed class ResizeHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// The rectangle being resized; pointer positions are mapped into its parent.
        /// </summary>
        internal RectTransform Target;
        internal Action<Vector2> Changed;
        internal Action Finished;
        /// <summary>
        /// Pointer and size at the start of the drag; each drag event measures from these rather
        /// than from the previous event.
        /// </summary>
        private Vector2 startPointer;
        private Vector2 startSize;
        private bool dragging;

        public void OnBeginDrag(PointerEventData eventData)
        {
            RectTransform space = Target == null ? null : Target.parent as RectTransform;
            // A press that cannot be mapped, or a missing target or parent, leaves dragging false,
            // and the whole drag is then ignored.
            dragging = space != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(
                space, eventData.position, eventData.pressEventCamera, out startPointer);
            if (dragging) startSize = Target.sizeDelta;
        }

        public void OnDrag(PointerEventData eventData)
        {
            RectTransform space = Target == null ? null : Target.parent as RectTransform;
            // Measured from the start: a drag that begins at 900 x 600 and moves the pointer 50
            // right and 30 down asks for 950 x 630.
            if (!dragging || space == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(
                space, eventData.position, eventData.pressEventCamera, out Vector2 pointer))
            {
                return;
            }
            // The grip is the lower-right corner: right and down make the window larger.
            Changed?.Invoke(startSize + new Vector2(pointer.x - startPointer.x, startPointer.y - pointer.y));
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Finished fires only for a drag that began inside the parent's space.
            if (!dragging) return;
            dragging = false;
            Finished?.Invoke();
        }
    }
}
