using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;



/// <summary>
/// Controls what is on the graphs such as their size, scaling of max and min points, and cleaning up old points.  Instances of this script determine
/// which graph is in question.
/// </summary>
public class GraphScript : MonoBehaviour
{
    public GameObject Title;
    public GameObject PlottingPointPrefab;  // Point on the graph
    public GameObject ElapsedTimeText;
    private GameObject GraphBackground;  // Contains MaskWindow as a child
    private List<GameObject> Point = new List<GameObject>();  // Holds all points on the graph
    private List<GameObject> RedundantPoint = new List<GameObject>(); // Holds all points that are outside the graph window
    private float GraphSizeX, GraphSizeY, GraphScaleX, GraphScaleY, Difference;
    private Vector2 InitialBackgroundPosition; // Position
    private Vector2 InitialBackgroundSize;  // Initial background size
    ProjectileScript ProjScript;
    RectTransform BackgroundRect;
    string ProjAttribute;  // The projectile attribute that is plotting on the y-axis of the graph.
    float StartTime;
    bool Simulating;
    char Axis;
    RectTransform GraphMaskWindow;
    private GUIScript gUIScript;

    void OnEnable()
    {
        Title.SetActive(false);
        gUIScript = GameObject.Find("/Canvas").GetComponent<GUIScript>();
        Simulating = false;
        GUIScript.OnSimulate += StartPlotting;
        GUIScript.OnSimulateEnd += OnEnd;
        GraphMaskWindow = transform.GetChild(0).gameObject.GetComponent<RectTransform>();
        GraphBackground = transform.GetChild(0).GetChild(0).gameObject;
        BackgroundRect = GraphBackground.GetComponent<RectTransform>();
        InitialBackgroundPosition = BackgroundRect.position;
        GraphScaleX = 40;  // Cold coded graph scale, may change depending on assembly size and weight
        GraphScaleY = 20;
        InitialBackgroundSize = new Vector2(GraphMaskWindow.rect.width - 10, GraphMaskWindow.rect.height - 10);
        ProjAttribute = "Displacement";
        Axis = 'x';

    }

    void OnDisable()
    {
        GUIScript.OnSimulate -= StartPlotting;
        GUIScript.OnSimulateEnd -= OnEnd;
    }

    public void OnEnd()
    {
        Simulating = false;
    }

    /// <summary>
    /// Plots a new point on the graph based off the respective Projectile Attribute assigned in the editor panels.
    /// </summary>
    private void PlotPoint(float Value, float time)
    {
        // Adjusts extent of graph and scale based off the amount of time elapsed
        if (time * GraphScaleX / GraphSizeX > 1)
        {

            // Extends the Background's size to accomodate the expanding graph line.
            float accamulationofTime = time * GraphScaleX / GraphSizeX * GraphScaleX;  // Based off the current time and accomodates for the scale of the graph
            // Difference accumulates across calls, so the background keeps widening as time goes
            // on.
            Difference = Difference + accamulationofTime;
            BackgroundRect.sizeDelta = new Vector2(Difference, 0);
            // Shifts left by half the growth to keep the newest points in view.
            BackgroundRect.transform.Translate(-new Vector2(accamulationofTime / 2, 0));

            // Resets the size of the Graph window and up Lastly adds to the list of redundant points that SHOULD be OFFSCREEN
            GraphSizeX = BackgroundRect.rect.width;
            // Points that have scrolled off are added to a pool here, and the pool is reused when
            // plotting.
            RedundantPoint = RedundantPoint.Concat(LocateRedundantPoints(time * GraphScaleX)).ToList();
        }

        // Rescales the graph as it approaches the top or bottom.
        if (Mathf.Abs(Value * GraphScaleY / (GraphSizeY / 2)) > 1)
        {
            // Scales so the current value lands exactly on the edge. For example, with a value of
            // 30, a scale of 20 and a height of 400: 600/200 = 3, so the new scale is 20/3 ≈ 6.7.
            GraphScaleY = ScaleVertically(GraphScaleY * (1f / Mathf.Abs(Value * GraphScaleY / (GraphSizeY / 2))), GraphScaleY);
        }

        // Plots a new point by looking at existing points before instantiating a new one
        GameObject pnt;  // Place holder, used so that we can remove the point from redundantpoint list without removing it from point list
        if (RedundantPoint.Count != 0)
        {
            // Reuses an offscreen point instead of making a new one; it stays in Point, so it is
            // rescaled along with the rest.
            pnt = RedundantPoint[0];
            RedundantPoint.Remove(pnt);
            RedundantPoint.TrimExcess();
        }
        else
        {
            pnt = Instantiate(PlottingPointPrefab);
            pnt.transform.SetParent(transform.GetChild(0).GetChild(0));
            // Only newly made points are added to Point, so Point holds every point exactly once.
            Point.Add(pnt);
        }

        // Position of plotted points
        RectTransform PointRectPos = pnt.GetComponent<RectTransform>();
        Vector2 position = new Vector2((time * GraphScaleX), (Value * GraphScaleY));
        PointRectPos.anchoredPosition = position;
    }

    /// <summary>
    /// Scales all points by a certain amount.
    /// </summary>
    private float ScaleVertically(float newScale, float currentScale)
    {
        for (int i = 0; i < Point.Count; i++)
        {
            RectTransform rt = Point[i].GetComponent<RectTransform>();
            // Divides by the old scale and multiplies by the new one, which keeps all existing
            // points consistent with the new scale.
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, rt.anchoredPosition.y / currentScale * newScale);
        }

