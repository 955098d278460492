/*
 * Declares inspector settings for a windowed traffic view, covering window size, view distance,
 * colours for the window, lanes, labels and each kind of car, and the car marker size. It also
 * holds cached layout values for the view: window corners, track and lane widths, lane counts,
 * finish distance and the visible track range.
 */
using UnityEngine;

/// <summary>
/// RequireComponent makes Unity add a CarsManager to the same GameObject whenever this component is
/// added.
/// </summary>
[RequireComponent(typeof (CarsManager))]
public class DebugTrafficViewer : MonoBehaviour
{
    private CarsManager m_carsManager;
    protected bool m_isPaused;
    #region GUI
    [Header("Gui settings")]
    public int windowHeightPercent = 20;
    public int playerPosWindowPercent = 10;
    public int windowViewDistance = 2000;
    public Color wndFoneColor = Color.blue;
    public Color wndLineColor = Color.yellow;
    public Color laneColor = Color.yellow;
    public Color labelsColor = Color.red;
    [Header("Cars colors")]
    public Color carPlayerColor = Color.yellow;
    public Color carRivalColor = Color.blue;
    public Color carPoliceColor = Color.red;
    public Color carTrafficColor = Color.gray;
    public Color sectorsColor = Color.blue;
    [Space]
    public Vector2 viewCarSize = new Vector2(10f, 6f);
    [Space]
    public float middleLineWidth = 0.2f;
    public float middleLineFactor = 1.0f;

    private const float m_labelXOffset = 5f;
    private const float m_labelYOffset = -20f;
    private const float m_spawnLinePushDistance = 100f;

    private float m_viewRoadWidth;
    private Vector2 m_wndLeftTop;
    private Vector2 m_wndRightBottom;
    private float m_trackWidth;
    private int m_lanes;
    private int m_oppositeLanes;
    private float m_finishDistance;
    private float m_viewLaneWidth;

    #endregion
    protected RangeF m_trackViewRange = new RangeF();
}
