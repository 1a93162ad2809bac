/*
 * Saving and loading are driven through the save and load panels. The constructor builds a small
 * assembly, the tests type names and press Submit, and the .phys files land in the test's own
 * DataPath, where they are read back. Saved() gives a text snapshot of every element, so an
 * assembly can be compared before saving and after loading, even in a later run started by
 * GameScene.Start. Other tests check the notices shown for an empty name, an unknown file and a
 * load while the simulation runs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A beam joined to a track by a pivot and to a projectile, the track's free end anchored.</summary>
public class SaveLoadTests : GameTest
{
    /// <summary>
    /// Track node 1 snaps onto beam node 2, and projectile node 1 snaps onto beam node 1. The pivot
    /// press on beam node 2 therefore pairs it with the track, and the anchor goes on the track's
    /// free node 2. Build mode is chosen last so that later drags move nodes again.
    /// </summary>
    public SaveLoadTests()
    {
        Play("click /Canvas/SimulationPanel/EditButton", "wait 2");
        GameObject beam = Place("StructureElementButton", 300, 300);
        GameObject track = Place("TrackButton", 550, 350);
        GameObject projectile = Place("ProjectileButton", 350, 150);
        Drag(Node(track, 1), MouseAt(Node(beam, 2)));
        Drag(Node(projectile, 1), MouseAt(Node(beam, 1)));
        Mode("Select Pivot");
        PressOn(Node(beam, 2));
        Mode("Select Anchor");
        PressOn(Node(track, 2));
        Mode("Build");
    }

    private static string Message => Text("/Canvas/NoticePanel/Window/Message");

    /// <summary>
    /// Entry names are read from the Text inside each entry under the panel's Content and joined by
    /// commas in listed order.
    /// </summary>
    private static string Listed(string panel)
        => string.Join(",", Find(panel + "/ScrollView/Viewport/Content").transform.Cast<Transform>().Select(b => b.GetComponentInChildren<Text>().text));

    /// <summary>Each element's name, node positions, types and materials, as `show` has them.</summary>
    private static string[] Saved() => Elements.Select(e => e.name + string.Concat(new[] { Node(e, 1), Node(e, 2) }
        .Select(n => " " + n.transform.position + " " + Type(n) + " " + n.GetComponent<MeshRenderer>().material.name + " " + Joins(n).Count))).ToArray();

    [Fact]
    public void SubmitWritesTheNamedPhysFileAndClosesThePanel()
    {
        // Only files ending in .phys are listed, under their names without the extension, so
        // notes.txt is left out.
        File.WriteAllText(Path.Combine(DataPath, "old.phys"), "{}");
        File.WriteAllText(Path.Combine(DataPath, "notes.txt"), "");
        Play("click /Canvas/SaveButton");
        Assert.Equal("old", Listed("/Canvas/SavePanel"));
        // Clicking a listed entry copies its name into NameInput; typing afterwards replaces it.
        Play("click /Canvas/SavePanel/ScrollView/Viewport/Content/old");
        Assert.Equal("old", Find("/Canvas/SavePanel/NameInput").GetComponent<InputField>().text);
        Play("type /Canvas/SavePanel/NameInput bridge", "click /Canvas/SavePanel/SubmitButton");
        Assert.Null(Find("/Canvas/SavePanel"));
        string json = File.ReadAllText(Path.Combine(DataPath, "bridge.phys"));
        Assert.Contains("\"prefabPath\":\"Prefabs/Track\"", json);
        Assert.Contains("\"Node1Type\":\"Pivot\"", json);
    }

    [Fact]
    public void SubmitWritesEveryElementOfAnAssemblyOfMoreThanAHundred()
    {
        // 98 more beams plus the constructor's three elements make 101. Splitting the JSON on the
        // prefabPath prefix and subtracting one counts how many elements it holds.
        for (int i = 0; i < 98; i++) Place("StructureElementButton", 650, 500);
        Play("click /Canvas/SaveButton", "type /Canvas/SavePanel/NameInput big", "click /Canvas/SavePanel/SubmitButton");
        Assert.Equal(101, File.ReadAllText(Path.Combine(DataPath, "big.phys")).Split("\"prefabPath\":\"Prefabs/").Length - 1);
    }

    [Fact]
    public void LoadInALaterRunBringsTheSavedAssemblyBack()
    {
        string[] saved = Saved();
        Play("click /Canvas/SaveButton", "type /Canvas/SavePanel/NameInput bridge", "click /Canvas/SavePanel/SubmitButton");
        // A second GameScene.Start stands for a later run. DataPath is kept, so the file written
        // before is still found.
        GameScene.Start();
        Play("click /Canvas/SimulationPanel/EditButton", "wait 2", "click /Canvas/LoadButton", "click /Canvas/LoadPanel/ScrollView/Viewport/Content/bridge",
            "click /Canvas/LoadPanel/SubmitButton", "wait 2");
        Assert.Null(Find("/Canvas/LoadPanel"));
        // Positions, node types, material names and join counts must all come back equal.
        Assert.Equal(saved, Saved());
        Assert.Single(Private<System.Collections.Generic.List<GameObject[]>>(Assembly, "Pivots"));
    }

    [Fact]
    public void LoadedAssemblyCanBeEditedAtOnce()
    {
        Play("click /Canvas/SaveButton", "type /Canvas/SavePanel/NameInput bridge", "click /Canvas/SavePanel/SubmitButton",
            "click /Canvas/LoadButton", "type /Canvas/LoadPanel/NameInput bridge", "click /Canvas/LoadPanel/SubmitButton", "wait 2");
        // Elements[2] is the projectile, the third element placed by the constructor.
        GameObject projectile = Elements[2];
        Drag(Node(projectile, 2), "mouse 500 100");
        Near(new Vector3(500, 100, 0), OnScreen(Node(projectile, 2)));
    }

    [Fact]
    public void LoadOfFewerProjectilesWhileGraphSettingsAreHiddenLeavesTheirDropdownsWorking()
    {
        Play("click /Canvas/SaveButton", "type /Canvas/SavePanel/NameInput bridge", "click /Canvas/SavePanel/SubmitButton");
        // A second projectile makes Projectile 1 choosable. After switching to simulation, loading
        // the file, which holds only one projectile, must shrink that dropdown without errors once
        // edit mode returns.
        Place("ProjectileButton", 650, 450);
        Play("enter /Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown", "choose /Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown Projectile 1",
            "leave /Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown", "click /Canvas/EditPanel/SimulateButton",
            "click /Canvas/LoadButton", "type /Canvas/LoadPanel/NameInput bridge", "click /Canvas/LoadPanel/SubmitButton");
        // Play returns what the lines printed, so any exception text logged on the way back to
        // edit mode fails the test.
        Assert.DoesNotContain("Exception", Play("click /Canvas/SimulationPanel/EditButton", "wait 3"));
        Assert.Equal(new[] { "Projectile 0" }, Find("/Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown").GetComponent<Dropdown>().options.Select(o => o.text));
    }

    [Fact]
    public void EmptyNameOnEitherPanelIsInvalidInput()
    {
        Play("click /Canvas/SaveButton", "click /Canvas/SavePanel/SubmitButton");
        Assert.Equal("Error: Invalid Input", Message);
        Play("click /Canvas/NoticePanel/Window/CloseButton", "click /Canvas/SavePanel/CancelButton", "click /Canvas/LoadButton", "click /Canvas/LoadPanel/SubmitButton");
        Assert.Equal("Error: Invalid Input", Message);
        // Neither empty submit wrote a file.
        Assert.Empty(Directory.GetFiles(DataPath));
    }

    [Fact]
    public void LoadOfANameNotListedSaysTheFileDoesNotExist()
    {
        Play("click /Canvas/LoadButton", "type /Canvas/LoadPanel/NameInput bridge", "click /Canvas/LoadPanel/SubmitButton");
        Assert.Equal("Error: file does not exist.", Message);
        // The failed load leaves the constructor's three elements in place.
        Assert.Equal(3, Elements.Length);
        Play("click /Canvas/LoadPanel/CancelButton");
        Assert.Null(Find("/Canvas/LoadPanel"));
    }

    [Fact]
    public void LoadWhileRunningIsRefused()
    {
        Play("click /Canvas/EditPanel/SimulateButton", "click /Canvas/SimulationPanel/StartButton", "click /Canvas/LoadButton");
        Assert.Null(Find("/Canvas/LoadPanel"));
        Assert.Equal("You must stop the simulation before you can load a new one.", Message);
    }
}
