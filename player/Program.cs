// The start: does the Unity player's part. It loads the first scene, runs frames and reads typed
// commands from standard input that stand for the player's touches (see README, "Playing").
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// The scene Start loads when there is no --scene argument and the game is not online.
    /// </summary>
    public const string FIRST_SCENE = "Lobby";
    /// <summary>
    /// Every simulated frame advances the game by 1/30 s, so "frames 30" moves it on by about one
    /// second.
    /// </summary>
    public const float FRAME_TIME = 1f / 30f;

    public static int Main(string[] args)
    {
        // The default save folder is under the user's profile; --save replaces it.
        string save = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".selrovan");
        string scene = FIRST_SCENE;
        bool online = args.Contains("--online");
        // --online takes no value, so it is removed before the others are read as name/value
        // pairs: "--online --scene Map" becomes "--scene Map".
        args = args.Where(arg => arg != "--online").ToArray();
        // An unknown name still uses up the argument after it, and a name left without a value is
        // ignored.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--save") save = args[i + 1];
            else if (args[i] == "--scene") scene = args[i + 1];
        }
        Start(save, scene, online);
        string line;
        // The loop ends on the quit command or at the end of standard input.
        while (!EngineHost.QuitRequested && (line = Console.In.ReadLine()) != null)
        {
            Console.Out.Write(Execute(line));
            // Flushing after each command lets a process driving the player read every reply as
            // soon as it is written.
            Console.Out.Flush();
        }
        // the application's end ends the threads the game started (the connection's service loop), as the Unity player's does
        Environment.Exit(0);
        return 0;
    }

    public static void Start(string saveFolder, string scene, bool online = false)
    {
        // Reset runs before the host's paths and builder are set, so it cannot clear them.
        EngineHost.Reset();
        EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        EngineHost.PersistentDataPath = saveFolder;
        EngineHost.SceneBuilder = SceneBuilder.Build;
        if (online)
        {
            // Online play talks to a GameServer created in this process. The game starts at
            // ConnectionScene whatever --scene said, and the default server address is stored.
            PhotonPeer.Server = new GameServer();
            PlayerPrefs.SetString(ConnectionLogic.SERVER_ADDRESS_KEY, ConnectionLogic.DEFAULT_SERVER_ADDRESS);
            scene = "ConnectionScene";
        }
        else
        {
            // Offline play overwrites any server address stored earlier.
            PlayerPrefs.SetString(ConnectionLogic.SERVER_ADDRESS_KEY, "");
        }
        Application.LoadLevel(scene);
        // Two frames run so the loaded scene gets its first updates before the first command is
        // read.
        RunFrames(2);
    }

    public static void RunFrames(int count)
    {
        // Stops early once a quit has been requested.
        for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
        {
            EngineHost.RunFrame(FRAME_TIME);
        }
    }

    public static string Execute(string line)
    {
        // The line is split into at most three words: the command, its first argument and the rest
        // of the line, so typed text keeps its inner spaces. Every non-empty reply ends with a
        // newline; success returns "".
        string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string arg1 = words.Length > 1 ? words[1] : null;
        string rest = words.Length > 2 ? words[2] : null;
        switch (words[0])
        {
            case "frames":
                // A count that is not an integer makes int.Parse throw.
                RunFrames(arg1 == null ? 1 : int.Parse(arg1));
                return "";
            case "labels":
                return Labels();
            case "send":
            case "click":
            {
                // a click may name which of several (a hand's cards): the n-th active one, in the order the scene made them
                GameObject target = words[0] == "click" && rest != null
                    ? EngineHost.SceneObjects().Where(go => go != null && go.activeInHierarchy && Holds(go, arg1)).ElementAtOrDefault(int.Parse(rest))
                    : Find(arg1);
                // "click Card 2" picks the third active object whose name or component type is
                // Card, in scene order. An index past the end leaves target null. Without an
                // index, Find is used, which prefers a component-type match.
                if (target == null) return "no active object holds " + arg1 + "\n";
                if (words[0] == "click")
                {
                    // a placed button is tapped on the button its reference created, which holds the collider
                    ButtonReference placed = rest == null ? target.GetComponent<ButtonReference>() : null;
                    // Only a click without an index follows a ButtonReference to the button it
                    // created.
                    if (placed != null && placed.instance != null) target = placed.instance.gameObject;
                    // a tap as NGUI gives it: pressed, released, then clicked
                    UICamera.Notify(target, "OnPress", true);
                    UICamera.Notify(target, "OnPress", false);
                    UICamera.Notify(target, "OnClick", null);
                }
                else if (rest == null) return "usage: send <component> <method> [argument]\n";
                else
                {
                    // The split keeps at most two parts, so an argument may contain spaces. With
                    // an argument, SendMessage requires a receiver, and Argument converts the text
                    // to the handler's parameter type.
                    string[] call = rest.Split(new[] { ' ' }, 2);
                    if (call.Length > 1) target.SendMessage(call[0], Argument(target, call[0], call[1]), SendMessageOptions.RequireReceiver);
                    else target.SendMessage(call[0]);
                }
                // One frame runs so the tap or message takes effect before the next command.
                RunFrames(1);
                return "";
            }
            case "type":
            {
                GameObject target = Find(arg1);
                // The UIInput may sit on the found object or any of its children. A missing text
                // sets an empty value, and no frame is run.
                UIInput input = target == null ? null : target.GetComponentInChildren<UIInput>();
                if (input == null) return "no input on " + arg1 + "\n";
                input.value = rest ?? "";
                return "";
            }
            case "tap":
            {
                // "tap 3 4" looks for the object named Cell_3_4 and taps its screen position as
                // seen by the main camera, then runs three frames.
                GameObject cell = Find("Cell_" + arg1 + "_" + rest);
                if (cell == null || Camera.main == null) return "no cell " + arg1 + " " + rest + "\n";
                EngineHost.Tap(Camera.main.WorldToScreenPoint(cell.transform.position));
                RunFrames(3);
                return "";
            }
            case "key":
                KeyCode key;
                // The name must be a KeyCode member, for example "key Escape".
                if (!Enum.TryParse(arg1, out key)) return "usage: key <KeyCode>\n";
                EngineHost.PressKey(key);
                RunFrames(1);
                return "";
            case "load":
                Application.LoadLevel(arg1);
                RunFrames(2);
                return "";
            case "scene":
                return Application.loadedLevelName + "\n";
            case "answer":
            {
                MobileNativePopup dialog = MobileNativePopup.LastOpened;
                // Button names with spaces are joined back together: "answer Not now" looks for
                // "Not now".
                string button = rest == null ? arg1 : arg1 + " " + rest;
                // Buttons and Results are read as parallel arrays, matched by position.
                int index = dialog == null ? -1 : Array.IndexOf(dialog.Buttons, button);
                if (index < 0) return "no native dialog shows " + button + "\n";
                dialog.Answer(dialog.Results[index]);
                RunFrames(1);
                return "";
            }
            case "quit":
                Application.Quit();
                // Setting QuitRequested stops both RunFrames and the input loop in Main.
                EngineHost.QuitRequested = true;
                return "";
            default:
                return "commands: frames [n] | labels | click <component> [n] | send <component> <method> [argument] | type <component> <text> | tap <cell i> <cell j> | key <KeyCode> | load <scene> | scene | answer <button> | quit\n";
        }
    }

    /// <summary>
    /// Uses the first MonoBehaviour on the target that has an instance method of that name with
    /// exactly one parameter, public or not. The text becomes a GameObject through Find, an enum
    /// through Enum.Parse, or another non-string type through Convert.ChangeType ("3" for an int
    /// gives 3). With no such method, the raw text is passed.
    /// </summary>
    private static object Argument(GameObject target, string method, string text)
    {
        foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
        {
            MethodInfo handler = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == 1);
            if (handler == null) continue;
            Type type = handler.GetParameters()[0].ParameterType;
            if (type == typeof(GameObject)) return Find(text);
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type != typeof(string) && type != typeof(object)) return Convert.ChangeType(text, type);
            return text;
        }
        return text;
    }

    /// <summary>
    /// Objects are ordered active first, keeping scene order within each group. Every object is
    /// checked for a component type named name before any object name is compared, so even an
    /// inactive object holding a component Foo wins over an active object named Foo.
    /// </summary>
    public static GameObject Find(string name)
    {
        if (name == null) return null;
        var objects = EngineHost.SceneObjects().Where(go => go != null).OrderBy(go => go.activeInHierarchy ? 0 : 1).ToList();
        foreach (GameObject go in objects)
        {
            if (go.GetComponents<Component>().Any(c => c != null && c.GetType().Name == name)) return go;
        }
        return objects.FirstOrDefault(go => go.name == name);
    }

    /// <summary>
    /// Matches on object name or component type name, with no preference between them.
    /// </summary>
    private static bool Holds(GameObject go, string name)
    {
        return go.name == name || go.GetComponents<Component>().Any(c => c != null && c.GetType().Name == name);
    }

    /// <summary>
    /// Writes one "object: text" line for each enabled, non-empty UILabel on an active object, then
    /// a line for each gift box letter, and finally one line for the last opened native dialog: its
    /// type name, title and message, then its buttons in brackets.
    /// </summary>
    public static string Labels()
    {
        var text = new System.Text.StringBuilder();
        foreach (GameObject go in EngineHost.SceneObjects())
        {
            if (go == null || !go.activeInHierarchy) continue;
            foreach (UILabel label in go.GetComponents<UILabel>())
            {
                if (label.enabled && !string.IsNullOrEmpty(label.text)) text.Append(go.name).Append(": ").Append(label.text).Append('\n');
            }
            // a gift box's wheel shows its letter as a sprite, once the server's code has set one
            foreach (GiftBoxButton wheel in go.GetComponents<GiftBoxButton>())
            {
                UISprite icon = wheel.GetComponentInChildren<UISprite>();
                if (icon != null && !string.IsNullOrEmpty(icon.spriteName)) text.Append(go.name).Append(": ").Append(wheel.GetCharCode()).Append('\n');
            }
        }
        MobileNativePopup dialog = MobileNativePopup.LastOpened;
        if (dialog != null)
        {
            text.Append(dialog.GetType().Name).Append(": ").Append(string.Join(" ", new[] { dialog.Title, dialog.Message }.Where(t => t != null)
                .Concat(dialog.Buttons.Select(b => "[" + b + "]")))).Append('\n');
        }
        return text.ToString();
    }
}
