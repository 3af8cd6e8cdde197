// Stand-in for the Unity engine: TextMesh Pro text (holds its text; finds the links its <link="id"> tags make, and the one
// under a point of a plain one-line layout; draws nothing).
using System.Collections.Generic;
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
        private static readonly Regex Tag = new Regex("<(/?)([a-z]+)[^>]*>");

        // The text is laid out plainly: its characters, tags left out, side by side on one line
        // across its rect (the canvas draws over the screen, so the camera is not used). Answers
        // the index of the link whose characters hold the point, or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            string source = text.text;
            List<int> linkOfCharacter = new List<int>();
            int link = -1;
            int links = 0;
            for (int i = 0; i < source.Length; i++)
            {
                Match tag = Tag.Match(source, i);
                if (tag.Success && tag.Index == i)
                {
                    if (tag.Groups[2].Value == "link")
                        link = tag.Groups[1].Value == "/" ? -1 : links++;
                    i += tag.Length - 1;
                    continue;
                }
                linkOfCharacter.Add(link);
            }
            RectTransform rectTransform = (RectTransform)text.transform;
            Rect rect = rectTransform.rect;
            Vector3 local = rectTransform.InverseTransformPoint(position);
            if (linkOfCharacter.Count == 0 || local.x < rect.xMin || local.x >= rect.xMax || local.y < rect.yMin || local.y >= rect.yMax)
                return -1;
            return linkOfCharacter[(int)((local.x - rect.xMin) / rect.width * linkOfCharacter.Count)];
        }
    }
}
