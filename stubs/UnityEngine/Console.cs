// Stands in for the phone's screen and touch: console commands that list the active UI and act
// on it (screen, tap, type, choose, back, wait, quit), plus commands the device stand-ins register
// (pick, marker).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineConsole
    {
        private static readonly Dictionary<string, Func<string, string>> s_commands = new Dictionary<string, Func<string, string>>();

        public static void Register(string command, Func<string, string> handler)
        {
            lock (s_commands) { s_commands[command] = handler; }
        }

        internal static void ResetState() { }

        public static string Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line == "" || line.StartsWith("#")) { return ""; }
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp);
            string arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try
            {
                switch (cmd)
                {
                    case "screen": return ScreenText();
                    case "tap": return Tap(arg);
                    case "type": return TypeInto(arg);
                    case "choose": return Choose(arg);
                    case "back":
                        Input.Press(KeyCode.Escape);
                        Engine.Step();
                        return "";
                    case "wait":
                        Engine.Step(WaitFrames(arg));
                        return "";
                    case "quit":
                        Application.Quit();
                        return "";
                }
                Func<string, string> h;
                lock (s_commands) { s_commands.TryGetValue(cmd, out h); }
                if (h != null) { return h(arg) ?? ""; }
                return "unknown command: " + cmd + " (screen, tap NAME, type NAME TEXT, choose NAME N, back, wait S, "
                    + string.Join(", ", s_commands.Keys) + ", quit)";
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return "error: " + ex.Message;
            }
        }

        // Frames a `wait S` runs (S seconds of 1/30 s frames).
        public static int WaitFrames(string seconds)
        {
            float s;
            if (!float.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out s)) { s = 1; }
            return Math.Max(0, (int)Math.Round(s / Engine.FrameTime));
        }

        private static string ScreenText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy) { continue; }
                string shown = Shows(go);
                if (shown != null) { sb.Append(Engine.PathOf(go)).Append("  ").Append(shown).Append('\n'); }
            }
            return sb.ToString().TrimEnd('\n');
        }

        private static string Shows(GameObject go)
        {
            var parts = new List<string>();
            foreach (Component c in go.m_components)
            {
                if (c.m_destroyed || (c is Behaviour b && !b.enabled)) { continue; }
                switch (c)
                {
                    case Text t when t.text != "": parts.Add("text \"" + t.text.Replace("\n", "\\n") + "\""); break;
                    case InputField f: parts.Add("input \"" + f.text.Replace("\n", "\\n") + "\""); break;
                    case Dropdown d:
                        string opt = d.value >= 0 && d.value < d.options.Count ? " \"" + d.options[d.value].text + "\"" : "";
                        parts.Add("dropdown " + d.value + opt); break;
                    case Button btn: parts.Add(btn.IsInteractable() ? "[button]" : "[button, disabled]"); break;
                    case RawImage r when r.texture != null: parts.Add("image " + r.texture.width + "x" + r.texture.height); break;
                }
            }
            return parts.Count == 0 ? null : string.Join(" ", parts);
        }

        // The newest active object whose path ends with name and that has a T.
        private static T Find<T>(string name) where T : Component
        {
            GameObject best = null;
            foreach (GameObject go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy || !go.m_components.Any(c => c is T && !c.m_destroyed)) { continue; }
                string p = Engine.PathOf(go);
                if ((p == name || p.EndsWith("/" + name)) && (best == null || go.m_serial > best.m_serial)) { best = go; }
            }
            return best == null ? null : (T)best.m_components.First(c => c is T && !c.m_destroyed);
        }

        private static string Tap(string name)
        {
            Button b = Find<Button>(name);
            if (b == null) { return "no active button " + name; }
            if (!b.IsInteractable()) { return "button " + name + " is disabled"; }
            PointerEventData e = new PointerEventData();
            foreach (var h in b.gameObject.GetComponents<IPointerDownHandler>()) { h.OnPointerDown(e); }
            foreach (var h in b.gameObject.GetComponents<IPointerUpHandler>()) { h.OnPointerUp(e); }
            foreach (var h in b.gameObject.GetComponents<IPointerClickHandler>()) { h.OnPointerClick(e); }
            return "";
        }

        private static string TypeInto(string arg)
        {
            int sp = arg.IndexOf(' ');
            string name = sp < 0 ? arg : arg.Substring(0, sp);
            string text = sp < 0 ? "" : arg.Substring(sp + 1);
            InputField f = Find<InputField>(name);
            if (f == null) { return "no active input " + name; }
            if (!f.IsInteractable() || f.readOnly) { return "input " + name + " is disabled"; }
            f.text = text;
            f.onEndEdit.Invoke(f.text);
            return "";
        }

        private static string Choose(string arg)
        {
            string[] a = arg.Split(' ');
            Dropdown d = Find<Dropdown>(a[0]);
            if (d == null) { return "no active dropdown " + a[0]; }
            int n;
            if (a.Length < 2 || !int.TryParse(a[1], out n)) { return "choose NAME N"; }
            d.value = n;
            return "";
        }
    }
}
