// Plain stand-in for Unity's immediate-mode GUI: labels are not drawn but kept, per frame, for the player.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        static readonly List<string> labels = new List<string>();
        static int labelFrame = -1;

        static GUI()
        {
            Engine.OnReset += () => { labels.Clear(); labelFrame = -1; };
        }

        /// The labels drawn by OnGUI in the latest frame (the player's `show` prints them).
        public static IList<string> LastLabels { get { return labelFrame == Engine.FrameCount ? labels.AsReadOnly() : new List<string>().AsReadOnly(); } }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (labelFrame != Engine.FrameCount)
            {
                labels.Clear();
                labelFrame = Engine.FrameCount;
            }
            labels.Add(text);
        }
    }
}
