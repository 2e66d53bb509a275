// Plain stand-in for the Unity engine: MonoBehaviour, the base of the game's scripts: coroutines
// and delayed calls by method name (both run by Engine's frame loop).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield, then from the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

        /// <summary>Calls the named method of this script after time seconds of game time.</summary>
        public void Invoke(string methodName, float time) { Engine.Invoke(this, methodName, time); }

        public static void print(object message) { Debug.Log(message); }
    }
}
