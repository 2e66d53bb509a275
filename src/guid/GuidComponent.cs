using System;
using UnityEngine;
using UnityEngine.UI;

namespace guid
{
    /// <summary>
    /// Tutorial overlay (prefab Prefabs/panel_guid): img_finger points at the target and
    /// text_prompt tells what to do. Pressing the target completes the step, btn_skip skips it.
    /// </summary>
    public class GuidComponent : MonoBehaviour
    {
        private Transform _finger;
        private Text _text;

        private Action _onComplete;
        private Action _onSkip;

        // Raised on every show and finish, so a listener left on an earlier target does nothing.
        private int _serial;

        void Awake()
        {
            this._finger = transform.Find("img_finger");
            this._text = transform.Find("text_prompt").GetComponent<Text>();
            transform.Find("btn_skip").GetComponent<Button>().onClick.AddListener(() =>
            {
                finish(this._onSkip);
            });
        }

        /// <summary>
        /// One overlay per canvas: it is reused by name, like DialogNormal.
        /// </summary>
        public static void showGuid(RectTransform target, string text, Action onComplete, Action onSkip)
        {
            Transform canvas = utils.UIUtils.findCanvas(target).transform;
            Transform node = canvas.Find("GuidComponent");
            if (null == node)
            {
                GameObject go = Resources.Load<GameObject>("Prefabs/panel_guid");
                node = GameObject.Instantiate<GameObject>(go, canvas).transform;
                node.name = "GuidComponent";
            }
            node.GetComponent<GuidComponent>().show(target, text, onComplete, onSkip);
        }

        private void show(RectTransform target, string text, Action onComplete, Action onSkip)
        {
            // Activated first, so Awake has found the children of a prefab stored inactive.
            gameObject.SetActive(true);
            transform.SetAsLastSibling();

            this._finger.position = target.position;
            this._text.text = text;
            this._onComplete = onComplete;
            this._onSkip = onSkip;

            int serial = ++this._serial;
            target.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (serial == this._serial)
                    finish(this._onComplete);
            });
        }

        private void finish(Action callback)
        {
            this._serial++;
            gameObject.SetActive(false);
            if (null != callback)
                callback();
        }
    }
}
