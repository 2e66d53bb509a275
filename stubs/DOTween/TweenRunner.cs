// Plain stand-in for DOTween's hidden updater: a component on a DontDestroyOnLoad object that steps every running tween each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Steps a snapshot of a static tween list each frame from a lazily made persistent object; a
    /// tween that ends or throws is killed and dropped.
    /// </summary>
    internal class TweenRunner : MonoBehaviour
    {
        static readonly List<Tween> running = new List<Tween>();
        static TweenRunner instance;

        static TweenRunner()
        {
            Engine.OnReset += () => { running.Clear(); instance = null; };
        }

        internal static void Add(Tween t)
        {
            if (!running.Contains(t)) running.Add(t);
            if (instance == null)
            {
                GameObject go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TweenRunner>();
            }
        }

        internal static void Remove(Tween t) { running.Remove(t); }

        void Update()
        {
            if (instance != this) return;
            foreach (Tween t in running.ToArray())
            {
                if (!running.Contains(t)) continue;
                bool ended;
                try
                {
                    ended = t.Step(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: a tween stopped: " + e.Message);
                    ended = true;
                }
                if (ended)
                {
                    t.killed = true;
                    running.Remove(t);
                }
            }
        }
    }
}
