// Stand-in for the Unity engine: TextMesh Pro text (holds its text; finds the links its <link="id"> tags make; draws nothing).
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string linkID;

        public string GetLinkID() { return linkID ?? string.Empty; }
    }

    public class TMP_TextInfo
    {
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex Link = new Regex("<link=[\"']?([^\"'>]*)[\"']?>.*?</link>", RegexOptions.Singleline);

        private string _text = string.Empty;

        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        // The links of the text, in order.
        public TMP_TextInfo textInfo
        {
            get
            {
                MatchCollection links = Link.Matches(_text);
                TMP_TextInfo info = new TMP_TextInfo { linkCount = links.Count, linkInfo = new TMP_LinkInfo[links.Count] };
                for (int i = 0; i < links.Count; i++)
                    info.linkInfo[i].linkID = links[i].Groups[1].Value;
                return info;
            }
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
    }
}
