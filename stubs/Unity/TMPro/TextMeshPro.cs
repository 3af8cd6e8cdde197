// Stand-in for the Unity engine: TextMesh Pro text (holds its text; parses its rich-text tags for the character and link info; draws nothing).
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkID;
        internal string linkText;

        public string GetLinkID() { return linkID ?? string.Empty; }
        public string GetLinkText() { return linkText ?? string.Empty; }
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        public TMP_TextInfo() { }

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        // The tags TextMesh Pro reads as markup; any other <...> is shown as text.
        private static readonly HashSet<string> s_Tags = new HashSet<string>
        {
            "b", "i", "u", "s", "color", "size", "link", "font", "material", "align", "alpha", "mark", "sub", "sup",
            "smallcaps", "lowercase", "uppercase", "allcaps", "indent", "line-height", "line-indent", "margin", "mspace",
            "nobr", "pos", "cspace", "voffset", "width", "style", "rotate", "space", "page", "gradient", "font-weight", "sprite", "br"
        };

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected bool m_isRichText = true;
        [System.NonSerialized] private TMP_TextInfo m_TextInfo;
        [System.NonSerialized] private string m_ParsedText;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value)
                    return;
                m_text = value ?? string.Empty;
                m_TextInfo = null;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set { m_isRichText = value; m_TextInfo = null; }
        }

        // Brought up to date with the text when read (TextMesh Pro does it when the mesh is generated).
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null)
                    ForceMeshUpdate();
                return m_TextInfo;
            }
        }

        public string GetParsedText()
        {
            if (m_TextInfo == null)
                ForceMeshUpdate();
            return m_ParsedText;
        }

        public void ForceMeshUpdate()
        {
            TMP_TextInfo info = new TMP_TextInfo(this);
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            StringBuilder visible = new StringBuilder();
            string source = m_text ?? string.Empty;
            bool linkOpen = false;
            TMP_LinkInfo link = new TMP_LinkInfo();
            int i = 0;
            while (i < source.Length)
            {
                int end = m_isRichText && source[i] == '<' ? source.IndexOf('>', i + 1) : -1;
                string tag = end > i ? source.Substring(i + 1, end - i - 1) : null;
                string tagName = tag == null ? null : TagName(tag);
                bool closing = tag != null && tag.StartsWith("/");
                if (tagName == null || !(s_Tags.Contains(tagName) || tagName == "noparse" || tag.StartsWith("#")))
                {
                    visible.Append(source[i]);
                    i++;
                    continue;
                }
                if (tagName == "noparse" && !closing)
                {
                    // Text up to </noparse> is shown as it is.
                    int close = source.IndexOf("</noparse>", end + 1, System.StringComparison.OrdinalIgnoreCase);
                    int stop = close < 0 ? source.Length : close;
                    visible.Append(source, end + 1, stop - end - 1);
                    i = close < 0 ? source.Length : close + "</noparse>".Length;
                    continue;
                }
                if (tagName == "br" && !closing)
                {
                    visible.Append('\n');
                }
                else if (tagName == "sprite" && !closing)
                {
                    visible.Append('\u25A1'); // a sprite counts as one character
                }
                else if (tagName == "link" && !closing)
                {
                    int valueStart = tag.IndexOf('=') + 1;
                    string id = valueStart > 0 ? tag.Substring(valueStart) : string.Empty;
                    int idStart = i + 1 + valueStart;
                    if (id.Length >= 2 && (id[0] == '"' || id[0] == '\'') && id[id.Length - 1] == id[0])
                    {
                        id = id.Substring(1, id.Length - 2);
                        idStart++;
                    }
                    link = new TMP_LinkInfo
                    {
                        textComponent = this,
                        hashCode = TMP_TextUtilities.GetSimpleHashCode(id),
                        linkIdFirstCharacterIndex = idStart,
                        linkIdLength = id.Length,
                        linkTextfirstCharacterIndex = visible.Length,
                        linkID = id
                    };
                    linkOpen = true;
                }
                else if (tagName == "link" && linkOpen)
                {
                    // A link counts once its closing tag is read, as in TextMesh Pro.
                    link.linkTextLength = visible.Length - link.linkTextfirstCharacterIndex;
                    link.linkText = visible.ToString(link.linkTextfirstCharacterIndex, link.linkTextLength);
                    links.Add(link);
                    linkOpen = false;
                }
                i = end + 1;
            }
            m_ParsedText = visible.ToString();
            info.characterCount = m_ParsedText.Length;
            info.linkCount = links.Count;
            info.linkInfo = links.ToArray();
            m_TextInfo = info;
        }

        private static string TagName(string tag)
        {
            string t = tag.StartsWith("/") ? tag.Substring(1) : tag;
            int stop = t.IndexOfAny(new[] { '=', ' ' });
            return (stop >= 0 ? t.Substring(0, stop) : t).ToLowerInvariant();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        // Nothing is laid out, so no link lies under any point.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }

        public static int GetSimpleHashCode(string s)
        {
            int hashCode = 0;
            foreach (char c in s)
                hashCode = ((hashCode << 5) + hashCode) ^ c;
            return hashCode;
        }
    }
}
