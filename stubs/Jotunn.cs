// Stand-in for Jotunn: its mod GUID and the GUIManager's front canvas, input blocking, wood panels and fonts.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Managers
{
    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        public static GameObject CustomGUIFront { get; set; }
        public static bool IsInputBlocked { get; private set; }
        public static event Action OnCustomGUIAvailable;

        public TMP_FontAsset TMP_AveriaSansLibre { get; } = new TMP_FontAsset();
        public Font AveriaSerif { get; } = new Font();

        public static void RaiseCustomGUIAvailable()
        {
            OnCustomGUIAvailable?.Invoke();
        }

        public static void BlockInput(bool block)
        {
            IsInputBlocked = block;
        }

        /// <summary>
        /// The panel gets an Image with no sprite and draggable is ignored, while Jotunn gives it
        /// its wood panel sprite and makes it draggable.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width = 0f, float height = 0f, bool draggable = true)
        {
            GameObject panel = new GameObject("Woodpanel", typeof(RectTransform));
            panel.transform.SetParent(parent, false);
            RectTransform rect = (RectTransform)panel.transform;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            panel.AddComponent<Image>();
            return panel;
        }
    }
}
