/*
 * Runs the game from text commands on standard input. StartGame starts the local game server,
 * points the protocol's config and connection-check paths at it, registers the scenes, then steps
 * frames until the scene named "Start" is active. Main reads one command per line and sends it to
 * Click, Press, Type, Screen or the frame stepper; each command reports on a "> " line. Click
 * tries its target three ways in turn: a dropdown option, then a button or toggle, then a public
 * method on an active component. Named resolves a NAME@N target to one particular object among
 * same-named clones.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    // The start: registers the scenes, loads the first one, runs the frame loop and reads the user's input from standard input.
    public static class Launch
    {
        public static int Main(string[] args)
        {
            StartGame();
            Console.WriteLine("> ready: scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            string line;
            // The loop stops when the engine's quit flag is set or standard input ends, since
            // ReadLine returns null at end of stream.
            while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
            {
                // The split keeps at most three words, so the third keeps its inner spaces: "type
                // nameField John Smith" types "John Smith". Repeated spaces produce no empty
                // words.
                string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with "#" are skipped as comments.
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                try
                {
                    switch (words[0])
                    {
                        case "click": Click(words.Skip(1).ToArray()); break;
                        case "frames": Engine.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1); break;
                        case "type": Type(words[1], words.Length > 2 ? words[2] : ""); break;
                        case "press": Press(words[1], true); break;
                        case "release": Press(words[1], false); break;
                        // Only the x axis of the acceleration is set. The invariant culture makes
                        // "0.5" parse the same under every locale.
                        case "tilt": Input.acceleration = new Vector3(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), 0f, 0f); break;
                        // One frame runs after the key press so that the frame loop sees it.
                        case "key": Engine.PressKey(words.Length > 1 ? words[1] : ""); Engine.Frame(); break;
                        // The argument is in seconds of real time, followed by a single frame.
                        case "wait": System.Threading.Thread.Sleep(int.Parse(words[1]) * 1000); Engine.Frame(); break;
                        case "screen": Screen(); break;
                        case "quit": Application.Quit(); break;
                        default: Console.WriteLine("> unknown command: " + words[0]); break;
                    }
                }
                catch (Exception e)
                {
                    // The inner exception is preferred because MethodInfo.Invoke wraps the called
                    // method's exception in a TargetInvocationException. A missing word or a bad
                    // number also lands here, and the loop continues.
                    Console.WriteLine("> " + (e.InnerException ?? e));
                }
            }
            Application.Quit();
            GameServer.Server.Stop();
            return 0;
        }

        // What the player does at launch: the server is reached, the first scene loads and hands on to "Start".
        public static void StartGame()
        {
            // The game's server: its stand-in on this machine, where the config hosts and the connection check point.
            string server = GameServer.Server.Start();
            SocialProtocol.Protocol.CONFIG_PATHES = new[] { server };
            SocialProtocol.Protocol.CHECK_CONNECTION_PATH = server + "/";

            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("> loaded scene " + scene.name);
            Engine.LoadFirstScene(Scenes.First);
            // At most 300 frames are spent waiting for "Start". If the scene has not loaded by
            // then, startup carries on anyway.
            for (int i = 0; i < 300 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Start"; i++)
                Engine.Frame();
            Engine.RunFrames(2);
        }

        public static void Click(params string[] words)
        {
            if (words.Length == 0) { Console.WriteLine("> click what?"); return; }
            string target = words[0];
            // The dropdown form needs a second word, and it matches the plain name only, without
            // NAME@N.
            Dropdown dropdown = words.Length > 1 ? Engine.ActiveObjects().Where(g => g.name == target).Select(g => g.GetComponent<Dropdown>()).FirstOrDefault(d => d != null) : null;
            if (dropdown != null)
            {
                // An option matches on its exact text, or on text that begins with the word and a
                // space: "Medium" picks "Medium (2)".
                dropdown.value = dropdown.options.FindIndex(o => o.text == words[1] || o.text.StartsWith(words[1] + " "));
                Console.WriteLine("> picked " + target + " " + dropdown.options[dropdown.value].text);
                return;
            }
            Func<GameObject, bool> isTarget = Named(target);
            GameObject go = Engine.ActiveObjects().FirstOrDefault(g => isTarget(g) && (g.GetComponent<Button>() != null || g.GetComponent<Toggle>() != null));
            if (go != null)
            {
                // When one object carries both a Button and a Toggle, the Button takes the click.
                var handler = (IPointerClickHandler)go.GetComponent<Button>() ?? go.GetComponent<Toggle>();
                handler.OnPointerClick(new PointerEventData(EventSystem.current));
                Console.WriteLine("> clicked " + target);
                return;
            }
            // The last form is "Type.Method". The condition dot > 0 keeps a leading dot from being
            // read as an empty type name.
            int dot = target.LastIndexOf('.');
            if (dot > 0)
            {
                string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
                // Only active and enabled components count, matched by their short or full type
                // name.
                var components = Engine.ActiveObjects().SelectMany(g => g.GetComponents<MonoBehaviour>())
                    .Where(c => c.isActiveAndEnabled && (c.GetType().Name == typeName || c.GetType().FullName == typeName));
                // a parameterless method's argument names the object that carries the component (one of many cards)
                Func<GameObject, bool> isNamed = words.Length > 1 ? Named(words[1]) : null;
                MonoBehaviour named = words.Length > 1 ? components.FirstOrDefault(c => isNamed(c.gameObject)) : null;
                MonoBehaviour component = named ?? components.FirstOrDefault();
                // When the second word named the carrying object, it is dropped, so the method is
                // looked up with no parameters. For example, "click Card.Select item@2" calls
                // Select() on the second "item". Otherwise the second word becomes the single
                // argument.
                if (named != null) words = words.Take(1).ToArray();
                MethodInfo method = component?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (words.Length > 1 ? 1 : 0));
                if (method != null)
                {
                    object[] arguments = words.Length > 1 ? new[] { Convert(words[1], method.GetParameters()[0].ParameterType) } : null;
                    method.Invoke(component, arguments);
                    Console.WriteLine("> called " + target);
                    return;
                }
            }
            Console.WriteLine("> nothing to click: " + target);
        }

        // A finger down (or up) on the active control named NAME, through its pointer handlers; a control is held until released.
        public static void Press(string target, bool down)
        {
            // Press matches the exact name only, and it needs an object with a pointer-down
            // handler, even when releasing.
            GameObject go = Engine.ActiveObjects().FirstOrDefault(g => g.name == target && g.GetComponent<IPointerDownHandler>() != null);
            if (go == null) { Console.WriteLine("> nothing to press: " + target); return; }
            var data = new PointerEventData(EventSystem.current);
            // Every handler on the object receives the same event data.
            if (down) foreach (var handler in go.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(data);
            else foreach (var handler in go.GetComponents<IPointerUpHandler>()) handler.OnPointerUp(data);
            Console.WriteLine((down ? "> pressed " : "> released ") + target);
        }

        // NAME@N: the N-th active object of that name (the clones of one template share a name), in the order `screen` lists them.
        static Func<GameObject, bool> Named(string name)
        {
            int at = name.LastIndexOf('@');
            // N counts from 1. If the suffix is not a number, the whole string is treated as a
            // plain name.
            if (at < 0 || !int.TryParse(name.Substring(at + 1), out int n)) return g => g.name == name;
            // The N-th object is fixed once, when Named is called, and is not looked up again on
            // each test.
            GameObject nth = Engine.ActiveObjects().Where(g => g.name == name.Substring(0, at)).ElementAtOrDefault(n - 1);
            return g => g == nth;
        }

        // Text typed into the active input field on the GameObject named NAME.
        public static void Type(string target, string text)
        {
            GameObject go = Engine.ActiveObjects().FirstOrDefault(g => g.name == target && (g.GetComponent<InputField>() != null || g.GetComponent<TMPro.TMP_InputField>() != null));
            if (go == null) { Console.WriteLine("> nothing to type in: " + target); return; }
            // A legacy InputField takes precedence over a TMP_InputField on the same object.
            if (go.GetComponent<InputField>() != null) go.GetComponent<InputField>().text = text;
            else go.GetComponent<TMPro.TMP_InputField>().text = text;
            Console.WriteLine("> typed " + target);
        }

        static object Convert(string text, Type type)
        {
            // Enum names parse case-insensitively. Any other type goes through ChangeType with the
            // invariant culture, so "1.5" becomes a float.
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        // The renderer's stand-in: the active screens (and the loading screen), and each active text with its path.
        static void Screen()
        {
            Console.WriteLine("> scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            foreach (GameObject go in Engine.ActiveObjects())
            {
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled && IsScreen(mb.GetType())) Console.WriteLine("> screen " + mb.GetType().Name + " " + Path(go.transform));
                Text text = go.GetComponent<Text>();
                if (text != null && text.isActiveAndEnabled) Console.WriteLine("> text " + Path(go.transform) + ": " + text.text);
                TMPro.TMP_Text tmp = go.GetComponent<TMPro.TMP_Text>();
                if (tmp != null && tmp.isActiveAndEnabled) Console.WriteLine("> text " + Path(go.transform) + ": " + tmp.text);
            }
        }

        static bool IsScreen(Type type)
        {
            // A type counts as a screen if it, or any of its base classes, is named BaseContext or
            // LoadingScreen.
            for (Type t = type; t != null; t = t.BaseType) if (t.Name == "BaseContext" || t.Name == "LoadingScreen") return true;
            return false;
        }

        /// <summary>
        /// The path is built recursively from the root down, for example "Canvas/Panel/Title".
        /// </summary>
        static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }
    }
}
