/*
 * Builds and drives a pinned HUD panel that shows up to three tracked records, each with a name,
 * its unmet requirements and a progress bar. Create must succeed once, after the HUD root and the
 * Jotunn front GUI exist; it builds every row up front and leaves the panel inactive. Update is
 * then called repeatedly with a snapshot: it picks rows for tracked ids, sizes each row to its
 * requirement text, and hides the whole panel when nothing qualifies. While the records window is
 * open, SetLayer lifts the panel above that GUI so its header can be dragged and its grip resized.
 * Position and scale go back to the owning plugin through callbacks. TrackerRequirements turns one
 * record's unmet criteria into that text plus a line count.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jotunn.Managers;

namespace RunestoneRecords;

/// <summary>
/// Owns every GameObject it creates under one root, so destroying that root in Dispose removes the
/// whole panel.
/// </summary>
internal sealed class AchievementTracker : IDisposable
{
    private readonly Plugin owner;
    private GameObject root;
    private RectTransform panel;
    private CanvasGroup group;
    private Canvas panelCanvas;
    private GraphicRaycaster panelRaycaster;
    private GameObject resizeGrip;
    /// <summary>
    /// Filled with exactly three rows by Create and reused on each Update; rows beyond the tracked
    /// count are only deactivated.
    /// </summary>
    private readonly List<Entry> entries = new List<Entry>();

    internal AchievementTracker(Plugin plugin)
    {
        this.owner = plugin;
    }

    internal bool Exists => root != null;

    internal void Create()
    {
        // Without a HUD or the front GUI it returns and can be retried later; the root check stops
        // a second build.
        GameObject host = Hud.instance == null ? null : Hud.instance.m_rootObject;
        if (root != null || host == null || GUIManager.CustomGUIFront == null)
        {
            return;
        }
        RectTransform parentRect = AchievementUi.Fill(host.transform, "Runestone Records Tracker", Vector2.zero, Vector2.zero);
        root = parentRect.gameObject;
        group = root.AddComponent<CanvasGroup>();
        // Anchored to the top-right corner with a top-right pivot, so anchoredPosition is a
        // non-positive offset from that corner, which ClampPosition relies on.
        GameObject panelObject = GUIManager.Instance.CreateWoodpanel(root.transform, Vector2.one, Vector2.one, owner.TrackerPosition, 320f, 233f, false);
        panelObject.name = "Pinned Runestone Records";
        panel = panelObject.GetComponent<RectTransform>();
        panel.pivot = Vector2.one;
        // Applies the saved scale, clamped against the parent size, before anything reads the
        // panel's scaled bounds.
        SetScale(owner.TrackerScale);
        // The panel gets its own Canvas and raycaster, left inert here, so SetLayer can later give
        // it separate sorting and input without touching the HUD canvas.
        panelCanvas = panelObject.GetComponent<Canvas>() ?? panelObject.AddComponent<Canvas>();
        panelCanvas.overrideSorting = false;
        panelRaycaster = panelObject.GetComponent<GraphicRaycaster>() ?? panelObject.AddComponent<GraphicRaycaster>();
        panelRaycaster.enabled = false;
        RectTransform header = AchievementUi.Box(panel, "Drag Tracker", AchievementUi.Dark,
            new Vector2(0, 1), Vector2.one, new Vector2(0, -32), Vector2.zero, true);
        AchievementDragHandle drag = header.gameObject.AddComponent<AchievementDragHandle>();
        drag.Target = panel;
        // Moved records the position on every drag step, and Finished persists it once when the
        // drag ends.
        drag.Moved = owner.SaveTrackerPosition;
        drag.Finished = owner.PersistTrackerPosition;
        TextMeshProUGUI title = AchievementUi.Text(header, "Title", "TRACKED RECORDS", 16, AchievementUi.Gold);
        title.rectTransform.offsetMin = new Vector2(11, 1);
        title.rectTransform.offsetMax = new Vector2(-7, -1);
        RectTransform grip = AchievementUi.Box(panel, "Resize Tracker", AchievementUi.Dark,
            new Vector2(1, 0), new Vector2(1, 0), new Vector2(-42, -31), new Vector2(-7, 3), true);
        resizeGrip = grip.gameObject;
        TextMeshProUGUI mark = AchievementUi.Text(grip, "Resize Icon", "///", 23, AchievementUi.Gold,
            TextAlignmentOptions.Center);
        mark.rectTransform.offsetMin = Vector2.zero;
        mark.rectTransform.offsetMax = Vector2.zero;
        AchievementTrackerResizeHandle resize = grip.gameObject.AddComponent<AchievementTrackerResizeHandle>();
        resize.Target = panel;
        // The requested scale is clamped by SetScale and the applied value is saved. The position
        // is saved too, because SetScale may have pulled the panel back inside the parent.
        resize.Changed = requested =>
        {
            owner.SaveTrackerScale(SetScale(requested));
            owner.SaveTrackerPosition(panel.anchoredPosition);
        };
        resize.Finished = owner.PersistTrackerLayout;
        // The grip stays hidden until Update sees the window open.
        resizeGrip.SetActive(false);
        // Initial rows sit 66 units apart below the 35-unit header band; Update relays them out by
        // measured height.
        for (int index = 0; index < 3; index++)
        {
            RectTransform rowRect = AchievementUi.Box(panel, "Pinned " + (index + 1), AchievementUi.Dark,
                new Vector2(0, 1), Vector2.one, new Vector2(6, -96 - index * 66), new Vector2(-6, -35 - index * 66));
            TextMeshProUGUI name = AchievementUi.Text(rowRect, "Name", "", 15, AchievementUi.Ink);
            name.rectTransform.anchorMin = new Vector2(0, 1);
            name.rectTransform.anchorMax = Vector2.one;
            name.rectTransform.offsetMin = new Vector2(9, -27);
            name.rectTransform.offsetMax = new Vector2(-10, -2);
            TextMeshProUGUI detail = AchievementUi.Text(rowRect, "Requirements", "", 12, AchievementUi.Muted,
                TextAlignmentOptions.TopLeft);
            detail.rectTransform.anchorMin = new Vector2(0, 1);
            detail.rectTransform.anchorMax = Vector2.one;
            detail.rectTransform.offsetMin = new Vector2(9, -46);
            detail.rectTransform.offsetMax = new Vector2(-10, -27);
            Image bar = AchievementUi.Bar(rowRect, "Progress", AchievementUi.Gold);
            RectTransform track = bar.transform.parent.GetComponent<RectTransform>();
            track.anchorMin = Vector2.zero;
            track.anchorMax = new Vector2(1, 0);
            track.offsetMin = new Vector2(9, 5);
            track.offsetMax = new Vector2(-9, 12);
            entries.Add(new Entry { Root = rowRect.gameObject, Name = name, Detail = detail, Bar = bar });
        }
        // Moved last so it draws above the rows.
        resizeGrip.transform.SetAsLastSibling();
        root.SetActive(false);
    }

    internal void Update(AchievementSnapshot snapshot, bool windowOpen, bool enabled)
    {
        if (root == null)
        {
            return;
        }
        SetLayer(windowOpen);
        Hud hud = Hud.instance;
        IReadOnlyList<string> tracked = owner.TrackedIds;
        // Shows only when enabled, something is tracked, the snapshot has items, the HUD is
        // visible and a local player exists.
        bool show = enabled && tracked.Count > 0 && snapshot.Items.Count > 0 &&
            hud != null && hud.IsVisible() && Player.m_localPlayer != null;
        root.SetActive(show);
        if (!show)
        {
            return;
        }
        resizeGrip.SetActive(windowOpen);
        group.blocksRaycasts = windowOpen;
        group.interactable = windowOpen;
        int count = 0;
        float usedHeight = 0;
        foreach (string id in tracked)
        {
            // Tracked ids missing from the snapshot use no row, and ids past the third filled row
            // are ignored.
            if (!snapshot.ById.TryGetValue(id, out AchievementProgress progress) || count >= entries.Count)
            {
                continue;
            }
            Entry row = entries[count++];
            row.Root.SetActive(true);
            row.Name.text = progress.Name;
            row.Name.color = progress.Unlocked ? AchievementUi.Done : AchievementUi.Ink;
            TrackerRequirementText requirements = TrackerRequirements.Format(progress);
            row.Detail.text = requirements.Text;
            // 31 is the row's 6+6 side insets plus the text's 9+10 insets; the width never drops
            // below 80.
            float availableDetailWidth = Mathf.Max(80, panel.rect.width - 31);
            float measuredDetail = Mathf.Ceil(row.Detail.GetPreferredValues(
                requirements.Text, availableDetailWidth, 0).y);
            // The height is the largest of 19, 16 per formatted line and the measured height plus
            // 2. For example, three lines measuring 44 give max(19, 48, 46) = 48, a row of 90, and
            // the next row starts 95 lower.
            float detailHeight = Mathf.Max(19, requirements.Lines * 16, measuredDetail + 2);
            float rowHeight = 42 + detailHeight;
            RectTransform rowRect = row.Root.GetComponent<RectTransform>();
            rowRect.offsetMax = new Vector2(-6, -35 - usedHeight);
            rowRect.offsetMin = new Vector2(6, -35 - usedHeight - rowHeight);
            row.Detail.rectTransform.offsetMin = new Vector2(9, -27 - detailHeight);
            usedHeight += rowHeight + 5;
            row.Bar.color = progress.Unlocked ? AchievementUi.Done : AchievementUi.Gold;
            AchievementUi.SetBar(row.Bar, progress.Fraction);
        }
        for (int index = count; index < entries.Count; index++)
        {
            entries[index].Root.SetActive(false);
        }
        // The height is the header plus the stacked rows. Scale is reapplied because a taller
        // panel can lower the largest allowed scale and require re-clamping.
        panel.sizeDelta = new Vector2(320, 35 + usedHeight);
        SetScale(owner.TrackerScale);
    }

    internal void SetPosition(Vector2 position)
    {
        if (panel != null)
        {
            panel.anchoredPosition = ClampPosition(position);
        }
    }

    internal void CloseModal()
    {
        if (group == null)
        {
            return;
        }
        group.blocksRaycasts = false;
        group.interactable = false;
        if (resizeGrip != null)
        {
            resizeGrip.SetActive(false);
        }
        SetLayer(false);
    }

    /// <summary>
    /// Returns the scale actually applied, or 1 without touching anything when there is no panel.
    /// </summary>
    private float SetScale(float requested)
    {
        if (panel == null)
        {
            return 1;
        }
        RectTransform parent = panel.parent as RectTransform;
        if (float.IsNaN(requested) || float.IsInfinity(requested))
        {
            requested = 1;
        }
        // The cap is 1.8, lowered so the scaled panel fits the parent. For example, a 1080-tall
        // parent and a 700-tall panel cap it at about 1.54.
        float maximum = 1.8f;
        if (parent != null && parent.rect.width >= 1 && parent.rect.height >= 1)
        {
            maximum = Mathf.Min(maximum,
                parent.rect.width / Mathf.Max(1, panel.rect.width),
                parent.rect.height / Mathf.Max(1, panel.rect.height));
        }
        maximum = Mathf.Max(0.1f, maximum);
        // The floor is 0.65 unless the cap is lower, in which case the cap wins.
        float applied = Mathf.Clamp(requested, Mathf.Min(0.65f, maximum), maximum);
        panel.localScale = Vector3.one * applied;
        panel.anchoredPosition = ClampPosition(panel.anchoredPosition);
        return applied;
    }

    private void SetLayer(bool windowOpen)
    {
        if (panelCanvas == null || panelRaycaster == null)
        {
            return;
        }
        // A closed window passes null here, which drops the panel back to inheriting its parent's
        // sorting with raycasts off.
        Canvas gui = windowOpen ? GUIManager.CustomGUIFront?.GetComponentInParent<Canvas>() : null;
        if (gui != null)
        {
            // A canvas that overrides sorting orders itself; otherwise its root canvas decides the
            // order, and the panel is placed one above it.
            Canvas rootCanvas = gui.overrideSorting ? gui : gui.rootCanvas;
            panelCanvas.sortingLayerID = rootCanvas.sortingLayerID;
            panelCanvas.sortingOrder = rootCanvas.sortingOrder + 1;
            panelCanvas.overrideSorting = true;
            panelRaycaster.enabled = true;
            return;
        }
        panelRaycaster.enabled = false;
        panelCanvas.overrideSorting = false;
    }

    /// <summary>
    /// With the top-right anchor, x must lie in [-maxX, 0]. For example, a 1920-wide parent and a
    /// 320-wide panel at scale 1.5 give maxX 1440. A parent without size leaves the position
    /// unchanged.
    /// </summary>
    private Vector2 ClampPosition(Vector2 position)
    {
        RectTransform parent = panel == null ? null : panel.parent as RectTransform;
        if (parent == null || parent.rect.width < 1 || parent.rect.height < 1)
        {
            return position;
        }
        float maxX = Mathf.Max(0, parent.rect.width - panel.rect.width * panel.localScale.x);
        float maxY = Mathf.Max(0, parent.rect.height - panel.rect.height * panel.localScale.y);
        return new Vector2(
            Mathf.Clamp(position.x, -maxX, 0),
            Mathf.Clamp(position.y, -maxY, 0));
    }

    /// <summary>
    /// Clearing entries and root lets a later Create rebuild from scratch.
    /// </summary>
    public void Dispose()
    {
        if (root != null)
        {
            UnityEngine.Object.Destroy(root);
        }
        root = null;
        panelCanvas = null;
        panelRaycaster = null;
        resizeGrip = null;
        entries.Clear();
    }

    private sealed class Entry
    {
        internal GameObject Root;
        internal TextMeshProUGUI Name;
        internal TextMeshProUGUI Detail;
        internal Image Bar;
    }
}

/// <summary>
/// Pairs formatted text with its line count, which Update uses as a height floor of 16 per line.
/// </summary>
internal sealed class TrackerRequirementText
{
    internal TrackerRequirementText(string text, int lines)
    {
        this.Text = text;
        this.Lines = lines;
    }

    internal readonly string Text;
    internal readonly int Lines;
}

internal static class TrackerRequirements
{
    /// <summary>
    /// Unmet criteria are listed up to MaximumVisible, and the rest are counted into one trailing
    /// line. For example, seven unmet criteria give five lines plus "… +2 more", so Lines is 6.
    /// </summary>
    internal static TrackerRequirementText Format(AchievementProgress progress)
    {
        if (progress.Unlocked)
        {
            return new TrackerRequirementText("Completed", 1);
        }
        List<string> lines = new List<string>();
        int hidden = 0;
        foreach (CriterionProgress criterion in progress.Criteria)
        {
            if (criterion.Met)
            {
                continue;
            }
            if (lines.Count < MaximumVisible)
            {
                lines.Add(criterion.Label + "  " + criterion.Value);
            }
            else
            {
                hidden++;
            }
        }
        // A record that is not unlocked but has no unmet criterion falls back to its summary, so
        // the text is never empty.
        if (lines.Count == 0)
        {
            lines.Add(progress.Summary);
        }
        if (hidden > 0)
        {
            lines.Add("… +" + hidden + " more");
        }
        return new TrackerRequirementText(string.Join("\n", lines), lines.Count);
    }

    internal const int MaximumVisible = 5;
}
