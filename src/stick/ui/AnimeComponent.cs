using System;
using UnityEngine;

namespace stick.ui
{
    /// <summary>
    /// A one-off animation (prefab Prefabs/anime_N carrying this component): it plays for _length
    /// seconds under its parent, then calls back and removes itself.
    /// </summary>
    public class AnimeComponent : MonoBehaviour
    {
        [SerializeField]
        private float _length = 2f;

        private float _elapsed;
        private Action _callback;

        public static void showAnime(Transform parent, int index, Action callback)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/anime_" + index);
            GameObject go = GameObject.Instantiate<GameObject>(prefab, parent);
            go.GetComponent<AnimeComponent>()._callback = callback;
        }

        void Update()
        {
            this._elapsed += Time.deltaTime;
            if (this._elapsed < this._length)
                return;

            if (null != this._callback)
                this._callback();
            Destroy(gameObject);
        }
    }
}
