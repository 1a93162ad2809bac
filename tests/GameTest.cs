using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// GUIScript's static events and the engine's scene are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the game as the start does, with saves in a folder of its own, and plays it
/// with the start's input lines.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath = Directory.CreateTempSubdirectory("phys").FullName;
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter output = new StringWriter();

    protected GameTest()
    {
        foreach (string name in new[] { "OnSimulate", "OnSimulateEnd", "toggleEditMode", "toggleSimulationMode" })
            typeof(GUIScript).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Console.SetOut(output);
        Host.PersistentDataPath = DataPath;
        GameScene.Start();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(DataPath, true);
    }

    /// <summary>Runs the lines and returns what they printed.</summary>
    protected string Play(params string[] lines)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string line in lines) Player.Run(line);
        return output.ToString().Substring(start);
    }

    protected static GameObject Find(string path) => Player.Find(path);

    protected static string Text(string path) => Find(path).GetComponent<UnityEngine.UI.Text>().text;

    /// <summary>The line that points the mouse at the object, as read off `show`.</summary>
    protected static string MouseAt(GameObject target)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(target.transform.position);
        return string.Format(CultureInfo.InvariantCulture, "mouse {0:F1} {1:F1}", screen.x, screen.y);
    }

    protected static Vector3 OnScreen(GameObject target)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(target.transform.position);
        return new Vector3(screen.x, screen.y, 0);
    }

    protected static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"expected {expected}, was {actual}");

    protected static AssemblyManagementScript Assembly => GameObject.Find("MainAssembly").GetComponent<AssemblyManagementScript>();

    protected static GameObject[] Elements => GameObject.Find("MainAssembly").transform.Cast<Transform>().Select(t => t.gameObject).ToArray();

    /// <summary>Places an element from its button at a screen point and returns it.</summary>
    protected GameObject Place(string button, int x, int y)
    {
        Play("click /Canvas/EditPanel/" + button, $"mouse {x} {y}", "press", "release");
        return Elements.Last();
    }

    protected static GameObject Node(GameObject element, int n)
        => n == 1 ? element.GetComponent<NodeConnectionScript>().NodeObj01 : element.GetComponent<NodeConnectionScript>().NodeObj02;

    protected static List<GameObject> Joins(GameObject node) => node.transform.parent.parent.GetComponent<NodeConnectionScript>().GetNodeList(node);

    protected static string Type(GameObject node) => node.transform.parent.parent.GetComponent<NodeConnectionScript>().GetNodeType(node);

    /// <summary>Presses on a node, moves the mouse through the given lines and releases.</summary>
    protected void Drag(GameObject node, params string[] moves)
    {
        Play(MouseAt(node), "press");
        Play(moves);
        Play("release", "wait 2");
    }

    protected void Mode(string option) => Play("choose /Canvas/EditPanel/ModeDropdown " + option);

    protected void PressOn(GameObject node) => Play(MouseAt(node), "press", "release", "wait 2");

    protected static T Private<T>(object owner, string field)
        => (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
}
