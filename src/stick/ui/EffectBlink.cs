using UnityEngine;
using UnityEngine.UI;

namespace stick.ui
{
    /// <summary>
    /// Blinks the Image on the same object: while running, its alpha goes down to _minAlpha and up
    /// to 1 again, _speed alpha units per second.
    /// </summary>
    public class EffectBlink : MonoBehaviour
    {
        [SerializeField]
        private float _speed = 1.5f;
        [SerializeField]
        private float _minAlpha = 0.2f;

        private Image _image;
        private bool _running;
        // -1 while fading out, 1 while fading in.
        private float _direction = -1f;

        void Awake()
        {
            this._image = GetComponent<Image>();
        }

        public void resumeAction()
        {
            this._running = true;
        }

        /// <summary>
        /// Stops the blinking and leaves the image fully visible.
        /// </summary>
        public void pauseAction()
        {
            this._running = false;
            this._direction = -1f;
            setAlpha(1f);
        }

        void Update()
        {
            if (!this._running)
                return;

            float alpha = this._image.color.a + this._direction * this._speed * Time.deltaTime;
            if (alpha <= this._minAlpha)
            {
                alpha = this._minAlpha;
                this._direction = 1f;
            }
            else if (alpha >= 1f)
            {
                alpha = 1f;
                this._direction = -1f;
            }
            setAlpha(alpha);
        }

        private void setAlpha(float alpha)
        {
            Color c = this._image.color;
            this._image.color = new Color(c.r, c.g, c.b, alpha);
        }
    }
}
