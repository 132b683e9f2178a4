// The start (../shared/DESIGN.md, "The start"): the Unity player's part for the program and no more. It sets the stand-in's
// settings, creates the main scene's root objects from Assets/Scenes/Main.prefab.json (each child there is one root object,
// carrying the values the scene holds), runs the player loop and, as the player's screen and input, reads commands:
//   frames N              run N frames (1/60 s each)
//   ui                    print the active UI: panels, labels, [n] buttons, toggles, input fields, dropdowns
//   click X               click the button or toggle labelled X (or named X, listed as #n or shown as (icon ...) by ui)
//   type FIELD TEXT       type TEXT into the input field whose placeholder or name is FIELD (or #n)
//   choose OPTION         pick OPTION in the dropdown that offers it
//   slide SLIDER VALUE    drag the slider named SLIDER (or listed as #n by ui) to VALUE
//   call Type.Method ARGS call a method on the type's instance, as the code's own callers do; ARGS are words parsed by
//                         the parameter types, or given to the constructor of the method's one class-typed parameter;
//                         a last Dictionary<string, object> parameter (a network message) takes the KEY=VALUE words left
//   pick PATH             choose PATH in the open file browser (no PATH: cancel it)
//   press ACTION          press and release the key or button bound to the enabled input action named ACTION
//   quit                  quit the player (OnApplicationQuit)
// The program's log is printed as it comes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Player
    {
        // Where stubs/Servers listens by default (first port 5080).
        public const string DefaultHosts =
            "license.vendor.example=127.0.0.1:5080;license-cn.vendor.example=127.0.0.1:5080;download.example=127.0.0.1:5081;" +
            "exam-api.example=127.0.0.1:5082;assets.exam-api.example=127.0.0.1:5082;" +
            "license.files-service.example=127.0.0.1:5083;storage.files-service.example=127.0.0.1:5083;files.example=127.0.0.1:5083";

        static readonly List<Selectable> _listed = new List<Selectable>();

        public static int Main(string[] args)
        {
            Default("PROGRAM_DATA_DIR", ".data");
            Default("PROGRAM_HOSTS", DefaultHosts);
            Console.WriteLine("data: " + StandIn.DataDir + "  assets: " + StandIn.AssetsDir);
            LoadScene();
            for (string line; !UnityPlayer.HasQuit && (line = Console.ReadLine()) != null;)
            {
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                try { Command(line.Trim()); }
                catch (Exception e) { Console.WriteLine("! " + ((e as TargetInvocationException)?.InnerException ?? e).Message); }
            }
            UnityPlayer.Quit();
            Thread.Sleep(500); // lets the requests sent on quit reach the services
            return 0;
        }

        static void Default(string name, string value)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
        }

        public static void LoadScene()
        {
            _ = typeof(LanteMex.AppManager).Assembly; // loads the project's scripts, whose types the scene names
            UnityEngine.InputSystem.Pointer.StandInMoveTo(new Vector2(Screen.width / 2f, Screen.height / 2f)); // the desktop's mouse
            GameObject scene = StandInAssets.LoadPrefab("Assets/Scenes/Main.prefab");
            foreach (Transform root in scene.transform)
                Object.Instantiate(root.gameObject).name = root.name;
        }

        public static void Command(string line)
        {
            int sp = line.IndexOf(' ');
            string verb = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            switch (verb)
            {
                case "": return;
                case "frames": UnityPlayer.RunFrames(rest == "" ? 1 : int.Parse(rest)); return;
                case "wait": Thread.Sleep(int.Parse(rest)); return;
                case "ui": Console.Write(Ui()); return;
                case "click": Click(rest); return;
                case "type": TypeText(rest); return;
                case "choose": Choose(rest); return;
                case "slide": Slide(rest); return;
                case "call": Call(rest); return;
                case "pick": SimpleFileBrowser.FileBrowser.StandInPick(rest == "" ? new string[0] : new[] { rest }); return;
                case "press": Press(rest); return;
                case "quit": UnityPlayer.Quit(); return;
                default:
                    if (!verb.StartsWith("#")) Console.WriteLine("? frames N | wait MS | ui | click X | type FIELD TEXT | choose OPTION | slide SLIDER VALUE | call Type.Method ARGS | pick PATH | press ACTION | quit");
                    return;
            }
        }

        // ---- the screen ----
        // As the engine draws it: a group's alpha hides what it holds, up to a group that ignores its parents.
        static bool Hidden(GameObject go)
        {
            if (!go.activeInHierarchy) return true;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (!(t.GetComponent<CanvasGroup>() is CanvasGroup g)) continue;
                if (g.alpha < 0.01f) return true;
                if (g.ignoreParentGroups) return false;
            }
            return false;
        }

        public static string Ui()
        {
            var sb = new StringBuilder();
            _listed.Clear();
            foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
            {
                var lines = new StringBuilder();
                Walk(root, lines, 1);
                if (lines.Length > 0) sb.Append("== " + root.name + "\n").Append(lines);
            }
            return sb.ToString();
        }

        // Inside a control only the controls it holds are listed (an item button's own delete button, say).
        static void Walk(Transform t, StringBuilder sb, int depth, bool inControl = false)
        {
            var go = t.gameObject;
            if (!go.activeInHierarchy) return;
            if (Hidden(go))
            {
                foreach (Transform child in t) Walk(child, sb, depth, inControl);
                return;
            }
            string pad = new string(' ', 2 * depth);
            var control = go.GetComponent<Selectable>();
            if (control != null && (control is Button || control is Toggle || control is InputField || control is Dropdown || control is Slider))
            {
                _listed.Add(control);
                string n = pad + "[" + _listed.Count + "] ", off = control.interactable ? "" : " (not interactable)";
                if (control is InputField f) sb.Append(n + "field " + Quote(f.placeholder is Text p ? p.text : go.name) + " = " + Quote(f.text) + off + "\n");
                else if (control is Slider sl) sb.Append(n + "slider " + go.name + " = " + sl.value + " of " + sl.minValue + ".." + sl.maxValue + off + "\n");
                else if (control is Dropdown d) sb.Append(n + "dropdown " + Quote(d.captionText?.text) + " of " + string.Join(" | ", d.options.Select(o => o.text)) + off + "\n");
                else sb.Append(n + (control is Toggle tg ? "toggle " : "button ") + Label(control) + (control is Toggle on ? on.isOn ? " on" : " off" : "") + off + "\n");
                foreach (Transform child in t) Walk(child, sb, depth + 1, true);
                return;
            }
            if (!inControl && go.GetComponent<CanvasGroup>() != null && t.parent != null)
            {
                sb.Append(pad + go.name + ":\n");
                depth++;
            }
            if (!inControl && go.GetComponent<Text>() is Text text && text.enabled && !string.IsNullOrWhiteSpace(text.text))
                sb.Append(new string(' ', 2 * depth) + Quote(text.text) + "\n");
            foreach (Transform child in t) Walk(child, sb, depth, inControl);
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\n", " ") + "\"";

        // A control's own text, or (when it has none) its icons and the text beside it.
        static string Label(Selectable c)
        {
            var own = Texts(c.transform).FirstOrDefault();
            if (own != null) return Quote(own);
            string icons = string.Join(",", c.GetComponentsInChildren<Image>().Select(i => i.sprite?.name).Where(s => !string.IsNullOrEmpty(s)).Distinct());
            var near = c.transform.parent == null ? null : Texts(c.transform.parent).FirstOrDefault();
            return "(" + (icons == "" ? c.name : "icon " + icons) + (near == null ? "" : " beside " + Quote(near)) + ")";
        }

        static IEnumerable<string> Texts(Transform t) =>
            t.GetComponentsInChildren<Text>().Where(x => !Hidden(x.gameObject) && x.enabled && !string.IsNullOrWhiteSpace(x.text)).Select(x => x.text);

        // ---- input ----
        static T Find<T>(string key, Func<T, string> label) where T : Selectable
        {
            Ui();
            if (key.StartsWith("#") && int.TryParse(key.Substring(1), out int n) && n >= 1 && n <= _listed.Count) return _listed[n - 1] as T;
            var all = _listed.OfType<T>().ToList();
            return all.FirstOrDefault(c => string.Equals(label(c), key, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(c => string.Equals(c.name, key, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(c => Label(c) == key);
        }

        static void Click(string key)
        {
            var target = Find<Selectable>(key, c => Texts(c.transform).FirstOrDefault())?.gameObject
                ?? Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == key && !Hidden(g));
            if (target == null) { Console.WriteLine("! nothing to click: " + key); return; }
            EventSystem.current.Click(target);
        }

        static void TypeText(string rest)
        {
            string key = rest, text = "";
            int cut = rest.StartsWith("\"") ? rest.IndexOf('"', 1) + 1 : rest.IndexOf(' ');
            if (cut > 0)
            {
                key = rest.Substring(0, cut).Trim('"');
                text = rest.Substring(cut).TrimStart();
            }
            var field = Find<InputField>(key, f => (f.placeholder as Text)?.text);
            if (field == null) { Console.WriteLine("! no input field: " + key); return; }
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            field.text = text;
            EventSystem.current.SetSelectedGameObject(null);
        }

        static void Choose(string option)
        {
            Ui();
            foreach (var d in _listed.OfType<Dropdown>())
            {
                int i = d.options.FindIndex(o => string.Equals(o.text, option, StringComparison.OrdinalIgnoreCase));
                if (i >= 0) { d.value = i; return; }
            }
            Console.WriteLine("! no dropdown offers " + option);
        }

        static void Slide(string rest)
        {
            int sp = rest.LastIndexOf(' ');
            var slider = sp < 0 ? null : Find<Slider>(rest.Substring(0, sp), s => s.name);
            if (slider == null || !slider.IsInteractable()) { Console.WriteLine("! no slider to drag: " + rest); return; }
            slider.value = float.Parse(rest.Substring(sp + 1), System.Globalization.CultureInfo.InvariantCulture);
        }

        static void Press(string name)
        {
            UnityEngine.InputSystem.InputAction.StandInActuate(name);
            UnityEngine.InputSystem.InputAction.StandInRelease(name);
        }

        // call Type.Method [ARG...]: the words are parsed by the parameter types (string, int, bool, enum; a missing optional
        // one takes its default); a single parameter of a class is built by the constructor that takes the words. A result is printed.
        static void Call(string what)
        {
            string[] words = what.Split(' ', StringSplitOptions.RemoveEmptyEntries), args = words.Skip(1).ToArray();
            int dot = words[0].LastIndexOf('.');
            var type = StandInAssets.FindType(words[0].Substring(0, dot));
            var found = type?.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).Where(m => m.Name == words[0].Substring(dot + 1))
                .Select(m => (m, values: Values(m.GetParameters(), args))).FirstOrDefault(x => x.values != null);
            var method = found?.m;
            if (method == null) { Console.WriteLine("! no method " + what); return; }
            object target = null;
            if (!method.IsStatic)
            {
                const BindingFlags s = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
                target = new[] { "Instance", "s_Instance", "instance" }.Select(n => type.GetProperty(n, s)?.GetValue(null) ?? type.GetField(n, s)?.GetValue(null))
                    .FirstOrDefault(o => o != null) ?? (typeof(Object).IsAssignableFrom(type) ? Object.FindObjectOfType(type) : null);
                if (target == null || target is Object u && !u) { Console.WriteLine("! no instance of " + type.Name); return; }
            }
            object result = method.Invoke(target, found.Value.values);
            if (method.ReturnType != typeof(void)) Console.WriteLine("= " + result);
        }

        static object[] Values(ParameterInfo[] ps, string[] words)
        {
            if (ps.Length > 0 && ps[^1].ParameterType == typeof(Dictionary<string, object>) && words.Length >= ps.Length - 1)
            {
                var message = Message(words.Skip(ps.Length - 1));
                return message == null ? null : Values(ps[..^1], words.Take(ps.Length - 1).ToArray())?.Append(message).ToArray();
            }
            Type one = ps.Length == 1 ? ps[0].ParameterType : null;
            if (one != null && one.IsClass && one != typeof(string) && words.Length > 0)
                return one.GetConstructors().Select(c => Values(c.GetParameters(), words)).Where(v => v != null)
                    .Select(v => new[] { Activator.CreateInstance(one, v) }).FirstOrDefault();
            if (words.Length > ps.Length || ps.Skip(words.Length).Any(p => !p.HasDefaultValue)) return null;
            try
            {
                return ps.Select((p, i) => i >= words.Length ? p.DefaultValue : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, words[i], true)
                    : Convert.ChangeType(words[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException) { return null; }
        }

        // A network message's values as KEY=VALUE words: "text" (or a word that is no number), true/false, an int, a float
        // (with a point), (x,y,z) a Vector3, (x,y,z,w) a Quaternion.
        static Dictionary<string, object> Message(IEnumerable<string> words)
        {
            var message = new Dictionary<string, object>();
            foreach (string word in words)
            {
                int eq = word.IndexOf('=');
                if (eq <= 0) return null;
                string v = word.Substring(eq + 1);
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                float[] xs = v.StartsWith("(") ? v.Trim('(', ')').Split(',').Select(x => float.Parse(x, inv)).ToArray() : null;
                message[word.Substring(0, eq)] = v.StartsWith("\"") ? v.Trim('"') : v == "true" || v == "false" ? v == "true"
                    : int.TryParse(v, NumberStyles.Integer, inv, out int i) ? i : float.TryParse(v, NumberStyles.Float, inv, out float f) ? f
                    : xs?.Length == 3 ? new Vector3(xs[0], xs[1], xs[2]) : xs?.Length == 4 ? new Quaternion(xs[0], xs[1], xs[2], xs[3]) : (object)v;
            }
            return message;
        }
    }
}
