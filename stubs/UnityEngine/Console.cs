// Stands in for the phone's screen and touch: console commands that list the active UI and act
// on it (screen, tap, scroll, type, choose, back, wait, quit), plus commands the device stand-ins register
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
                    case "scroll": return Scroll(arg);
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
                return "unknown command: " + cmd + " (screen, tap NAME [N], scroll NAME, type NAME TEXT, choose NAME N, back, wait S, "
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

        // The active objects whose path ends with name and that have a T, in `screen`'s order.
        private static List<T> Matches<T>(string name) where T : Component
        {
            var res = new List<T>();
            foreach (GameObject go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy) { continue; }
                Component c = go.m_components.FirstOrDefault(x => x is T && !x.m_destroyed);
                string p = Engine.PathOf(go);
                if (c != null && (p == name || p.EndsWith("/" + name))) { res.Add((T)c); }
            }
            return res;
        }

        // The newest of them.
        private static T Find<T>(string name) where T : Component
        {
            return Matches<T>(name).OrderBy(c => c.gameObject.m_serial).LastOrDefault();
        }

        // `tap NAME` presses the newest match, `tap NAME N` the Nth in `screen`'s order (from 1).
        private static string Tap(string arg)
        {
            int sp = arg.LastIndexOf(' '), n;
            string name = arg;
            Button b;
            if (sp > 0 && int.TryParse(arg.Substring(sp + 1), out n))
            {
                name = arg.Substring(0, sp).Trim();
                List<Button> all = Matches<Button>(name);
                b = n >= 1 && n <= all.Count ? all[n - 1] : null;
            }
            else { b = Find<Button>(name); }
            if (b == null) { return "no active button " + arg; }
            if (!b.IsInteractable()) { return "button " + name + " is disabled"; }
            // The button's pointer handlers are called directly with a blank event. A real touch
            // in Unity goes through the EventSystem's raycast, so an object covering the button
            // would stop the touch there but not here.
            PointerEventData e = new PointerEventData();
            foreach (var h in b.gameObject.GetComponents<IPointerDownHandler>()) { h.OnPointerDown(e); }
            foreach (var h in b.gameObject.GetComponents<IPointerUpHandler>()) { h.OnPointerUp(e); }
            foreach (var h in b.gameObject.GetComponents<IPointerClickHandler>()) { h.OnPointerClick(e); }
            return "";
        }

        // Drags a list longer than the screen (content taller than its viewport) 100 past its end for a
        // frame, so the page's own end-of-list check runs; released, it springs back to its end.
        private static string Scroll(string name)
        {
            ScrollRect sr = Find<ScrollRect>(name);
            if (sr == null) { return "no active scroll view " + name; }
            RectTransform content = sr.content, view = sr.viewport;
            // Content that fits its viewport is made taller by one screen height so it can be
            // dragged. Unity's ScrollRect never resizes its content, and this size stays after the
            // command.
            if (content.rect.height <= view.rect.height) { content.sizeDelta = new Vector2(content.sizeDelta.x, view.rect.height + Screen.height); }
            float end = content.rect.height - view.rect.height;
            sr.OnBeginDrag(new PointerEventData());
            sr.OnDrag(new PointerEventData { delta = new Vector2(0, end + 100 - content.anchoredPosition.y) });
            Engine.Step();
            sr.OnEndDrag(new PointerEventData());
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, end);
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
            // A person typing into Unity's InputField changes the text one character at a time,
            // and end-edit comes on leaving the field. Here the whole text lands at once and
            // onEndEdit is invoked directly.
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
