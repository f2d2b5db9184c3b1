// The start: plays Unity's part. Hooks the scene and prefab tables into the engine stand-in, loads the
// first scene, then runs frames as the typed commands on standard input ask (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Every member here reads or drives EngineHost's shared state. Boot hooks the scene tables in
    /// and loads the first scene, and commands are run only after that.
    /// </summary>
    public static class Program
    {
        // Fresh engine state with the game started: what a test calls before driving the game.
        public static void Boot()
        {
            // The builder and loader are set before the reset and the first load, so that load has
            // the scene table to build from.
            EngineHost.SceneBuilder = SceneTable.Build;
            EngineHost.PrefabLoader = SceneTable.LoadPrefab;
            EngineHost.Reset();
            Application.LoadLevel("assetBundleScene");
        }

        public static int Main(string[] args)
        {
            Boot();
            string line;
            // The loop ends on end of input, on a quit the game asked for, or on a command that
            // returns false. The quit check comes first, so no further line is read once the game
            // has quit.
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                // An exception in one command is logged and the loop goes on to the next line. A
                // missing word or a number that won't parse ends only that command.
                try { if (!Run(line)) break; }
                catch (Exception e) { Debug.LogException(e); }
            }
            // The exit code is 0 however the loop ended.
            return 0;
        }

        /// <summary>
        /// Numbers parse with the invariant culture, so "1.5" reads the same in any locale. A bad
        /// number throws, and Main catches it.
        /// </summary>
        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        // Runs one command; false ends the program.
        public static bool Run(string line)
        {
            // Splitting on a null separator array splits on any whitespace, and empty entries are
            // dropped, so "tap  10   20" gives three words.
            string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped and keep the program running.
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            switch (w[0])
            {
                case "frames": EngineHost.Frames(int.Parse(w[1])); break;
                // Each input is followed by frames: 2 after a tap, 12 after a drag or pinch, and 1
                // after typing or a slider. By the next command, the input has run through those
                // frames and LastGui has been redrawn.
                case "tap": EngineHost.Tap(F(w[1]), F(w[2])); EngineHost.Frames(2); break;
                case "press":
                    {
                        // The name is the rest of the line, so it may hold spaces. If several
                        // controls share the name, the last one drawn wins. The tap lands at the
                        // centre of its rect, so a rect at (100,200) of size 80x40 is tapped at
                        // (140,220).
                        string name = Rest(line, 1);
                        GuiRecord r = EngineHost.LastGui.LastOrDefault(g => g.Name == name);
                        if (r == null) { Console.WriteLine("no control named " + name + " was drawn in the last frame"); break; }
                        EngineHost.Tap(r.Rect.center.x, r.Rect.center.y); EngineHost.Frames(2);
                        break;
                    }
                case "touch":
                    {
                        string name = Rest(line, 1);
                        // Active objects are searched by name first, and GameObject.Find is the
                        // fallback.
                        GameObject go = EngineHost.ActiveObjects.FirstOrDefault(g => g.name == name) ?? GameObject.Find(name);
                        if (go == null) { Console.WriteLine("no active game object named " + name); break; }
                        Vector2 p = EngineHost.GuiPointOf(go);
                        EngineHost.Tap(p.x, p.y); EngineHost.Frames(2);
                        break;
                    }
                case "drag": EngineHost.Drag(F(w[1]), F(w[2]), F(w[3]), F(w[4])); EngineHost.Frames(12); break;
                case "pinch": EngineHost.Pinch(F(w[1]), F(w[2]), F(w[3]), F(w[4])); EngineHost.Frames(12); break;
                // The control name is a single word, and the text is everything after it, spaces
                // included.
                case "type": EngineHost.TypeText(w[1], Rest(line, 2)); EngineHost.Frames(1); break;
                case "slider": EngineHost.SetSlider(w[1], F(w[2])); EngineHost.Frames(1); break;
                case "key":
                    {
                        KeyCode k;
                        // Key names match KeyCode names ignoring case, so "space" gives
                        // KeyCode.Space.
                        if (!Enum.TryParse(w[1], true, out k)) { Console.WriteLine("unknown key " + w[1]); break; }
                        EngineHost.PressKey(k); EngineHost.Frames(2);
                        break;
                    }
                case "screen": Console.Write(ScreenText()); break;
                case "objects": Console.Write(ObjectsText()); break;
                case "quit": return false;
                default: Console.WriteLine("unknown command: " + w[0]); break;
            }
            // A command that made the game ask to quit also ends the loop in Main.
            return !EngineHost.QuitRequested;
        }

        // The text after the first n words of a line.
        static string Rest(string line, int n)
        {
            string s = line.Trim();
            // Each pass drops everything up to the next space, along with the spaces after it.
            // With fewer than n words the result is "". For example, Rest("press  Play Game", 1)
            // gives "Play Game".
            for (int i = 0; i < n; i++) { int sp = s.IndexOf(' '); s = sp < 0 ? "" : s.Substring(sp + 1).TrimStart(); }
            return s;
        }

        public static string ScreenText()
        {
            StringBuilder b = new StringBuilder("scene: " + Application.loadedLevelName + "\n");
            // Only these control kinds are listed, and other records in LastGui are skipped.
            string[] kinds = { "Label", "Button", "RepeatButton", "TextField", "Slider", "Toggle" };
            foreach (GuiRecord g in EngineHost.LastGui)
            {
                if (Array.IndexOf(kinds, g.Kind) < 0) continue;
                Rect r = g.Rect;
                // Each line holds the kind padded to 12 and the name (or "-") padded to 28. It
                // then gives the rect rounded to whole numbers and the text with newlines shown as
                // \n. Sliders and toggles also get " = value". The zero tests turn -0 into 0, so
                // it doesn't print as "-0".
                b.AppendFormat(CultureInfo.InvariantCulture, "{0,-12} {1,-28} ({2:0},{3:0} {4:0}x{5:0}) \"{6}\"{7}\n", g.Kind, g.Name ?? "-", r.x == 0 ? 0f : r.x, r.y == 0 ? 0f : r.y, r.width, r.height,
                    (g.Text ?? "").Replace("\n", "\\n"), g.Kind == "Slider" || g.Kind == "Toggle" ? " = " + g.Value.ToString(CultureInfo.InvariantCulture) : "");
            }
            return b.ToString();
        }

        public static string ObjectsText()
        {
            StringBuilder b = new StringBuilder();
            // The roots are active objects with no parent. Tree visits a child only if it is in
            // this set, so an inactive object hides its whole subtree.
            HashSet<GameObject> active = new HashSet<GameObject>(EngineHost.ActiveObjects);
            foreach (GameObject go in active.Where(g => g.transform.parent == null)) Tree(go, 0, b, active);
            return b.ToString();
        }

        static void Tree(GameObject go, int depth, StringBuilder b, HashSet<GameObject> active)
        {
            IEnumerable<string> comps = go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name);
            // Each line has two spaces per depth, then the name, the tag in brackets unless it is
            // "Untagged", and the component type names other than Transform.
            b.Append(new string(' ', depth * 2)).Append(go.name).Append(go.tag != "Untagged" ? " [" + go.tag + "]" : "").Append(": ").Append(string.Join(", ", comps)).Append('\n');
            foreach (Transform t in go.transform) if (active.Contains(t.gameObject)) Tree(t.gameObject, depth + 1, b, active);
        }
    }
}
