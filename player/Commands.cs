using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace player
{
    /// <summary>
    /// The typed commands of the player, one a line: wait, click, toggle, key, drag, pause, resume,
    /// show, scene, quit.
    /// </summary>
    public class Commands
    {
        private TextWriter _out;

        public Commands(TextWriter output)
        {
            _out = output;
        }

        public void Run(TextReader input)
        {
            string line;
            // The quit flag is checked before each read, so a quit raised during a frame ends the
            // loop without taking another line.
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                if (!Execute(line)) break;
            }
        }

        /// <summary>
        /// Runs one command; false when the player should end.
        /// </summary>
        public bool Execute(string line)
        {
            // The line splits in two at most, the command word and the rest, so the argument may
            // hold spaces. A blank or all-space line gives no words and is skipped.
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "wait":
                    float seconds;
                    // Invariant culture makes "0.5" parse the same under every locale; "0,5" fails
                    // and prints the usage.
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    {
                        _out.WriteLine("usage: wait SECONDS");
                        break;
                    }
                    Engine.Run(seconds);
                    break;
                case "click":
                    act(arg, go => UIInput.Click(go), "not active or not interactable");
                    break;
                case "toggle":
                    act(arg, go => UIInput.ToggleFlip(go), "not an active toggle");
                    break;
                case "drag":
                    // The last space splits the path from DX, so the path may itself hold spaces:
                    // "drag a b/c 12.5" drags "a b/c" by 12.5.
                    int space = arg.LastIndexOf(' ');
                    float dx;
                    if (space < 0 || !float.TryParse(arg.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out dx))
                    {
                        _out.WriteLine("usage: drag PATH DX");
                        break;
                    }
                    act(arg.Substring(0, space).Trim(), go => UIInput.Drag(go, dx), "not active");
                    break;
                case "key":
                    KeyCode key;
                    if (!Enum.TryParse(arg, true, out key))
                    {
                        _out.WriteLine("unknown key: " + arg);
                        break;
                    }
                    // The key press and the frame that follows are one step, so the press is
                    // handled before the next command.
                    Engine.PressKey(key);
                    Engine.Frame();
                    break;
                case "pause":
                case "resume":
                    Engine.ApplicationPause(words[0] == "pause");
                    Engine.Frame();
                    break;
                case "show":
                    show(arg);
                    break;
                case "scene":
                    _out.WriteLine(SceneManager.GetActiveScene().name);
                    break;
                case "quit":
                    return false;
                default:
                    _out.WriteLine("unknown command: " + words[0]);
                    break;
            }
            // Any command that ran frames may have requested a quit, which also ends the player.
            return !Engine.QuitRequested;
        }

        /// <summary>
        /// A frame runs only after the action succeeds; a missing object or a refused action only
        /// prints.
        /// </summary>
        private void act(string path, Func<GameObject, bool> action, string failure)
        {
            GameObject go = Find(path);
            if (go == null)
            {
                _out.WriteLine("no object at " + path);
                return;
            }
            if (!action(go))
            {
                _out.WriteLine(path + ": " + failure);
                return;
            }
            Engine.Frame();
        }

        /// <summary>
        /// The object at a '/' path whose first name is a root object of the scene; "name#N" picks
        /// the N-th (from 0) of children sharing a name (instantiated items).
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            // Several roots may share the first name; they are tried in order, and the first whose
            // whole path resolves wins.
            foreach (GameObject root in Engine.RootObjects())
            {
                if (root.name != names[0]) continue;
                Transform t = root.transform;
                for (int i = 1; i < names.Length && t != null; i++) t = child(t, names[i]);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        private static Transform child(Transform parent, string name)
        {
            int hash = name.LastIndexOf('#'), index;
            // Without '#', or with a non-numeric suffix, the whole name goes to Transform.Find as
            // it is.
            if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out index)) return parent.Find(name);
            foreach (Transform c in parent)
            {
                // Counts down through children with the base name: "item#2" is the third child
                // named "item". A negative N never reaches 0 and gives null.
                if (c.name == name.Substring(0, hash) && index-- == 0) return c;
            }
            return null;
        }

        private void show(string path)
        {
            if (path.Length > 0)
            {
                GameObject go = Find(path);
                if (go == null) _out.WriteLine("no object at " + path);
                else print(go.transform, 0);
            }
            else
            {
                foreach (GameObject root in Engine.RootObjects()) print(root.transform, 0);
                // Labels are listed only for the whole-scene dump, not for one path.
                foreach (string label in GUI.LastLabels) _out.WriteLine("label: " + label);
            }
        }

        private void print(Transform t, int depth)
        {
            // An inactive object hides its whole subtree, active children included.
            if (!t.gameObject.activeSelf) return;
            StringBuilder sb = new StringBuilder();
            sb.Append(' ', depth * 2).Append(t.name);
            Text text = t.GetComponent<Text>();
            if (text != null) sb.Append(" \"").Append(text.text).Append('"');
            Button button = t.GetComponent<Button>();
            if (button != null) sb.Append(button.interactable ? " [button]" : " [button off]");
            Toggle toggle = t.GetComponent<Toggle>();
            if (toggle != null) sb.Append(toggle.isOn ? " [on]" : " [off]");
            Image image = t.GetComponent<Image>();
            if (image != null && image.sprite != null) sb.Append(" sprite=").Append(image.sprite.name);
            // Fill is shown only below 1, with two decimals (0.5 prints "fill=0.50").
            if (image != null && image.fillAmount < 1f) sb.Append(" fill=").Append(image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
            _out.WriteLine(sb.ToString());
            for (int i = 0; i < t.childCount; i++) print(t.GetChild(i), depth + 1);
        }
    }
}
