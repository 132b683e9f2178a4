// The start (../shared/DESIGN.md, "The start"): the Unity player's part for the program and no more. It sets the stand-in's
// settings, creates the main scene's root objects from Assets/Scenes/Main.prefab.json (each child there is one root object,
// carrying the values the scene holds), runs the player loop and, as the player's screen and input, reads commands:
//   frames N              run N frames (1/60 s each)
//   ui                    print the active UI: panels, labels, [n] buttons, toggles, input fields, dropdowns
//   click X               click the button or toggle labelled X (or named X, or listed as #n by ui)
//   type FIELD TEXT       type TEXT into the input field whose placeholder or name is FIELD (or #n)
//   choose OPTION         pick OPTION in the dropdown that offers it
//   call Type.Method      call a method with no arguments on the type's instance, as the code's own callers do
//   quit                  quit the player (OnApplicationQuit)
// The program's log is printed as it comes.
using System;
using System.Collections.Generic;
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
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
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
                case "ui": Console.Write(Ui()); return;
                case "click": Click(rest); return;
                case "type": TypeText(rest); return;
                case "choose": Choose(rest); return;
                case "call": Call(rest); return;
                case "quit": UnityPlayer.Quit(); return;
                default:
                    if (!verb.StartsWith("#")) Console.WriteLine("? frames N | ui | click X | type FIELD TEXT | choose OPTION | call Type.Method | quit");
                    return;
            }
        }

        // ---- the screen ----
        static bool Hidden(GameObject go) => !go.activeInHierarchy || go.GetComponent<CanvasGroup>() is CanvasGroup g && g.alpha < 0.01f;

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

        static void Walk(Transform t, StringBuilder sb, int depth)
        {
            var go = t.gameObject;
            if (Hidden(go)) return;
            string pad = new string(' ', 2 * depth);
            var control = go.GetComponent<Selectable>();
            if (control != null && (control is Button || control is Toggle || control is InputField || control is Dropdown))
            {
                _listed.Add(control);
                string n = pad + "[" + _listed.Count + "] ", off = control.interactable ? "" : " (not interactable)";
                if (control is InputField f) sb.Append(n + "field " + Quote(f.placeholder is Text p ? p.text : go.name) + " = " + Quote(f.text) + off + "\n");
                else if (control is Dropdown d) sb.Append(n + "dropdown " + Quote(d.captionText?.text) + " of " + string.Join(" | ", d.options.Select(o => o.text)) + off + "\n");
                else sb.Append(n + (control is Toggle tg ? "toggle " : "button ") + Label(control) + (control is Toggle on ? on.isOn ? " on" : " off" : "") + off + "\n");
                return;
            }
            if (go.GetComponent<CanvasGroup>() != null && t.parent != null)
            {
                sb.Append(pad + go.name + ":\n");
                depth++;
            }
            if (go.GetComponent<Text>() is Text text && text.enabled && !string.IsNullOrWhiteSpace(text.text))
                sb.Append(new string(' ', 2 * depth) + Quote(text.text) + "\n");
            foreach (Transform child in t) Walk(child, sb, depth);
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
                ?? all.FirstOrDefault(c => string.Equals(c.name, key, StringComparison.OrdinalIgnoreCase));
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

        static void Call(string what)
        {
            int dot = what.LastIndexOf('.');
            var type = StandInAssets.FindType(what.Substring(0, dot));
            var method = type?.GetMethod(what.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method == null) { Console.WriteLine("! no method " + what); return; }
            object target = null;
            if (!method.IsStatic)
            {
                const BindingFlags s = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
                target = new[] { "Instance", "s_Instance", "instance" }.Select(n => type.GetProperty(n, s)?.GetValue(null) ?? type.GetField(n, s)?.GetValue(null))
                    .FirstOrDefault(o => o != null) ?? (typeof(Object).IsAssignableFrom(type) ? Object.FindObjectOfType(type) : null);
                if (target == null || target is Object u && !u) { Console.WriteLine("! no instance of " + type.Name); return; }
            }
            method.Invoke(target, null);
        }
    }
}
