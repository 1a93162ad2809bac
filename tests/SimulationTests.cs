/*
 * Simulation is exercised on one fixed assembly: a beam and an arm joined by a pivot, a projectile
 * ball joined to the arm's far node by a split joint and anchored at its other node, and a free
 * projectile. The Simulate button keeps an inactive copy of the assembly and regroups each element
 * under a Rigidbody, which Body reads from the element's parent. Start runs the physics and Stop
 * halts the clock, while Edit or Reset rebuild the assembly from the kept copy. Graphs and
 * readouts follow whichever projectile the dropdowns choose; freeBall is Projectile 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>An anchored projectile split-jointed to an arm that pivots on a beam, and a free projectile.</summary>
public class SimulationTests : GameTest
{
    private readonly GameObject beam, arm, ball, freeBall;

    public SimulationTests()
    {
        Play("click /Canvas/SimulationPanel/EditButton", "wait 2");
        beam = Place("StructureElementButton", 200, 300);
        arm = Place("StructureElementButton", 400, 450);
        ball = Place("ProjectileButton", 600, 300);
        freeBall = Place("ProjectileButton", 300, 150);
        Drag(Node(arm, 1), MouseAt(Node(beam, 2)));
        Drag(Node(ball, 1), MouseAt(Node(arm, 2)));
        Mode("Select Pivot");
        PressOn(Node(beam, 2));
        Mode("Select Split Joint");
        PressOn(Node(arm, 2));
        Mode("Select Anchor");
        PressOn(Node(ball, 2));
    }

    private static Rigidbody Body(GameObject element) => element.transform.parent.GetComponent<Rigidbody>();

    [Fact]
    public void SimulateButtonKeepsACopyAndGroupsElementsUnderBodiesWithJoints()
    {
        Play("click /Canvas/EditPanel/SimulateButton", "wait 60");
        Assert.NotNull(Find("/Canvas/SimulationPanel"));
        // The kept copy is the only root named MainAssembly(Clone), and it stays inactive while
        // its four elements are simulated.
        GameObject copy = SceneRoots().Single(r => r.name == "MainAssembly(Clone)");
        Assert.False(copy.activeSelf);
        Assert.Equal(4, copy.transform.childCount);
        Assert.Equal(4, Elements.Length);
        // Four distinct bodies: even the jointed elements each get their own Rigidbody.
        Assert.Equal(4, new[] { beam, arm, ball, freeBall }.Select(Body).Distinct().Count());
        // The anchored ball is kinematic, so physics cannot move it; the free ball is not.
        Assert.True(Body(ball).isKinematic);
        Assert.False(Body(freeBall).isKinematic);
        // The pivot becomes the single ConfigurableJoint, linking the beam's and the arm's bodies
        // with vertical motion locked. The split joint becomes the single FixedJoint.
        ConfigurableJoint hinge = Elements.Select(s => s.GetComponent<ConfigurableJoint>()).Single(j => j != null);
        Assert.True(new[] { Body(beam), Body(arm) }.ToHashSet().SetEquals(new[] { hinge.GetComponent<Rigidbody>(), hinge.connectedBody }));
        Assert.Equal(ConfigurableJointMotion.Locked, hinge.yMotion);
        Assert.Single(Elements, s => s.GetComponent<FixedJoint>() != null);
        Near(new Vector3(10, 10, 10), Camera.main.transform.position);
    }

    private static Text[] Numbers() => Find("/Canvas").transform.Cast<Transform>().Where(t => t.name == "ProjectileNumber(Clone)").Select(t => t.GetComponent<Text>()).ToArray();

    private static GameObject[] SceneRoots() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();

    [Fact]
    public void StartButtonRunsTheFallAndStopButtonStopsTheClock()
    {
        Play("click /Canvas/EditPanel/SimulateButton", "click /Canvas/SimulationPanel/StartButton");
        Vector3 ballAt = ball.transform.GetChild(1).position, freeBallAt = freeBall.transform.GetChild(1).position;
        // getObjList gives the objects the camera follows, and top is read before any physics
        // step.
        List<GameObject> followed = Assembly.getObjList();
        float top = followed.Max(o => o.transform.position.y);
        Play("wait 60");
        // The camera centres on the heights the assembly has spanned, down to where it has fallen.
        float bottom = followed.Min(o => o.transform.position.y);
        Assert.True(top > 0 && bottom < -1, $"spanned {bottom} to {top}");
        // For example, with top at 2 and bottom at -3, the camera's y must lie within 0.3 of -0.5.
        Assert.InRange(Camera.main.transform.position.y, (top + bottom) / 2 - 0.3f, (top + bottom) / 2 + 0.3f);
        Assert.Null(Find("/Canvas/SimulationPanel/StartButton"));
        // After running, no element still carries a FixedJoint.
        Assert.DoesNotContain(Elements, s => s.GetComponent<FixedJoint>() != null);
        // The anchored ball has not moved. In about 1 s, as ElapsedTime confirms, free fall covers
        // ½ × 9.81 × 1² ≈ 4.9 units, which lies inside 4.5 to 5.5.
        Near(ballAt, ball.transform.GetChild(1).position);
        Assert.InRange(freeBallAt.y - freeBall.transform.GetChild(1).position.y, 4.5f, 5.5f);
        Assert.InRange(float.Parse(Text("/Canvas/SimulationPanel/ElapsedTime")), 0.95f, 1.05f);
        // Rotations are compared through ToString, so they need only match at its printed
        // precision.
        Assert.Equal(Quaternion.Euler(5, 180, 0).ToString(), Camera.main.transform.rotation.ToString());
        Play("click /Canvas/SimulationPanel/StopButton");
        // After Stop, 30 more waits leave ElapsedTime unchanged, and the Start button is shown
        // again.
        string stoppedAt = Text("/Canvas/SimulationPanel/ElapsedTime");
        Play("wait 30");
        Assert.NotNull(Find("/Canvas/SimulationPanel/StartButton"));
        Assert.Equal(stoppedAt, Text("/Canvas/SimulationPanel/ElapsedTime"));
    }

    [Fact]
    public void EditButtonPutsTheKeptCopyBackWithItsJointsOnlyOnceStopped()
    {
        Vector3 freeBallAt = freeBall.transform.GetChild(1).position;
        Play("click /Canvas/EditPanel/SimulateButton", "click /Canvas/SimulationPanel/StartButton", "wait 30", "click /Canvas/SimulationPanel/EditButton");
        // Edit is refused with a notice while the simulation runs, so the notice is closed and the
        // clock stopped before retrying.
        Assert.Equal("You must stop the simulation before you can go into edit mode.", Text("/Canvas/NoticePanel/Window/Message"));
        Play("click /Canvas/NoticePanel/Window/CloseButton", "click /Canvas/SimulationPanel/StopButton", "click /Canvas/SimulationPanel/EditButton", "wait 3");
        Assert.NotNull(Find("/Canvas/EditPanel"));
        GameObject[] restored = Elements;
        // The restored elements come back in placement order, with the free ball where it stood
        // before Simulate.
        Assert.Equal(new[] { "Structure Element(Clone)", "Structure Element(Clone)", "Projectile(Clone)", "Projectile(Clone)" }, restored.Select(e => e.name));
        Near(freeBallAt, restored[3].transform.GetChild(1).position);
        // The copy's joins and node types return too, and the assembly again lists one pivot and
        // one split joint.
        Assert.Equal(new[] { Node(restored[1], 1) }, Joins(Node(restored[0], 2)));
        Assert.Equal(new[] { "Pivot", "SplitJoint", "Anchor" }, new[] { Type(Node(restored[0], 2)), Type(Node(restored[1], 2)), Type(Node(restored[2], 2)) });
        Assert.Single(Private<List<GameObject[]>>(Assembly, "Pivots"));
        Assert.Single(Private<List<GameObject[]>>(Assembly, "SplitJoints"));
    }

    [Fact]
    public void ResetButtonRestoresTheCopyAndSimulatesItAgain()
    {
        // Reset after Stop stays in simulation mode: the copy is grouped again, each element gets
        // a SubAssemblyScript, and the pivot and split joint are rebuilt as joints.
        Play("click /Canvas/EditPanel/SimulateButton", "click /Canvas/SimulationPanel/StartButton", "wait 30", "click /Canvas/SimulationPanel/StopButton",
            "click /Canvas/SimulationPanel/ResetButton", "wait 3");
        Assert.NotNull(Find("/Canvas/SimulationPanel"));
        Assert.Equal(4, Elements.Length);
        Assert.All(Elements, sub => Assert.NotNull(sub.GetComponent<SubAssemblyScript>()));
        Assert.Single(Elements, s => s.GetComponent<ConfigurableJoint>() != null);
        Assert.Single(Elements, s => s.GetComponent<FixedJoint>() != null);
    }

    [Fact]
    public void GraphPlotsTheChosenProjectileAttributeAndAxis()
    {
        // Graph 1 is set to freeBall's y velocity; its projectile dropdown is entered before
        // choosing, as a pointer would do.
        Play("enter /Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown", "choose /Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown Projectile 1",
            "leave /Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown", "choose /Canvas/EditPanel/GraphingPanel1Settings/AttributeDropdown Velocity",
            "choose /Canvas/EditPanel/GraphingPanel1Settings/AxisDropdown y",
            "click /Canvas/EditPanel/SimulateButton", "click /Canvas/SimulationPanel/StartButton", "wait 20");
        Assert.Equal("Velocity", Text("/Canvas/GraphingPanel1/Title"));
        Transform points = Find("/Canvas/GraphingPanel1/MaskWindow/Background").transform;
        // After 20 waits, three points have been plotted.
        Assert.Equal(3, points.childCount);
        Vector2 last = points.GetChild(2).GetComponent<RectTransform>().anchoredPosition;
        // A point's x counts 40 per second and its y 20 per unit of velocity. A point at 8, -39.2
        // reads 0.2 s and -1.96, close to -9.81 × 0.2.
        float seconds = last.x / 40, velocity = last.y / 20;
        Assert.True(seconds > 0.15f);
        Assert.InRange(velocity, -9.81f * seconds - 0.3f, -9.81f * seconds + 0.3f);
    }

    [Fact]
    public void GraphRescalesPointsWhenAValuePassesItsEdge()
    {
        // Graph 2 plots the same velocity for 120 waits, about 2 s, reaching near -19.6. At the
        // 20-per-unit scale seen in the test above, that would be -392, far past the -100 edge.
        Play("choose /Canvas/EditPanel/GraphingPanel2Settings/AttributeDropdown Velocity", "choose /Canvas/EditPanel/GraphingPanel2Settings/AxisDropdown y",
            "enter /Canvas/EditPanel/GraphingPanel2Settings/ProjectileDropdown", "choose /Canvas/EditPanel/GraphingPanel2Settings/ProjectileDropdown Projectile 1",
            "leave /Canvas/EditPanel/GraphingPanel2Settings/ProjectileDropdown", "click /Canvas/EditPanel/SimulateButton", "click /Canvas/SimulationPanel/StartButton", "wait 120");
        float[] heights = Find("/Canvas/GraphingPanel2/MaskWindow/Background").transform.Cast<Transform>()
            .Select(p => p.GetComponent<RectTransform>().anchoredPosition.y).ToArray();
        Assert.True(heights.Length > 10);
        // After rescaling, every point stays between -100 and 0, and the newest sits on the edge.
        Assert.All(heights, y => Assert.InRange(y, -100.01f, 0));
        Assert.Equal(-100, heights.Last(), 2);
    }

    [Fact]
    public void ReadoutsShowTheChosenProjectileWhileRunning()
    {
        Play("click /Canvas/EditPanel/SimulateButton");
        // Each of the three dropdowns updates once, though the panels were hidden and shown again.
        Assert.Equal(3, Play("click /Canvas/SimulationPanel/StartButton").Split("Updating Graphs").Length - 1);
        Play("enter /Canvas/SimulationPanel/ProjectileDropdown", "choose /Canvas/SimulationPanel/ProjectileDropdown Projectile 1", "leave /Canvas/SimulationPanel/ProjectileDropdown", "wait 60");
        float elapsed = float.Parse(Text("/Canvas/SimulationPanel/ElapsedTime"));
        // GetVelocity('y') gives the free ball's vertical speed. The readout must equal that
        // vector's ToString, and its size must match 9.81 × elapsed within 0.3.
        Vector3 velocity = new Vector3(0, freeBall.GetComponent<ProjectileScript>().GetVelocity('y'), 0);
        Assert.Equal(velocity.ToString(), Text("/Canvas/SimulationPanel/Velocity/Values"));
        Assert.InRange(-velocity.y, 9.81f * elapsed - 0.3f, 9.81f * elapsed + 0.3f);
        // The acceleration readout starts with 0.0, -9.8, which is gravity alone.
        Assert.StartsWith("(0.0, -9.8", Text("/Canvas/SimulationPanel/Acceleration/Values"));
    }

    [Fact]
    public void ProjectilesNotChosenWriteNoReadouts()
    {
        // Projectile 0 is the anchored ball, which never moves. A zero velocity readout therefore
        // shows that the falling free ball, which is not chosen, writes nothing.
        Play("click /Canvas/EditPanel/SimulateButton", "enter /Canvas/SimulationPanel/ProjectileDropdown", "choose /Canvas/SimulationPanel/ProjectileDropdown Projectile 0",
            "leave /Canvas/SimulationPanel/ProjectileDropdown", "click /Canvas/SimulationPanel/StartButton", "wait 60");
        Assert.Equal("(0.0, 0.0, 0.0)", Text("/Canvas/SimulationPanel/Velocity/Values"));
    }

    [Fact]
    public void PointerOnAProjectileDropdownNumbersTheProjectilesWhereTheyAre()
    {
        // Entering a projectile dropdown shows a number label for each projectile, placed at its
        // screen point.
        Play("enter /Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown");
        Text[] numbers = Numbers();
        Assert.Equal(new[] { "0", "1" }, numbers.Select(n => n.text));
        Near(OnScreen(freeBall.transform.GetChild(1).gameObject), numbers[1].GetComponent<RectTransform>().anchoredPosition);
        // After key 7 moves the camera, the labels follow the projectiles' new screen points.
        Play("key 7", "wait 60");
        numbers = Numbers();
        Near(OnScreen(freeBall.transform.GetChild(1).gameObject), numbers[1].GetComponent<RectTransform>().anchoredPosition);
        Play("leave /Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown");
        // Leaving the dropdown removes the labels.
        Assert.Empty(Numbers());
    }
}

/// <summary>
/// This class builds no assembly in a constructor. Its test places only a beam, so there is no
/// projectile to graph: the graph gets no points and no title.
/// </summary>
public class EmptyGraphTests : GameTest
{
    [Fact]
    public void GraphWithNoProjectilePlotsNothing()
    {
        Play("click /Canvas/SimulationPanel/EditButton", "wait 2");
        Place("StructureElementButton", 400, 300);
        Play("click /Canvas/EditPanel/SimulateButton", "click /Canvas/SimulationPanel/StartButton", "wait 30");
        Assert.Equal(0, Find("/Canvas/GraphingPanel1/MaskWindow/Background").transform.childCount);
        Assert.Null(Find("/Canvas/GraphingPanel1/Title"));
    }
}
