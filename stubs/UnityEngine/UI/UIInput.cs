// Plain stand-in for the touch input the EventSystem would deliver: the player's click, toggle and drag.
using System;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class UIInput
    {
        /// Presses the Button on go if it is active in the hierarchy, enabled and interactable.
        public static bool Click(GameObject go)
        {
            Button b = go == null ? null : go.GetComponent<Button>();
            if (b == null || !b.CanPress) return false;
            b.onClick.Invoke();
            return true;
        }

        /// Flips the Toggle on go under the same conditions as Click.
        public static bool ToggleFlip(GameObject go)
        {
            Toggle t = go == null ? null : go.GetComponent<Toggle>();
            if (t == null || !t.CanPress) return false;
            t.isOn = !t.isOn;
            return true;
        }

        /// A finger drag of dx pixels across the screen centre: down, begin, one drag step per
        /// frame for `steps` frames, end. False when go is inactive or nothing handles the drag.
        public static bool Drag(GameObject go, float dx, int steps = 5)
        {
            if (go == null || !go.activeInHierarchy) return false;
            Vector2 start = new Vector2(Screen.width / 2f, Screen.height / 2f);
            PointerEventData e = new PointerEventData { position = start };
            bool handled = Send<IPointerDownHandler>(go, h => h.OnPointerDown(e));
            handled |= Send<IBeginDragHandler>(go, h => h.OnBeginDrag(e));
            for (int i = 0; i < steps; ++i)
            {
                Engine.Frame();
                e.delta = new Vector2(dx / steps, 0f);
                e.position += e.delta;
                handled |= Send<IDragHandler>(go, h => h.OnDrag(e));
            }
            Engine.Frame();
            e.delta = Vector2.zero;
            handled |= Send<IEndDragHandler>(go, h => h.OnEndDrag(e));
            return handled;
        }

        // As the EventSystem does, the event goes to the nearest object up from go that handles it.
        static bool Send<T>(GameObject go, Action<T> call) where T : class
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                bool found = false;
                foreach (Component c in t.GetComponents<Component>())
                {
                    T h = c as T;
                    Behaviour b = c as Behaviour;
                    if (h == null || c == null || (b != null && !b.enabled)) continue;
                    found = true;
                    call(h);
                }
                if (found) return true;
            }
            return false;
        }
    }
}
