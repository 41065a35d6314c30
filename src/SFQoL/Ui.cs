/*
 * Builds overlay UI in code: a canvas on a persistent object, child rects centred by default,
 * plates, and TextMeshPro labels, styled with assets found in the running game. The font, the box
 * sprite and the pause camera are looked up lazily and cached in static fields. Callers run Attach
 * again whenever the pause camera may have appeared or gone. Player colours come from the game's
 * controller objects; Hex and Colored turn them into rich-text tags.
 */
using System;
using BepInEx;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SFQoL
{
    // Shared presentation: fonts, the pause camera, canvases, panels, text and player colours.
    internal static class Ui
    {
        public static readonly Color Panel = new Color(0.176f, 0.176f, 0.176f);
        public static readonly Color Strip = new Color(0.147f, 0.147f, 0.147f);
        public static readonly Color Item = new Color(0.265f, 0.265f, 0.265f);
        public static readonly Color Grey = new Color(0.6f, 0.6f, 0.6f);

        private static TMP_FontAsset font;
        private static Sprite box;
        /// <summary>
        /// Set on the first search so a missing sprite is never searched for again, whereas the
        /// font is searched for on every read while it is null.
        /// </summary>
        private static bool boxSearched;

        // The pause screen's camera, searched for at most once a second while missing.
        private static Camera menuCam;
        private static float menuCamSearchAt;

        public static TMP_FontAsset Font
        {
            get
            {
                // Prefers the win text's font, then the first loaded font asset whose name starts
                // with Anton.
                if (font == null)
                {
                    if (GameManager.Instance != null && GameManager.Instance.winText != null)
                        font = GameManager.Instance.winText.font;
                    if (font == null)
                    {
                        foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                            if (f.name.StartsWith("Anton")) { font = f; break; }
                    }
                }
                return font;
            }
        }

        public static Sprite BoxSprite
        {
            get
            {
                if (box == null && !boxSearched)
                {
                    boxSearched = true;
                    foreach (var s in Resources.FindObjectsOfTypeAll<Sprite>())
                        if (s.name == "box") { box = s; break; }
                }
                return box;
            }
        }

        public static int MenuLayer
        {
            get
            {
                int l = LayerMask.NameToLayer("MENU");
                // New canvases and their children use this layer, and Attach accepts a pause
                // camera only if it renders this layer.
                return l >= 0 ? l : 31;
            }
        }

        // Puts the canvas on the pause camera when it is active, else back to a screen-space
        // overlay.
        public static void Attach(Canvas c)
        {
            if (c == null) return;
            // Example: if the camera is missing at unscaled time 10.2, the next search happens at
            // 11.2 or later, so per-frame callers do not scan every camera each frame.
            if (menuCam == null || !menuCam.isActiveAndEnabled)
            {
                if (Time.unscaledTime >= menuCamSearchAt)
                {
                    menuCamSearchAt = Time.unscaledTime + 1f;
                    menuCam = null;
                    foreach (var cam in Camera.allCameras)
                        if (cam.name == "Camera_Pause" && (cam.cullingMask & (1 << MenuLayer)) != 0)
                        { menuCam = cam; break; }
                }
            }
            if (menuCam != null && menuCam.isActiveAndEnabled)
            {
                // Settings are written only when they differ, so repeated calls change nothing
                // once the canvas is attached.
                if (c.renderMode != RenderMode.ScreenSpaceCamera || c.worldCamera != menuCam)
                {
                    c.renderMode = RenderMode.ScreenSpaceCamera;
                    c.worldCamera = menuCam;
                    c.planeDistance = 1f;
                }
            }
            else if (c.renderMode != RenderMode.ScreenSpaceOverlay)
                c.renderMode = RenderMode.ScreenSpaceOverlay;
        }

        // A full-screen canvas on its own persistent GameObject, scaled from 1920 x 1080.
        public static Canvas MakeCanvas(string name, int order)
        {
            var go = new GameObject(name) { layer = MenuLayer };
            // The object survives scene loads, so a canvas made once lasts for the whole session.
            UnityEngine.Object.DontDestroyOnLoad(go);
            var c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = order;
            Attach(c);
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Example: at 2560 x 1080 the width ratio is 1.33 and the height ratio is 1, and the
            // 0.5 match blends them logarithmically to about 1.15.
            scaler.matchWidthOrHeight = 0.5f;
            return c;
        }

        public static RectTransform Rect(Transform parent, string name)
        {
            // The child takes its parent's layer, so UI built under a MakeCanvas object stays on
            // the menu layer.
            var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            // With the anchors and pivot centred, anchoredPosition is an offset from the parent's
            // middle; Fill can stretch the rect instead.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            return rt;
        }

        // A plain plate, or a rounded one from the game's "box" sprite, sliced when it has borders.
        public static Image Box(Transform parent, string name, Color color, Vector2 pos, Vector2 size, bool rounded = false)
        {
            var rt = Rect(parent, name);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            var img = rt.gameObject.AddComponent<Image>();
            img.color = color;
            img.raycastTarget = false;
            if (rounded && BoxSprite != null)
            {
                img.sprite = BoxSprite;
                // A sprite without borders is drawn simple, because slicing needs borders to keep
                // the corners from stretching.
                if (BoxSprite.border.sqrMagnitude > 0f) img.type = Image.Type.Sliced;
            }
            return img;
        }

        public static void Fill(RectTransform rt, float inset)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(inset, inset); rt.offsetMax = new Vector2(-inset, -inset);
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string text, float size, Color color, TextAlignmentOptions align)
        {
            var tmp = Rect(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
            if (Font != null) tmp.font = Font;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.alignment = align;
            // Long text runs past the rect instead of wrapping; rich text stays on for Colored
            // tags.
            tmp.enableWordWrapping = false;
            tmp.richText = true;
            tmp.raycastTarget = false;
            tmp.text = text;
            return tmp;
        }

        // The player's own colour: the damage tint's start colour when it has one, else the
        // colour of the player's slot.
        public static Color PlayerColor(Controller c)
        {
            if (c != null)
            {
                var sr = c.GetComponentInChildren<SpriteRenderer>();
                // Looks first on the object of the first sprite renderer, then anywhere under the
                // controller, including inactive children.
                var arm = sr != null ? sr.GetComponent<SetColorWhenDamaged>() : null;
                if (arm == null) arm = c.GetComponentInChildren<SetColorWhenDamaged>(true);
                // A zero-alpha start colour counts as unset; the slot fallback below keeps the
                // slot colour's own alpha, unlike SlotColor.
                if (arm != null && arm.startColor.a > 0f) { var tint = arm.startColor; tint.a = 1f; return tint; }
                var h = ControllerHandler.Instance;
                if (h != null && h.colors != null && c.playerID >= 0 && c.playerID < h.colors.Length && h.colors[c.playerID] != null)
                    return h.colors[c.playerID].color;
            }
            return Color.white;
        }

        public static Color SlotColor(int id)
        {
            var h = ControllerHandler.Instance;
            if (h != null && h.colors != null && id >= 0 && id < h.colors.Length && h.colors[id] != null)
            {
                var c = h.colors[id].color;
                c.a = 1f;
                return c;
            }
            return Color.white;
        }

        public static string Hex(Color c)
        {
            // Channels are clamped to 0 to 1 and truncated, so (1, 0.5, 0) gives #FF7F00: 0.5 ×
            // 255 = 127.5 becomes 127, which is 7F.
            return "#" + ((int)(Mathf.Clamp01(c.r) * 255f)).ToString("X2") + ((int)(Mathf.Clamp01(c.g) * 255f)).ToString("X2") + ((int)(Mathf.Clamp01(c.b) * 255f)).ToString("X2");
        }

        public static string Colored(string text, Color c)
        {
            return "<color=" + Hex(c) + ">" + text + "</color>";
        }

        public static Color WithAlpha(Color c, float a) { c.a = a; return c; }
    }
}
