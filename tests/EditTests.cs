/*
 * Edit-mode behaviour is driven through the same input lines a player would give. Buttons place
 * elements under the pointer, and presses and mouse moves drag nodes until they snap onto other
 * nodes or part from them. The mode dropdown switches what a press on a node does. Each test reads
 * the results back from node positions, from each element's NodeConnectionScript join lists and
 * node types, and from private lists on the assembly script read by reflection. The constructor
 * runs after GameTest has started the scene, so every test begins in edit mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EditTests : GameTest
{
    public EditTests() => Play("click /Canvas/SimulationPanel/EditButton", "wait 2");

    /// <summary>Two structure elements, the right one's node 1 dragged onto the left one's node 2.</summary>
    private (GameObject, GameObject) JoinedPair()
    {
        GameObject left = Place("StructureElementButton", 250, 300);
        GameObject right = Place("StructureElementButton", 550, 300);
        // MouseAt reads the target's screen point, so the release lands exactly on the left
        // element's node 2 and the snap joins the two nodes.
        Drag(Node(right, 1), MouseAt(Node(left, 2)));
        return (left, right);
    }

    [Fact]
    public void PlacedElementFollowsTheMouseAtDepthTenUntilPressed()
    {
        // There is no press yet, so the new projectile stays on the pointer, and the screen depth
        // of 10 shows it is held 10 units in front of the camera.
        Play("click /Canvas/EditPanel/ProjectileButton", "mouse 300 200", "wait 2");
        GameObject projectile = Elements.Single();
        Near(new Vector3(300, 200, 10), Camera.main.WorldToScreenPoint(projectile.transform.position));
        // A press drops it, so moving the mouse to 500 500 afterwards leaves it at 300 200.
        Play("press", "mouse 500 500", "wait 2");
        Near(new Vector3(300, 200, 10), Camera.main.WorldToScreenPoint(projectile.transform.position));
        // The assembly's private Node list collects placed nodes; with one element it holds
        // exactly its two nodes, in order.
        Assert.Equal(new[] { Node(projectile, 1), Node(projectile, 2) }, Private<List<GameObject>>(Assembly, "Node"));
    }

    [Fact]
    public void DraggedTrackNodeStretchesTheTrackAndJoinsTheNodeItSnapsOnto()
    {
        GameObject beam = Place("StructureElementButton", 250, 300);
        GameObject track = Place("TrackButton", 550, 300);
        // The track's node passes through 450 300 before reaching the beam's node, so the track is
        // stretched during the drag and not only by the final snap.
        Drag(Node(track, 1), "mouse 450 300", MouseAt(Node(beam, 2)));
        Near(Node(beam, 2).transform.position, Node(track, 1).transform.position);
        // Joining is symmetric: each node lists the other and nothing else.
        Assert.Equal(new[] { Node(beam, 2) }, Joins(Node(track, 1)));
        Assert.Equal(new[] { Node(track, 1) }, Joins(Node(beam, 2)));
        Spans(track);
    }

    /// <summary>The element's Rectangle reaches from one of its nodes to the other.</summary>
    private static void Spans(GameObject element)
    {
        // Child 1 is taken as the Rectangle and its length is localScale.z. Its far end is
        // therefore its centre plus half that length along its rotated z axis; for nodes 3 units
        // apart the centre sits 1.5 from each, and that end must equal one node exactly.
        Transform rectangle = element.transform.GetChild(1);
        Vector3 from = Node(element, 1).transform.position, to = Node(element, 2).transform.position;
        Near((from + to) / 2, rectangle.position);
        Assert.Equal(Vector3.Distance(from, to), rectangle.localScale.z, 4);
        Vector3 end = rectangle.position + rectangle.rotation * new Vector3(0, 0, rectangle.localScale.z / 2);
        Assert.True(end == from || end == to, $"the rectangle's end {end} is on neither node");
    }

    [Fact]
    public void BeamAndTrackStoodUprightInASideViewSpanTheirNodes()
    {
        // Key 4 switches to a side view, and the 60 waits let the camera settle before Place reads
        // screen points.
        Play("key 4", "wait 60");
        GameObject foot = Place("StructureElementButton", 400, 150);
        GameObject beam = Place("StructureElementButton", 400, 300);
        GameObject track = Place("TrackButton", 400, 450);
        Drag(Node(beam, 2), MouseAt(Node(foot, 1)));
        Drag(Node(track, 2), MouseAt(Node(foot, 1)));
        foreach (GameObject upright in new[] { beam, track })
        {
            Vector3 from = Node(upright, 1).transform.position, to = Node(upright, 2).transform.position;
            // Exact equality of x and z means the element stands perfectly vertical, not just
            // nearly.
            Assert.True(from.x == to.x && from.z == to.z && from.y != to.y, $"{from} is not above or below {to}");
            Spans(upright);
        }
    }

    [Fact]
    public void NodeDraggedOutOfRangeAgainIsParted()
    {
        GameObject left = Place("StructureElementButton", 250, 300);
        GameObject right = Place("StructureElementButton", 550, 300);
        // The pointer stays pressed after snapping and moves on to 450 200 and then 460 190, far
        // enough to break the join. The freed node then follows the pointer to its last point.
        Drag(Node(right, 1), MouseAt(Node(left, 2)), "mouse 450 200", "mouse 460 190");
        Assert.Empty(Joins(Node(right, 1)));
        Assert.Empty(Joins(Node(left, 2)));
        Near(new Vector3(460, 190, 0), OnScreen(Node(right, 1)));
    }

    [Fact]
    public void DraggedProjectileKeepsItsNodesHalfAUnitApartAroundTheBall()
    {
        GameObject projectile = Place("ProjectileButton", 400, 300);
        // Node 2 is dragged in two steps and node 1 trails it, so the pair stay 0.5 apart along z,
        // with the ball (child 1) halfway, 0.25 from node 1.
        Drag(Node(projectile, 2), "mouse 420 320", "mouse 450 350");
        Vector3 node1 = Node(projectile, 1).transform.position, node2 = Node(projectile, 2).transform.position;
        Near(new Vector3(450, 350, 0), OnScreen(Node(projectile, 2)));
        Near(node2 - new Vector3(0, 0, 0.5f), node1);
        Near(node1 + new Vector3(0, 0, 0.25f), projectile.transform.GetChild(1).position);
    }

    [Fact]
    public void ModeDropdownSetsEachMode()
    {
        // options and modes are parallel: the dropdown label at index i must yield the mode string
        // at the same index from GUIScript.GetMode.
        string[] options = { "Select Pivot", "Select Anchor", "Select Split Joint", "Delete", "Build" };
        string[] modes = { "Pivot", "Anchor", "SplitJoint", "Delete", "Build" };
        GUIScript gui = GameObject.Find("Canvas").GetComponent<GUIScript>();
        for (int i = 0; i < options.Length; i++)
        {
            Mode(options[i]);
            Assert.Equal(modes[i], gui.GetMode());
        }
    }

    [Fact]
    public void PivotPressMarksBothJoinedNodesAndASecondPressFromEitherSideUnmarksThem()
    {
        (GameObject left, GameObject right) = JoinedPair();
        Mode("Select Pivot");
        PressOn(Node(right, 1));
        Assert.Equal("Pivot", Type(Node(right, 1)));
        Assert.Equal("Pivot", Type(Node(left, 2)));
        Assert.Equal("PivotPointMaterial", Node(left, 2).GetComponent<MeshRenderer>().material.name);
        // Pivots holds one array per pivot, with the pressed node first and its partner second.
        Assert.Equal(new[] { Node(right, 1), Node(left, 2) }, Private<List<GameObject[]>>(Assembly, "Pivots").Single());
        PressOn(Node(left, 2));
        Assert.Equal("Standard", Type(Node(right, 1)));
        Assert.Empty(Private<List<GameObject[]>>(Assembly, "Pivots"));
        // The partner's own script finds the pair stored the other way round.
        PressOn(Node(left, 2));
        // At this point both nodes are Pivot again, stored with left's node first. Calling
        // UpdateNodeType with Pivot on right's already-pivot node toggles the pair back to
        // Standard, as a press would.
        right.GetComponent<NodeConnectionScript>().UpdateNodeType(Node(right, 1), "Pivot");
        Assert.Equal("Standard", Type(Node(right, 1)));
        Assert.Equal("NodePointMaterial", Node(right, 1).GetComponent<MeshRenderer>().material.name);
        Assert.Empty(Private<List<GameObject[]>>(Assembly, "Pivots"));
    }

    [Fact]
    public void AnchorSpreadsToEveryJoinedNodeAndBack()
    {
        (GameObject left, GameObject right) = JoinedPair();
        Mode("Select Anchor");
        PressOn(Node(left, 2));
        // The anchor reaches only the nodes joined to the pressed one, so the element's other
        // node, left node 1, stays Standard.
        Assert.Equal(new[] { "Anchor", "Anchor", "Standard" }, new[] { Type(Node(left, 2)), Type(Node(right, 1)), Type(Node(left, 1)) });
        // Anchors lists the pressed node first, then the node it spread to.
        Assert.Equal(new[] { Node(left, 2), Node(right, 1) }, Private<List<GameObject>>(Assembly, "Anchors"));
        PressOn(Node(left, 2));
        Assert.Equal(new[] { "Standard", "Standard" }, new[] { Type(Node(left, 2)), Type(Node(right, 1)) });
        Assert.Empty(Private<List<GameObject>>(Assembly, "Anchors"));
    }

    [Fact]
    public void NodeOfAnElementJustPlacedIsMarkedByOnePress()
    {
        GameObject beam = Place("StructureElementButton", 400, 300);
        Mode("Select Anchor");
        // No wait follows Place, so the single press right after placing must already mark the
        // node, shown by its material.
        PressOn(Node(beam, 1));
        Assert.Equal("AnchorPointMaterial", Node(beam, 1).GetComponent<MeshRenderer>().material.name);
    }

    [Fact]
    public void StackedNodesAllListEachOtherAndCannotBecomeAPivot()
    {
        GameObject a = Place("StructureElementButton", 200, 300);
        GameObject b = Place("StructureElementButton", 400, 450);
        GameObject c = Place("TrackButton", 600, 300);
        Drag(Node(b, 1), MouseAt(Node(a, 2)));
        Drag(Node(c, 1), MouseAt(Node(a, 2)));
        GameObject[] stack = { Node(a, 2), Node(b, 1), Node(c, 1) };
        // Each of the three stacked nodes must list exactly the other two, whatever order the
        // joins were made in.
        foreach (GameObject node in stack) Assert.True(stack.Except(new[] { node }).ToHashSet().SetEquals(Joins(node)));
        Mode("Select Split Joint");
        // A split joint, like a pivot, needs exactly two nodes, so a press on a stack of three
        // leaves the node Standard and raises the notice.
        PressOn(Node(a, 2));
        Assert.Equal("Standard", Type(Node(a, 2)));
        Assert.StartsWith("Error: Pivots and split joints must only be between 2 nodes.", Text("/Canvas/NoticePanel/Window/Message"));
    }

    [Fact]
    public void NodeDoesNotSnapOntoAPivot()
    {
        GameObject left = Place("StructureElementButton", 200, 300);
        GameObject right = Place("StructureElementButton", 400, 450);
        GameObject third = Place("StructureElementButton", 600, 300);
        Drag(Node(right, 1), MouseAt(Node(left, 2)));
        Mode("Select Pivot");
        PressOn(Node(left, 2));
        // Build mode is chosen again so that pressing on a node drags it. A node released on a
        // pivot node does not snap, and the pivot's own join is left as it was.
        Mode("Build");
        Drag(Node(third, 1), MouseAt(Node(left, 2)));
        Assert.Empty(Joins(Node(third, 1)));
        Assert.Equal(new[] { Node(right, 1) }, Joins(Node(left, 2)));
    }

    [Fact]
    public void DeletePressRemovesTheElementUnderThePointer()
    {
        GameObject first = Place("StructureElementButton", 200, 300);
        GameObject middle = Place("TrackButton", 400, 450);
        GameObject last = Place("ProjectileButton", 600, 300);
        Drag(Node(middle, 1), MouseAt(Node(first, 2)));
        Mode("Delete");
        // In Delete mode the pointer is put on the track's child 1, its body between the nodes, so
        // the press hits the element rather than a node.
        Play("wait 2", MouseAt(middle.transform.GetChild(1).gameObject), "press", "release", "wait 2");
        Assert.True(middle == null);
        // The remaining elements keep their placement order, and the beam's node 2 has lost its
        // join to the track.
        Assert.Equal(new[] { first, last }, Elements);
        Assert.Empty(Joins(Node(first, 2)));
        Assert.DoesNotContain(Node(middle, 1), Private<List<GameObject>>(Assembly, "Node"));
    }

    [Fact]
    public void ViewKeysMoveTheCameraOnlyAfterEditMode()
    {
        // Restarting the scene undoes the constructor's switch to edit mode, so key 7 is pressed
        // outside it and the camera stays at 10, 10, 10.
        GameScene.Start();
        Play("key 7", "wait 60");
        Near(new Vector3(10, 10, 10), Camera.main.transform.position);
        // In edit mode, key [4] moves the camera to 0, 0, 10 and makes it orthographic.
        Play("click /Canvas/SimulationPanel/EditButton", "wait 2", "key [4]", "wait 60");
        Near(new Vector3(0, 0, 10), Camera.main.transform.position);
        Assert.True(Camera.main.orthographic);
        // Key 5 returns the camera to the perspective view at 10, 10, 10.
        Play("key 5", "wait 60");
        Near(new Vector3(10, 10, 10), Camera.main.transform.position);
        Assert.False(Camera.main.orthographic);
        Play("click /Canvas/EditPanel/TopViewButton", "wait 60");
        Near(new Vector3(0, 10, 0), Camera.main.transform.position);
    }
}
