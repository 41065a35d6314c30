using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SFQoL
{
    internal static class Ui
    {
        // The game's own menu look.
        public static readonly Color Panel = new Color(0.176f, 0.176f, 0.176f);
        public static readonly Color Strip = new Color(0.147f, 0.147f, 0.147f);
        public static readonly Color Item = new Color(0.265f, 0.265f, 0.265f);
        public static readonly Color Grey = new Color(0.6f, 0.6f, 0.6f);

        private static TMP_FontAsset font;
        public static TMP_FontAsset Font
        {
            get
            {
                // Once found, the font is cached; while none is found, every read searches again.
                if (font == null)
                {
                    GameManager gm = GameManager.Instance;
                    // The win text's font is preferred, so the menus match the game's own text.
                    if (gm != null && gm.winText != null) font = gm.winText.font;
                    if (font == null)
                    {
                        TMP_FontAsset[] all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                        for (int i = 0; i < all.Length; i++)
                        {
                            if (all[i].name.StartsWith("Anton")) { font = all[i]; break; }
                        }
                    }
                }
                return font;
            }
        }

        private static Sprite box;
        private static bool boxSearched;
        public static Sprite BoxSprite
        {
            get
            {
                // Searched once only: a missing sprite is not looked for again, and rounded boxes
                // stay plain.
                if (box == null && !boxSearched)
                {
                    boxSearched = true;
                    Sprite[] all = Resources.FindObjectsOfTypeAll<Sprite>();
                    for (int i = 0; i < all.Length; i++)
                    {
                        if (all[i].name == "box") { box = all[i]; break; }
                    }
                }
                return box;
            }
        }

        public static int MenuLayer
        {
            get
            {
                int l = LayerMask.NameToLayer("MENU");
                // Falls back to layer 31 when no layer is named MENU, so the layer is always
                // valid.
                return l < 0 ? 31 : l;
            }
        }

        private static Camera menuCam;
        private static float menuCamSearchAt;

        // Pointed at the pause camera whenever the menu is up. Only a camera that can see the MENU layer counts.
        public static void Attach(Canvas c)
        {
            if (c == null) return;
            if (menuCam == null || !menuCam.isActiveAndEnabled)
            {
                // A failed search waits one unscaled second before the next, so it keeps running
                // while the game is paused.
                if (Time.unscaledTime >= menuCamSearchAt)
                {
                    menuCamSearchAt = Time.unscaledTime + 1f;
                    // Cleared before the search so a stale, disabled camera isn't kept when
                    // nothing matches.
                    menuCam = null;
                    foreach (Camera k in Camera.allCameras)
                    {
                        if (k.name == "Camera_Pause" && (k.cullingMask & (1 << MenuLayer)) != 0)
                        {
                            menuCam = k;
                            break;
                        }
                    }
                }
            }

            if (menuCam != null && menuCam.isActiveAndEnabled)
            {
                // Only written when it differs, so calling this every frame leaves a canvas that
                // is already set up as it is.
                if (c.renderMode != RenderMode.ScreenSpaceCamera || c.worldCamera != menuCam)
                {
                    c.renderMode = RenderMode.ScreenSpaceCamera;
                    c.worldCamera = menuCam;
                    c.planeDistance = 1f;
                }
                return;
            }

            // No camera is rendering the MENU layer - fall back to an overlay.
            if (c.renderMode != RenderMode.ScreenSpaceOverlay) c.renderMode = RenderMode.ScreenSpaceOverlay;
        }

        public static Canvas MakeCanvas(string name, int order)
        {
            GameObject go = new GameObject(name) { layer = MenuLayer };
            Object.DontDestroyOnLoad(go);
            Canvas canvas = go.AddComponent<Canvas>();
            // Starts as an overlay so it renders even when Attach finds no camera.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = order;
            Attach(canvas);

            CanvasScaler scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Scales against 1920x1080 and weights width and height equally, so layouts sized in
            // these units hold at any resolution.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            return canvas;
        }

        public static RectTransform Rect(Transform parent, string name)
        {
            // Takes the parent's layer so children of a MENU canvas are seen by the same camera.
            GameObject go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            return rt;
        }

        public static Image Box(Transform parent, string name, Color color, Vector2 pos, Vector2 size, bool rounded = false)
        {
            RectTransform rt = Rect(parent, name);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            Image img = rt.gameObject.AddComponent<Image>();
            img.color = color;
            // Boxes and text never take clicks, so they don't block controls beneath them.
            img.raycastTarget = false;
            if (rounded && BoxSprite != null)
            {
                img.sprite = BoxSprite;
                // Sliced only when the sprite has borders; slicing a borderless sprite would
                // stretch it the same as Simple.
                if (BoxSprite.border.sqrMagnitude > 0f) img.type = Image.Type.Sliced;
            }
            return img;
        }

        public static void Fill(RectTransform rt, float inset)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(inset, inset);
            rt.offsetMax = new Vector2(-inset, -inset);
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string text, float size, Color color, TextAlignmentOptions align)
        {
            RectTransform rt = Rect(parent, name);
            TextMeshProUGUI t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (Font != null) t.font = Font;
            t.fontSize = size;
            t.color = color;
            t.alignment = align;
            t.enableWordWrapping = false;
            t.richText = true;
            t.raycastTarget = false;
            t.text = text;
            return t;
        }

        // A slot's colour, read off its character rather than guessed per item, so what is shown agrees with what is worn.
        public static Color PlayerColor(Controller c)
        {
            if (c != null)
            {
                SpriteRenderer r = c.GetComponentInChildren<SpriteRenderer>();
                SetColorWhenDamaged tint = r != null ? r.GetComponent<SetColorWhenDamaged>() : null;
                if (tint == null) tint = c.GetComponentInChildren<SetColorWhenDamaged>(true);
                // A zero alpha is taken as unset, and then the slot colour is used instead.
                if (tint != null && tint.startColor.a > 0f)
                {
                    Color col = tint.startColor;
                    // Forced opaque, since the tint may carry a damage-fade alpha.
                    col.a = 1f;
                    return col;
                }
                ControllerHandler ch = ControllerHandler.Instance;
                if (ch != null && ch.colors != null && c.playerID >= 0 && c.playerID < ch.colors.Length && ch.colors[c.playerID] != null)
                {
                    return ch.colors[c.playerID].color;
                }
            }
            return Color.white;
        }

        // One per player slot, for painting names.
        public static Color SlotColor(int id)
        {
            ControllerHandler ch = ControllerHandler.Instance;
            if (ch != null && ch.colors != null && id >= 0 && id < ch.colors.Length && ch.colors[id] != null)
            {
                Color c = ch.colors[id].color;
                c.a = 1f;
                return c;
            }
            return Color.white;
        }

        // TextMesh Pro's <color> takes hex or named colours, never a "rgba(...)" float triple.
        public static string Hex(Color c)
        {
            // Truncates rather than rounds: 0.5 becomes 127, written 7F.
            int r = (int)(Mathf.Clamp01(c.r) * 255f);
            int g = (int)(Mathf.Clamp01(c.g) * 255f);
            int b = (int)(Mathf.Clamp01(c.b) * 255f);
            return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }

        public static string Colored(string text, Color c)
        {
            return "<color=" + Hex(c) + ">" + text + "</color>";
        }

        public static Color WithAlpha(Color c, float a)
        {
            c.a = a;
            return c;
        }
    }
}
