/*
 * Runs the game from standard input. A start scene is loaded first, then each line is one command:
 * it prints the scene's state, advances time, feeds a click or key, presses a named button or
 * switches scene. Click, key, press and scene each end with exactly one engine frame. Show reads
 * objects back through Engine.SceneObjects and prints cube click coordinates in the form the click
 * command accepts.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;

// Plays the game from a terminal: opens a scene as the editor's Play does, then reads one command
// a line and passes it on to the engine as frames and input.
Engine.SceneBuilder = Scenes.Build;
// The first argument picks the starting scene, so running with Level3 opens that level; with no
// argument the scene is Landing. Scenes.Build is installed as the builder just above, before this
// first load.
Load(args.Length > 0 ? args[0] : "Landing");
// ReadLine gives null at the end of input, so a piped command file ends the session just as quit
// does.
for (string line; (line = Console.ReadLine()) != null;)
{
    // Only spaces separate words, and empty entries are dropped, so "click  120   80" still yields
    // three words.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // An absent argument becomes an empty string, so "scene" alone reports an unknown scene. Words
    // past the second are ignored except by click.
    string argument = words.Length > 1 ? words[1] : "";
    // The checks below run in order. A command whose number fails to parse falls through to the
    // unknown-command message. Numbers use the invariant culture, so "wait 0.5" means half a
    // second in any locale.
    if (words.Length == 0)
        continue;
    else if (words[0] == "quit")
        break;
    else if (words[0] == "show")
        Show();
    else if (words[0] == "wait" && float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
        Engine.Run(seconds);
    else if (words[0] == "click" && words.Length == 3 && float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
        && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
    {
        Engine.Click(x, y);
        Engine.Frame();
    }
    else if (words[0] == "key" && Enum.TryParse(argument, out KeyCode key) && Enum.IsDefined(key))
    {
        // Enum.TryParse here is case-sensitive and also accepts digits. So "key r" is refused, and
        // a number that names no key is rejected by IsDefined.
        Engine.KeyDown(key);
        Engine.Frame();
    }
    else if (words[0] == "press")
        Press(argument);
    else if (words[0] == "scene")
        Load(argument);
    else
        Console.WriteLine($"unknown command: {line}");
}

// Each input takes one frame, so that the scripts see it as Unity would hand it to them.
static void Load(string scene)
{
    // Any name outside Scenes.Names, including an empty one, only prints a message and leaves the
    // current scene running.
    if (!Scenes.Names.Contains(scene))
    {
        Console.WriteLine($"unknown scene: {scene}");
        return;
    }
    SceneManager.LoadScene(scene);
    Engine.Frame();
}

static void Press(string name)
{
    // Only objects active in the hierarchy count, so a button inside a hidden panel cannot be
    // pressed. With duplicate names, the first object carrying a Button wins.
    Button button = Engine.SceneObjects.Where(o => o.name == name && o.activeInHierarchy).Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null);
    if (button == null)
    {
        Console.WriteLine($"no button {name} on screen");
        return;
    }
    button.onClick.Invoke();
    Engine.Frame();
}

static void Show()
{
    Camera camera = Camera.main;
    foreach (GameObject o in Engine.SceneObjects)
    {
        TMP_Text text = o.GetComponent<TMP_Text>();
        // A text whose parent has a BoxCollider is a cube's label, so it is printed within its
        // cube's line rather than on its own.
        bool onCube = o.transform.parent != null && o.transform.parent.GetComponent<BoxCollider>() != null;
        if (o.GetComponent<BoxCollider>() != null)
        {
            // Screen coordinates are rounded to whole pixels, so they can be typed straight back
            // as "click x y".
            Vector3 screen = camera.WorldToScreenPoint(o.transform.position);
            // The lane comes by reflection from a public laneIndex field on the cube's first
            // MonoBehaviour. If either is missing, the null-conditionals give null, which prints
            // as nothing.
            object lane = o.GetComponent<MonoBehaviour>()?.GetType().GetField("laneIndex")?.GetValue(o.GetComponent<MonoBehaviour>());
            Console.WriteLine($"cube \"{o.GetComponentInChildren<TMP_Text>().text}\" {ColorName(o.transform.Find("Box").GetComponent<Renderer>().material.color)}"
                + $" lane {lane}, x {o.transform.position.x:F1}, z {o.transform.position.z:F1}, click {screen.x:F0} {screen.y:F0}");
        }
        else if (text != null && !onCube)
            Console.WriteLine($"{o.name}: " + (o.activeInHierarchy ? $"\"{text.text}\" ({ColorName(text.color)})" : "hidden"));
        else if (o.name.EndsWith("Panel"))
            Console.WriteLine($"{o.name}: " + (o.activeInHierarchy ? "showing" : "hidden"));
    }
    // These are exactly the names Press accepts, since both filter on activeInHierarchy.
    string buttons = string.Join(", ", Engine.SceneObjects.Where(o => o.activeInHierarchy && o.GetComponent<Button>() != null).Select(o => o.name));
    Console.WriteLine($"buttons on screen: {buttons}");
    BikeController bike = UnityEngine.Object.FindObjectOfType<BikeController>();
    if (bike != null)
        Console.WriteLine($"bike: lane {bike.currentLane}, x {bike.transform.position.x:F1}, z {bike.transform.position.z:F1}, speed {bike.CurrentSpeed:F1}");
    ImageAnimator title = UnityEngine.Object.FindObjectOfType<ImageAnimator>();
    if (title != null)
        Console.WriteLine($"title scale: {title.transform.localScale.x:F3}");
    Console.WriteLine($"time scale: {Time.timeScale}");
}

static string ColorName(Color color)
{
    (string, Color)[] names = { ("red", Color.red), ("yellow", Color.yellow), ("green", Color.green), ("white", Color.white), ("black", Color.black) };
    // Colours match only on exact component values, so yellow must be (1, 0.92, 0.016, 1). With no
    // match, FirstOrDefault yields a default tuple whose name is null, and ?? falls back to the
    // colour's own string.
    return names.FirstOrDefault(n => n.Item2.Equals(color)).Item1 ?? color.ToString();
}
