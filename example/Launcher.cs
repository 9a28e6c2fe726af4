// The start: does the engine's part for the game. It builds the launch scene the way the engine
// would load it, runs frames at the engine stand-in's fixed step, and carries out typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace Example
{
    /// <summary>
    /// Plays the engine's part from text. Boot builds the scene objects, Frames and Wait tick the
    /// engine, and Run turns one typed line into a click, slide, joystick hold, wait or screen
    /// dump. UI elements are named by paths such as "Form/Panel/Button#2". Screen prints exactly
    /// these paths, so its output can be pasted back into click and slide.
    /// </summary>
    public class Launcher
    {
        /// <summary>
        /// Receives the echoed commands, the error messages and the screen text.
        /// </summary>
        private readonly TextWriter _output;
        /// <summary>
        /// Kept because the loading screen is not a UIForm, so OpenForms never lists it and Screen
        /// has to describe it on its own.
        /// </summary>
        private GameObject _loading;

        public Launcher(TextWriter output)
        {
            _output = output;
        }

        /// <summary>
        /// Builds the launch scene: the framework object with its components, the game's entry,
        /// the ad manager, the loading screen and the UI camera.
        /// </summary>
        public void Boot()
        {
            Engine.Reset();
            GameObject framework = new GameObject("GameFramework");
            framework.AddComponent<BaseComponent>();
            framework.AddComponent<ConfigComponent>();
            framework.AddComponent<DataNodeComponent>();
            framework.AddComponent<DataTableComponent>();
            framework.AddComponent<DebuggerComponent>();
            framework.AddComponent<DownloadComponent>();
            framework.AddComponent<EntityComponent>();
            framework.AddComponent<EventComponent>();
            framework.AddComponent<FileSystemComponent>();
            framework.AddComponent<FsmComponent>();
            framework.AddComponent<LocalizationComponent>();
            framework.AddComponent<ObjectPoolComponent>();
            framework.AddComponent<ResourceComponent>();
            framework.AddComponent<SceneComponent>();
            framework.AddComponent<SettingComponent>();
            framework.AddComponent<SoundComponent>();
            framework.AddComponent<WebRequestComponent>();
            framework.AddComponent<ResourceUpdateComponent>();
            UIComponent ui = framework.AddComponent<UIComponent>();
            // Depths 0 to 3: OpenForms sorts groups by these, so Screen prints Top forms last and
            // Find searches them first.
            ui.AddUIGroup(TelroDor.Constant.UIGroupNames.LowGroup, 0);
            ui.AddUIGroup(TelroDor.Constant.UIGroupNames.DefaultGroup, 1);
            ui.AddUIGroup(TelroDor.Constant.UIGroupNames.TipGroup, 2);
            ui.AddUIGroup(TelroDor.Constant.UIGroupNames.TopGroup, 3);

            new GameObject("GameEntry").AddComponent<TelroDor.GameEntry>();
            new GameObject("AdManager").AddComponent<MelneTec.AdManager>();

            GameObject loading = _loading = new GameObject("UILoading");
            // The slider and the text are plain children here, so Screen reports them as
            // UILoading/Slider and UILoading/Text.
            TelroDor.UILoading uiLoading = loading.AddComponent<TelroDor.UILoading>();
            GameObject slider = new GameObject("Slider");
            slider.transform.SetParent(loading.transform);
            uiLoading.TheSlider = slider.AddComponent<Slider>();
            GameObject text = new GameObject("Text");
            text.transform.SetParent(loading.transform);
            uiLoading.TheText = text.AddComponent<Text>();

            new GameObject("UICamera").AddComponent<Camera>();

            // The procedures start last, once the entry above has found the components.
            ProcedureComponent procedure = framework.AddComponent<ProcedureComponent>();
            // Type names are given as strings; ProcedurePreload is entered first and changes to
            // ProcedureMain once its loads finish.
            procedure.AvailableProcedureTypeNames = new[] { "TelroDor.ProcedurePreload", "TelroDor.ProcedureMain" };
            procedure.EntranceProcedureTypeName = "TelroDor.ProcedurePreload";
        }

        /// <summary>
        /// Carries out one typed command; returns false on quit.
        /// </summary>
        public bool Run(string line)
        {
            // " # ..." starts a note; "name#2" in a path is not one.
            int note = line.IndexOf(" #", StringComparison.Ordinal);
            // Example: "click Main/Start # go" becomes "click Main/Start ", while "click
            // Main/Item#2" is kept whole because no space comes before its '#'.
            line = note >= 0 ? line.Substring(0, note) : line;
            // At most two words: the command, and the rest of the line as one argument that may
            // itself hold spaces, as slide's PATH VALUE does.
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines that begin with '#' are skipped without an echo and keep the
            // loop going.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }
            _output.WriteLine("> " + line.Trim());
            switch (words[0])
            {
                case "screen":
                    _output.Write(Screen());
                    break;
                case "click":
                    // A missing path becomes the empty string and is searched like any other. One
                    // frame then ticks whether or not a button was found, so the click's effects
                    // show before the next command.
                    Click(words.Length > 1 ? words[1] : "");
                    Frames(1);
                    break;
                case "slide":
                    // Splits the rest into path and value; with fewer than two parts nothing
                    // happens and no message is printed.
                    string[] pathValue = words.Length > 1 ? words[1].Split(' ') : new string[0];
                    if (pathValue.Length > 1)
                    {
                        Slide(pathValue[0], ParseFloat(pathValue[1]));
                    }
                    break;
                case "stick":
                    string[] xy = words.Length > 1 ? words[1].Split(' ') : new string[0];
                    // Anything short of two numbers releases the stick by passing zero.
                    Stick(xy.Length > 1 ? new Vector2(ParseFloat(xy[0]), ParseFloat(xy[1])) : Vector2.zero);
                    break;
                case "wait":
                    Wait(words.Length > 1 ? ParseFloat(words[1]) : 1f);
                    break;
                case "quit":
                    return false;
                default:
                    _output.WriteLine("unknown command: " + words[0] + " (screen, click PATH, slide PATH VALUE, stick X Y, wait SECONDS, quit)");
                    break;
            }
            return true;
        }

        private static float ParseFloat(string s)
        {
            // Invariant culture makes "0.5" parse the same under every locale; text that is not a
            // number makes float.Parse throw a FormatException out of Run.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Tick();
            }
        }

        public void Wait(float seconds)
        {
            // Seconds are turned into a whole number of Engine.Step ticks, at least one. Example
            // with a step of 0.02: wait 0.5 gives 25 ticks, and wait 0.001 rounds to 0 and is
            // raised to 1.
            Frames(Mathf.Max(1, Mathf.RoundToInt(seconds / Engine.Step)));
        }

        /// <summary>
        /// Holds the joystick of the open main form in a direction; zero lets go.
        /// </summary>
        public void Stick(Vector2 direction)
        {
            // anyKey reads as held while the direction is non-zero and is cleared by a zero
            // direction.
            Input.anyKey = direction != Vector2.zero;
            // Every VariableJoystick in the scene receives the same direction, not only the one on
            // the main form.
            foreach (VariableJoystick joystick in UnityEngine.Object.FindObjectsOfType<VariableJoystick>())
            {
                joystick.Direction = direction;
            }
        }

        /// <summary>
        /// Invokes the active button at PATH, searched from the topmost open form down.
        /// </summary>
        public bool Click(string path)
        {
            Button button = Find<Button>(path);
            if (button == null)
            {
                return false;
            }
            // Runs the button's listeners directly; no pointer event is sent.
            button.onClick.Invoke();
            return true;
        }

        /// <summary>
        /// Drags the active slider at PATH to a value, as a finger on the screen would.
        /// </summary>
        public bool Slide(string path, float value)
        {
            Slider slider = Find<Slider>(path);
            if (slider == null)
            {
                return false;
            }
            // Setting Slider.value clamps it to the slider's range and raises onValueChanged when
            // the value changes, as a drag would.
            slider.value = value;
            return true;
        }

        private T Find<T>(string path) where T : Component
        {
            // Searched from the topmost group down. The first form whose tree contains the path
            // decides: if that node is inactive or lacks a T, the search stops with a message
            // instead of trying lower forms.
            foreach (UIForm form in OpenForms().Reverse())
            {
                Transform node = FindPath(form.transform, path);
                if (node == null)
                {
                    continue;
                }
                T component;
                if (!node.gameObject.activeInHierarchy || !node.TryGetComponent(out component))
                {
                    _output.WriteLine("not active or not a " + typeof(T).Name + ": " + path);
                    return null;
                }
                return component;
            }
            _output.WriteLine("not on screen: " + path);
            return null;
        }

        private static Transform FindPath(Transform formRoot, string path)
        {
            // The first part must equal the form's name without "(Clone)"; a path for another form
            // returns null, so Find moves on.
            string[] parts = path.Split('/');
            if (parts.Length == 0 || parts[0] != FormName(formRoot))
            {
                return null;
            }
            Transform node = formRoot;
            for (int i = 1; i < parts.Length && node != null; i++)
            {
                string name = parts[i];
                int wanted = 1;
                // A '#n' suffix picks the nth child of that name, counted from 1: "Item#3" takes
                // the third child named Item. A name that starts with '#' is matched whole, and a
                // suffix that is not a number makes int.Parse throw.
                int hash = name.LastIndexOf('#');
                if (hash > 0)
                {
                    wanted = int.Parse(name.Substring(hash + 1));
                    name = name.Substring(0, hash);
                }
                Transform found = null;
                for (int c = 0; c < node.childCount && found == null; c++)
                {
                    Transform child = node.GetChild(c);
                    if (child.name == name && --wanted == 0)
                    {
                        found = child;
                    }
                }
                // A part with no match leaves node null, which ends the loop and makes the whole
                // path fail.
                node = found;
            }
            return node;
        }

        private static string FormName(Transform formRoot)
        {
            // Instantiated forms carry "(Clone)" in their names; removing it lets paths use the
            // plain form name.
            return formRoot.name.Replace("(Clone)", "");
        }

        private static IEnumerable<UIForm> OpenForms()
        {
            // Null until the framework component exists, and then no form counts as open.
            UIComponent ui = UnityGameFramework.Runtime.GameEntry.GetComponent<UIComponent>();
            if (ui == null)
            {
                return new UIForm[0];
            }
            // Groups run from lowest to highest depth, and each group's forms keep the order the
            // group returns them in; null and inactive forms are dropped. The query is lazy, so
            // each caller sees the forms open when it enumerates.
            return ui.GetAllUIGroups().OrderBy(g => g.Depth).SelectMany(g => g.GetAllUIForms())
                .Where(f => f != null && f.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// The screen as text: each open form with its active texts, sliders and buttons, the
        /// loading screen while it shows, the hero, the monster count and what sound plays.
        /// </summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            if (_loading != null && _loading.activeInHierarchy)
            {
                Describe(_loading.transform, "UILoading", sb);
            }
            foreach (UIForm form in OpenForms())
            {
                sb.AppendLine("[" + FormName(form.transform) + "]");
                Describe(form.transform, FormName(form.transform), sb);
            }
            // The hero and monster lines appear only while ProcedureMain is current and its player
            // has a root transform.
            TelroDor.ProcedureMain main = TelroDor.GameEntry.Procedure != null
                ? TelroDor.GameEntry.Procedure.CurrentProcedure as TelroDor.ProcedureMain : null;
            TelroDor.Scene scene = main != null ? main.GetGame().GetScene() : null;
            TelroDor.Player player = scene != null ? scene.GetPlayer() : null;
            if (player != null && player.GetRoot() != null)
            {
                Vector3 p = player.GetRoot().position;
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "hero: hp {0:0.#}/{1:0.#} level {2} at ({3:0.00}, {4:0.00})", player.CurHp,
                    player.GetAttributeFieldValue("MaxHp"), TelroDor.NowGameData.Instance.Level, p.x, p.y));
                // FindGameObjectsWithTag returns only active objects, so hidden monsters are not
                // counted.
                sb.AppendLine("monsters: " + GameObject.FindGameObjectsWithTag("Monster").Length);
            }
            SoundComponent sound = UnityGameFramework.Runtime.GameEntry.GetComponent<SoundComponent>();
            if (sound != null)
            {
                // Printed whenever the sound component exists, as "sound: " with nothing after it
                // when no sound plays.
                sb.AppendLine("sound: " + string.Join(", ", sound.GetPlayingSoundAssetNames()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one line for each non-empty text, TextMeshPro text, slider and button on the
        /// node, then recurses into the active children.
        /// </summary>
        private static void Describe(Transform node, string path, StringBuilder sb)
        {
            Text text;
            TextMeshProUGUI tmp;
            Slider slider;
            Button button;
            if (node.TryGetComponent(out text) && !string.IsNullOrEmpty(text.text))
            {
                sb.AppendLine("  " + path + " = \"" + text.text + "\"");
            }
            if (node.TryGetComponent(out tmp) && !string.IsNullOrEmpty(tmp.text))
            {
                sb.AppendLine("  " + path + " = \"" + tmp.text + "\"");
            }
            if (node.TryGetComponent(out slider))
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} slider {1:0.##}", path, slider.value));
            }
            if (node.TryGetComponent(out button))
            {
                sb.AppendLine("  " + path + " [button]");
            }
            // Counts every child by name, active or not, so the '#n' suffix matches the way
            // FindPath counts. Example: children A, A (inactive), A are printed as A and A#3.
            Dictionary<string, int> seen = new Dictionary<string, int>();
            for (int i = 0; i < node.childCount; i++)
            {
                Transform child = node.GetChild(i);
                int n;
                seen.TryGetValue(child.name, out n);
                seen[child.name] = ++n;
                // Inactive children and their whole subtrees are left out.
                if (child.gameObject.activeSelf)
                {
                    Describe(child, path + "/" + child.name + (n > 1 ? "#" + n : ""), sb);
                }
            }
        }
    }
}
