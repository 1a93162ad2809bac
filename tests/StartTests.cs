/*
 * Drives the starting user interface through the GameTest helpers and checks the results: which
 * canvas panels exist at start, how the edit button swaps panels, how a later key press changes
 * the main camera, how a raised notice is closed, and that exit records a quit request.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void StartShowsOnlyTheSimulationPanelInBuildMode()
    {
        Assert.NotNull(Find("/Canvas/SimulationPanel"));
        foreach (string panel in new[] { "EditPanel", "SavePanel", "LoadPanel", "NoticePanel" }) Assert.Null(Find("/Canvas/" + panel));
        Assert.Equal("Build", GameObject.Find("Canvas").GetComponent<GUIScript>().GetMode());
    }

    [Fact]
    public void EditButtonSwapsPanelsAndUnlocksViewsAFixedStepLater()
    {
        Play("click /Canvas/SimulationPanel/EditButton");
        Assert.Null(Find("/Canvas/SimulationPanel"));
        Assert.NotNull(Find("/Canvas/EditPanel"));
        // The key press comes only after a short wait, matching the test's claim that views unlock
        // a fixed step after entering edit mode.
        Play("wait 2", "key 7", "wait 60");
        Assert.True(Camera.main.orthographic);
        // Unity's Vector3 equality is approximate, so tiny floating-point drift still passes.
        Assert.True(new Vector3(0, 10, 0) == Camera.main.transform.position);
    }

    [Fact]
    public void CloseButtonHidesTheNotice()
    {
        Play("click /Canvas/SimulationPanel/EditButton", "wait 2");
        Mode("Select Pivot");
        // Pressing node 1 of an element just placed at (400, 300), in Select Pivot mode, is what
        // raises the notice here.
        PressOn(Node(Place("StructureElementButton", 400, 300), 1));
        Assert.NotNull(Find("/Canvas/NoticePanel"));
        Play("click /Canvas/NoticePanel/Window/CloseButton");
        Assert.Null(Find("/Canvas/NoticePanel"));
    }

    [Fact]
    public void ExitButtonEndsTheGame()
    {
        Play("click /Canvas/ExitButton");
        Assert.True(Host.QuitRequested);
    }
}
