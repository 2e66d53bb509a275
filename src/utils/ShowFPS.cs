/*
 * Measures frames per second over windows of at least 0.2 seconds of real time and draws the
 * latest value as a large label through the immediate-mode GUI.
 */
using UnityEngine;

namespace utils
{
    //用于显示FPS
    public class ShowFPS : MonoBehaviour
    {

        private Rect _textRect;
        private GUIStyle _textStyle;

        private const float _intervalUpdate = 0.2f;
        private float _lastTime;
        private int _iFrames;
        private float _currFPS;

        void Start()
        {
            this._textRect = new Rect(100f, 100f, 200f, 300f);
            this._textStyle = new GUIStyle();
            this._textStyle.fontSize = 64;
            this._textStyle.fontStyle = FontStyle.Bold;
            this._textStyle.normal.textColor = new Color(0.5f, 0.2f, 0.4f);

            this._lastTime = Time.realtimeSinceStartup;
            this._iFrames = 0;
            // 60 is shown until the first window closes.
            this._currFPS = 60f;
        }

        void OnGUI()
        {
            GUI.Label(_textRect, "FPS: " + (int)_currFPS, _textStyle);
        }

        void Update()
        {
            ++this._iFrames;
            if (Time.realtimeSinceStartup > this._lastTime + _intervalUpdate)
            {
                // Frames counted divided by the real seconds elapsed; for example, 13 frames over
                // 0.21 s gives about 61.9, shown as 61 because the label truncates.
                this._currFPS = this._iFrames / (Time.realtimeSinceStartup - this._lastTime);
                this._iFrames = 0;
                this._lastTime = Time.realtimeSinceStartup;
            }
        }
    }
}
