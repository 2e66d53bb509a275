// Plain stand-in for Unity's Animator: parameters plus a per-prefab clip table whose timed events reach the unit through SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [Serializable]
        public class StateEntry
        {
            public string name;
            public float length;
            public string next;
            public int layer;
            public List<EventEntry> events = new List<EventEntry>();
        }

        /// argKind: 0 no argument, 1 intArg, 2 stringArg.
        [Serializable]
        public class EventEntry
        {
            public float time;
            public string function;
            public int argKind;
            public int intArg;
            public string stringArg;
        }

        class LayerState
        {
            public StateEntry state;
            public float time;
            public int nextEvent;
            public int version;
        }

        public List<StateEntry> states = new List<StateEntry>();
        /// Weight per layer (default 1; layer 0 is always 1); a layer's events fire only while its weight is above 0.
        public List<float> layerWeights = new List<float>();

        [NonSerialized] Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();

        /// Adds a state to the clip table; the first state of a layer is where it starts; at its end
        /// the layer goes on to next (null: the state loops). A length of 0 never ends.
        public void AddState(string name, float length, string next = null, int layer = 0)
        {
            states.Add(new StateEntry { name = name, length = length, next = next, layer = layer });
        }

        /// Adds an animation event: at time seconds into the state, SendMessage(function[, arg]);
        /// arg may be null, an int or a string.
        public void AddEvent(string state, float time, string function, object arg = null)
        {
            StateEntry s = Find(state, -1);
            if (s == null) throw new ArgumentException("Animator.AddEvent: no state " + state);
            EventEntry e = new EventEntry { time = time, function = function };
            if (arg is int) { e.argKind = 1; e.intArg = (int)arg; }
            else if (arg != null) { e.argKind = 2; e.stringArg = arg.ToString(); }
            int at = 0;
            while (at < s.events.Count && s.events[at].time <= time) ++at;
            s.events.Insert(at, e);
        }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name)
            {
                h = (h ^ ch) * 16777619;
            }
            return (int)h;
        }

        public void SetBool(string name, bool value) { Params[name] = value; }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            while (layerWeights.Count <= layerIndex) layerWeights.Add(1f);
            layerWeights[layerIndex] = weight;
        }

        float Weight(int layerIndex)
        {
            return layerIndex == 0 ? 1f : layerIndex < layerWeights.Count ? layerWeights[layerIndex] : 1f;
        }

        /// Plays the state from its start, unless that state is already playing (then it goes on);
        /// layer -1 takes the first layer that has the state.
        public void Play(string stateName, int layer = -1)
        {
            StateEntry s = Find(stateName, layer);
            if (s == null)
            {
                Debug.LogWarning("Animator.Play: state could not be found: " + stateName);
                return;
            }
            LayerState ls = Layer(s.layer);
            if (ls.state != s) Enter(ls, s);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            LayerState ls = Layer(layerIndex);
            if (ls.state == null) ls.state = Find(null, layerIndex);
            if (ls.state != null)
            {
                info.shortNameHash = StringToHash(ls.state.name);
            }
            return info;
        }

        bool Running { get { return this != null && enabled && gameObject.activeInHierarchy; } }

        Dictionary<string, object> Params { get { return parameters ?? (parameters = new Dictionary<string, object>()); } }

        LayerState Layer(int index)
        {
            if (layers == null) layers = new Dictionary<int, LayerState>();
            LayerState ls;
            if (!layers.TryGetValue(index, out ls)) layers[index] = ls = new LayerState();
            return ls;
        }

        // name null: the layer's first (default) state.
        StateEntry Find(string name, int layer)
        {
            foreach (StateEntry s in states)
            {
                if ((layer < 0 || s.layer == layer) && (name == null || s.name == name)) return s;
            }
            return null;
        }

        static void Enter(LayerState ls, StateEntry s)
        {
            ls.state = s;
            ls.time = 0f;
            ls.nextEvent = 0;
            ++ls.version;
        }

        // A deactivated animator starts again from its default states.
        void OnDisable()
        {
            if (layers != null) layers.Clear();
        }

        void Update()
        {
            float dt = Time.deltaTime;
            HashSet<int> ids = new HashSet<int>();
            foreach (StateEntry s in states) ids.Add(s.layer);
            foreach (int id in ids)
            {
                LayerState ls = Layer(id);
                if (ls.state == null) Enter(ls, Find(null, id));
                Advance(id, ls, dt);
                if (!Running) return;
            }
        }

        // Fires the events whose time has come (a handler may switch the state), then follows the
        // state's end into the next state or the next loop.
        void Advance(int id, LayerState ls, float dt)
        {
            ls.time += dt;
            for (int guard = 0; guard < 100; ++guard)
            {
                StateEntry s = ls.state;
                int version = ls.version;
                while (ls.nextEvent < s.events.Count && s.events[ls.nextEvent].time <= ls.time)
                {
                    EventEntry e = s.events[ls.nextEvent++];
                    if (Weight(id) > 0f) Fire(e);
                    if (!Running || ls.version != version) return;
                }
                if (s.length <= 0f || ls.time < s.length) return;
                ls.time -= s.length;
                ls.nextEvent = 0;
                StateEntry next = s.next == null ? null : Find(s.next, s.layer);
                if (next != null && next != s)
                {
                    float carry = ls.time;
                    Enter(ls, next);
                    ls.time = carry;
                }
            }
        }

        void Fire(EventEntry e)
        {
            if (e.argKind == 1) gameObject.SendMessage(e.function, e.intArg);
            else if (e.argKind == 2) gameObject.SendMessage(e.function, e.stringArg);
            else gameObject.SendMessage(e.function);
        }
    }
}
