// Stand-in for TextMesh Pro's TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro: holds text and its style settings.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0x0, Bold = 0x1, Italic = 0x2, Underline = 0x4, LowerCase = 0x8, UpperCase = 0x10, SmallCaps = 0x20, Strikethrough = 0x40, Superscript = 0x80, Subscript = 0x100, Highlight = 0x200 }
    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535
    }

    public class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset { public Material material; }
    public class TMP_SpriteAsset : TMP_Asset { public Material material; }
    public class TMP_StyleSheet : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected float m_characterSpacing, m_wordSpacing, m_lineSpacing, m_paragraphSpacing;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected int m_maxVisibleCharacters = 99999, m_maxVisibleWords = 99999, m_maxVisibleLines = 99999;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField] protected bool m_isRightToLeft;
        [SerializeField] protected Color32 m_faceColor = new Color32(255, 255, 255, 255), m_outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] protected float m_outlineWidth;

        public virtual string text
        {
            get { return m_text; }
            set { if (m_text == value) return; m_text = value ?? string.Empty; havePropertiesChanged = true; SetVerticesDirty(); SetLayoutDirty(); }
        }
        public TMP_FontAsset font { get { return m_fontAsset; } set { if (m_fontAsset == value) return; m_fontAsset = value; havePropertiesChanged = true; SetAllDirty(); } }
        public virtual Material fontSharedMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; SetMaterialDirty(); } }
        /// <summary>
        /// Both getter and setter work on the shared material here, unlike TextMesh Pro, whose
        /// fontMaterial makes an instance for this text, so a change made through it in this stub
        /// reaches every text that shares the material.
        /// </summary>
        public virtual Material fontMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; SetMaterialDirty(); } }
        public float fontSize { get { return m_fontSize; } set { if (m_fontSize == value) return; m_fontSize = value; havePropertiesChanged = true; SetVerticesDirty(); SetLayoutDirty(); } }
        public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; SetVerticesDirty(); } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { if (m_fontStyle == value) return; m_fontStyle = value; havePropertiesChanged = true; SetVerticesDirty(); SetLayoutDirty(); } }
        public bool isUsingBold { get { return (m_fontStyle & FontStyles.Bold) != 0; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { if (m_textAlignment == value) return; m_textAlignment = value; SetVerticesDirty(); } }
        public bool richText { get { return m_isRichText; } set { m_isRichText = value; SetVerticesDirty(); } }
        public bool enableWordWrapping { get { return m_enableWordWrapping; } set { m_enableWordWrapping = value; SetVerticesDirty(); } }
        public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; SetVerticesDirty(); } }
        public float characterSpacing { get { return m_characterSpacing; } set { m_characterSpacing = value; SetVerticesDirty(); } }
        public float wordSpacing { get { return m_wordSpacing; } set { m_wordSpacing = value; SetVerticesDirty(); } }
        public float lineSpacing { get { return m_lineSpacing; } set { m_lineSpacing = value; SetVerticesDirty(); } }
        public float paragraphSpacing { get { return m_paragraphSpacing; } set { m_paragraphSpacing = value; SetVerticesDirty(); } }
        public virtual Vector4 margin { get { return m_margin; } set { m_margin = value; SetVerticesDirty(); } }
        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }
        public int maxVisibleWords { get { return m_maxVisibleWords; } set { m_maxVisibleWords = value; } }
        public int maxVisibleLines { get { return m_maxVisibleLines; } set { m_maxVisibleLines = value; } }
        public TMP_SpriteAsset spriteAsset { get { return m_spriteAsset; } set { m_spriteAsset = value; } }
        public bool isRightToLeftText { get { return m_isRightToLeft; } set { m_isRightToLeft = value; } }
        public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
        public Color32 faceColor { get { return m_faceColor; } set { m_faceColor = value; } }
        public Color32 outlineColor { get { return m_outlineColor; } set { m_outlineColor = value; } }
        public float outlineWidth { get { return m_outlineWidth; } set { m_outlineWidth = value; } }
        public bool havePropertiesChanged { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public bool parseCtrlCharacters { get; set; } = true;
        /// <summary>
        /// Both are fixed false in this stub, whatever the text, size or overflow mode, whereas
        /// TextMesh Pro reports them from its layout.
        /// </summary>
        public bool isTextTruncated { get { return false; } }
        public bool isTextOverflowing { get { return false; } }
        public int pageToDisplay { get; set; } = 1;
        public int firstVisibleCharacter { get; set; }
        public bool extraPadding { get; set; }
        public bool enableKerning { get; set; } = true;
        public bool isVolumetricText { get { return false; } }

        public virtual float preferredWidth { get { return GetPreferredValues().x; } }
        public virtual float preferredHeight { get { return GetPreferredValues().y; } }
        public virtual float renderedWidth { get { return preferredWidth; } }
        public virtual float renderedHeight { get { return preferredHeight; } }
        public float flexibleWidth { get { return -1; } }
        public float flexibleHeight { get { return -1; } }
        public float minWidth { get { return 0; } }
        public float minHeight { get { return 0; } }
        public int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        public Vector2 GetPreferredValues() { return GetPreferredValues(m_text); }
        public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(m_text); }
        public Vector2 GetPreferredValues(string text, float width, float height) { return GetPreferredValues(text); }
        /// <summary>
        /// Size is estimated, not measured as in TextMesh Pro: width is the longest line's length
        /// times half the font size, height the line count times 1.2 times the font size, ignoring
        /// width, height, font, style, rich text tags and margins; for "ab\ncde" at size 36 that
        /// gives 3 × 18 = 54 wide and 2 × 43.2 = 86.4 high.
        /// </summary>
        public Vector2 GetPreferredValues(string text)
        {
            string[] lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * m_fontSize * 0.5f, lines.Length * m_fontSize * 1.2f);
        }
        /// <summary>
        /// The raw text comes back with any rich text tags still in it, unlike TextMesh Pro, which
        /// returns the text with its tags parsed out.
        /// </summary>
        public string GetParsedText() { return m_text; }

        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        public void SetText(string sourceText, float arg0) { text = Format(sourceText, arg0); }
        public void SetText(string sourceText, float arg0, float arg1) { text = Format(sourceText, arg0, arg1); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = Format(sourceText, arg0, arg1, arg2); }
        public void SetText(StringBuilder sourceText) { text = sourceText == null ? string.Empty : sourceText.ToString(); }
        public void SetText(char[] sourceText) { text = sourceText == null ? string.Empty : new string(sourceText); }
        public void SetCharArray(char[] sourceText) { SetText(sourceText); }

        // TMP's SetText format: {0}, {0:2} (two decimals), ... with float arguments.
        private static string Format(string source, params float[] args)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < source.Length; i++)
            {
                int close = source[i] == '{' ? source.IndexOf('}', i) : -1;
                if (close > i)
                {
                    string spec = source.Substring(i + 1, close - i - 1);
                    string[] parts = spec.Split(':');
                    int idx, decimals = 0;
                    if (int.TryParse(parts[0], out idx) && idx < args.Length && (parts.Length == 1 || int.TryParse(parts[1], out decimals)))
                    {
                        sb.Append(args[idx].ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture));
                        i = close;
                        continue;
                    }
                }
                sb.Append(source[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// No mesh or text info is built in this stub; these calls only clear
        /// havePropertiesChanged, whereas TextMesh Pro regenerates the geometry here.
        /// </summary>
        public virtual void ForceMeshUpdate() { havePropertiesChanged = false; }
        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false) { havePropertiesChanged = false; }
        public virtual void UpdateMeshPadding() { }
        public virtual void UpdateVertexData() { }
        public virtual void ClearMesh() { }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public override Material materialForRendering { get { return m_sharedMaterial; } }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text, ILayoutElement
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public int sortingOrder { get { Renderer r = renderer; return r != null ? r.sortingOrder : 0; } set { Renderer r = renderer; if (r != null) r.sortingOrder = value; } }
        public int sortingLayerID { get { Renderer r = renderer; return r != null ? r.sortingLayerID : 0; } set { Renderer r = renderer; if (r != null) r.sortingLayerID = value; } }
    }
}
