// The start: builds the scene, then reads input lines from standard input as a player's mouse, keys and UI
// clicks, running one frame after each, until the input ends or the game quits. `show` prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player
{
    /// <summary>Usage: example [--data FOLDER], FOLDER standing for Application.persistentDataPath.</summary>
    public static void Main(string[] args)
    {
        // Any other argument list is ignored, and the data folder keeps its default.
        if (args.Length == 2 && args[0] == "--data") Host.PersistentDataPath = args[1];
        GameScene.Start();
        // The quit flag is tested before each read, so no further line is taken once the game asks
        // to quit. The end of input also stops the loop.
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null) Run(line);
    }

    /// <summary>Carries out one input line, then runs a frame (N frames for wait N).</summary>
    public static void Run(string line)
    {
        line = line.Trim();
        if (line == "" || line.StartsWith("#")) return;
        // For "choose /Canvas/EditPanel/ModeDropdown Delete", words[0] is choose and rest splits
        // again into the path and the text Delete. Click, enter and leave take the whole rest as
        // the path, so their steps may contain spaces.
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        string[] pathAndText = rest.Split(' ', 2);
        string text = pathAndText.Length > 1 ? pathAndText[1] : "";
        Action ui = null;
        int frames = 1;
        switch (words[0])
        {
            case "mouse":
                // It expects two numbers such as "mouse 400 300", read with the invariant culture
                // so the decimal sign is a dot.
                float[] xy = rest.Split(' ').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                Host.SetMouse(xy[0], xy[1]);
                break;
            case "press": Host.PressMouse(); break;
            case "release": Host.ReleaseMouse(); break;
            case "key": Host.PressKey(rest); break;
            case "click": ui = On<Button>(rest, button => button.onClick.Invoke()); break;
            case "choose":
                ui = On<Dropdown>(pathAndText[0], dropdown =>
                {
                    // The option is matched by its text. An unknown text leaves the value
                    // unchanged, and the frame still runs.
                    int option = dropdown.options.FindIndex(o => o.text == text);
                    if (option < 0) Console.WriteLine("unknown option: " + text);
                    else dropdown.value = option;
                });
                break;
            case "type": ui = On<InputField>(pathAndText[0], field => field.text = text); break;
            case "enter": ui = On<IPointerEnterHandler>(rest, handler => handler.OnPointerEnter(new PointerEventData())); break;
            case "leave": ui = On<IPointerExitHandler>(rest, handler => handler.OnPointerExit(new PointerEventData())); break;
            // This runs N frames with no UI action, and wait 0 runs none.
            case "wait": frames = int.Parse(rest); break;
            // The screen is printed before this line's frame, which still runs afterwards.
            case "show": Show(); break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                // An unknown command runs no frame.
                return;
        }
        // A UI command whose path failed runs no frame.
        if (ui == null && new[] { "click", "choose", "type", "enter", "leave" }.Contains(words[0])) return;
        // The UI action goes only into the first frame, and the loop ends early if the game quits.
        for (int i = 0; i < frames && !Host.QuitRequested; i++) Host.RunFrame(i == 0 ? ui : null);
    }

    /// <summary>The action on every T of the object at path, or null after saying that there is none.</summary>
    private static Action On<T>(string path, Action<T> action)
    {
        GameObject target = Find(path);
        // Every matching component is taken, so an object with several pointer handlers gets the
        // event on each. An unknown path and a path without such a component give the same
        // message.
        List<T> controls = target == null ? new List<T>() : target.GetComponents<T>().ToList();
        if (controls.Count == 0)
        {
            Console.WriteLine("unknown path: " + path);
            return null;
        }
        // The list is fixed now, but the action runs later, inside the frame's update phase.
        return () => controls.ForEach(action);
    }

    /// <summary>An active object by its path from a root; a step may name an object by its label's text.</summary>
    public static GameObject Find(string path)
    {
        // The roots include inactive objects, and each step filters those out.
        IEnumerable<GameObject> level = SceneManager.GetActiveScene().GetRootGameObjects();
        GameObject found = null;
        foreach (string step in path.Trim('/').Split('/'))
        {
            List<GameObject> active = level.Where(o => o.activeSelf).ToList();
            // A name match wins. Otherwise the step picks the first active object whose first Text
            // below it reads the step, such as a button whose label says Save.
            found = active.FirstOrDefault(o => o.name == step) ?? active.FirstOrDefault(o => o.GetComponentInChildren<Text>()?.text == step);
            if (found == null) return null;
            // The next step searches only the children of the object just found.
            level = found.transform.Cast<Transform>().Select(child => child.gameObject);
        }
        return found;
    }

    private static void Show()
    {
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) Show(root, "/" + root.name);
    }

    private static void Show(GameObject shown, string path)
    {
        MeshRenderer mesh = shown.GetComponent<MeshRenderer>();
        // An inactive object prints only its mesh, marked hidden, and none of its children.
        if (!shown.activeSelf)
        {
            if (mesh != null) Console.WriteLine(path + "  " + Describe(mesh) + " hidden");
            return;
        }
        if (mesh != null) Console.WriteLine(path + "  " + Describe(mesh));
        Camera camera = shown.GetComponent<Camera>();
        if (camera != null)
            Console.WriteLine(path + "  camera at " + camera.transform.position + " rotation " + camera.transform.rotation + (camera.orthographic ? " orthographic" : " perspective"));
        // Plotting points and projectile numbers created at run time are printed with their
        // anchored positions.
        if (shown.name == "PlottingPoint(Clone)" || shown.name == "ProjectileNumber(Clone)")
            Console.WriteLine(path + "  at " + shown.GetComponent<RectTransform>().anchoredPosition);
        if (shown.GetComponent<Button>() != null) Console.WriteLine(path + "  button");
        if (shown.GetComponent<Text>() != null) Console.WriteLine(path + "  text \"" + shown.GetComponent<Text>().text + "\"");
        if (shown.GetComponent<InputField>() != null) Console.WriteLine(path + "  input \"" + shown.GetComponent<InputField>().text + "\"");
        Dropdown dropdown = shown.GetComponent<Dropdown>();
        if (dropdown != null)
        {
            // Projectile dropdowns can have no options, so the selected text is read only when
            // there is at least one.
            string value = dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : "";
            Console.WriteLine(path + "  dropdown \"" + value + "\" of " + string.Join(" | ", dropdown.options.Select(o => o.text)));
            // A dropdown's children, such as its Label, are not listed.
            return;
        }
        foreach (Transform child in shown.transform) Show(child.gameObject, path + "/" + child.name);
    }

    private static string Describe(MeshRenderer mesh)
    {
        // This needs a main camera. The screen point comes from its projection onto the 800 by 600
        // screen.
        Vector3 position = mesh.transform.position, screen = Camera.main.WorldToScreenPoint(position);
        string material = mesh.material != null ? " " + mesh.material.name : "";
        return "mesh at " + position + " screen " + string.Format(CultureInfo.InvariantCulture, "{0:F1} {1:F1}", screen.x, screen.y) + material;
    }
}