        return newScale;
    }

    /// <summary>
    /// Finds all points that are offscreen based off the extent of the background size.
    /// </summary>
    private List<GameObject> LocateRedundantPoints(float currentTime)
    {
        List<GameObject> pnt = new List<GameObject>();  // Returning list
        // Filters against the current pool so the caller's Concat does not add a point twice.
        List<GameObject> pnts = new List<GameObject>(Point);  // List of points that isn't currenlt redundant
        for (int i = 0; i < Point.Count; i++)
        {
            if (RedundantPoint.Contains(Point[i]))
            {
                pnts.Remove(Point[i]);
            }
        }

        pnts.TrimExcess();
        for (int i = 0; i < pnts.Count; i++)
        {
            RectTransform rt = pnts[i].GetComponent<RectTransform>();
            // Compares in the same units as anchoredPosition.x, which is time multiplied by
            // GraphScaleX.
            if (rt.anchoredPosition.x < currentTime - InitialBackgroundSize.x)
            {
                pnt.Add(pnts[i]);
            }
        }

        return pnt;
    }

    /// <summary>
    /// Reintializes everything and starts plotting.
    /// </summary>
    public void StartPlotting()
    {
        Title.GetComponentInChildren<Text>().text = ProjAttribute;
        Title.SetActive(true);
        // Cleared before Simulating is set to true, so a new run starts with an empty, resized
        // background.
        ClearGraph();
        Simulating = true;
        Difference = 0;
        StopAllCoroutines(); // Ends the last run's loop if it is still waiting, so one loop plots
        StartCoroutine(PlotPoints());
    }

    /// <summary>
    /// Removes all points from the graph.
    /// </summary>
    private void ClearGraph()
    {
        foreach (GameObject pnt in Point)
        {
            // Destroy is deferred to the end of the frame, while the list is cleared right away.
            Destroy(pnt);
        }
        Point.Clear();
        RedundantPoint.Clear();

        // Resets things
        GraphBackground.GetComponent<RectTransform>().position = InitialBackgroundPosition;
        BackgroundRect.sizeDelta = new Vector2(0, 0);
        GraphSizeX = GraphMaskWindow.rect.width;
        GraphSizeY = GraphMaskWindow.rect.height;
        GraphScaleY = 20;
    }

    private IEnumerator PlotPoints()
    {
        StartTime = Time.fixedTime;
        // Indexes character 13 of the object name, so any name 13 characters or shorter throws
        // here.
        Debug.Log("Plotting Points on Graph " + gameObject.name[13]);
        // Waits one frame so the cleared layout is in place before the first point is plotted.
        yield return new WaitForEndOfFrame();
        // With no projectile set, nothing is plotted and the title is hidden again.
        if (ProjScript != null)
        {
            while (Simulating)
            {

                // When it is displacement, velocity, acceleration
                switch (ProjAttribute)
                {
                    case "Displacement":
                        PlotPoint(ProjScript.GetDisplacement(Axis), Time.fixedTime - StartTime);
                        break;
                    case "Velocity":
                        PlotPoint(ProjScript.GetVelocity(Axis), Time.fixedTime - StartTime);
                        break;
                    case "Acceleration":
                        PlotPoint(ProjScript.GetAcceleration(Axis), Time.fixedTime - StartTime);
                        break;
                    case "Force":
                        PlotPoint(ProjScript.GetForce(Axis), Time.fixedTime - StartTime);
                        break;
                    default:
                        Debug.Log("Fatal Error: Mode not found");
                        break;
                }

                yield return new WaitForSeconds(0.1f);
                yield return null;
            }
        }
        else
        {
            Debug.Log("Error plotting graph " + gameObject.name[13]);
        }
        Title.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Sets the Projectile which this graph should plot.
    /// </summary>
    public void SetProjectile(GameObject projectile)
    {
        if (projectile != null)
        {
            ProjScript = projectile.GetComponent<ProjectileScript>();
        }
        else
        {
            Debug.Log("Fatal Error");
        }
    }

    /// <summary>
    /// Sets the projectile attribute which this graph should plot.
    /// </summary>
    public void SetAttribute(GameObject dropdown)
    {
        Dropdown Listener = dropdown.GetComponent<Dropdown>();
        // The dropdown option text must match one of the case labels in PlotPoints exactly, or
        // nothing is plotted.
        ProjAttribute = Listener.options[Listener.value].text;
    }

    public void SetAxis(GameObject dropdown)
    {
        Dropdown Listener = dropdown.GetComponent<Dropdown>();
        Debug.Log(Listener.captionText.ToString());
        // Only the first character of the option text is kept, so option labels must begin with
        // the axis letter.
        Axis = Listener.options[Listener.value].text[0];
    }

    public IEnumerator setElapsedTimeText()
    {
        Text ELTtext = ElapsedTimeText.GetComponent<Text>();  // Text for Elapsed Time
        while (Simulating)
        {
            // Rounds to two decimals. For example, 3.14159 becomes 314.159, rounds to 314, and
            // gives 3.14.
            ELTtext.text = (Mathf.Round((Time.fixedTime - StartTime) * 100) / 100).ToString();
            yield return null;
        }

        yield return null;
    }
}
