/*
 * Shows a preview of the current stage's track map and statistics while the game is paused.
 * OnActivate pauses the game, builds a TrackMinimapBuilder from the scene's TrackBuilder to fit
 * the viewport, and writes length, path and height statistics into text fields whose authored text
 * serves as the format string. On every OnGUI call the map is drawn with immediate-mode GL: start
 * and finish markers, then road quads coloured by height, then a height-colour legend.
 * OnDeactivate unpauses.
 */
using UI.Context;
using UnityEngine;
using MapBuilder;
using TMPro;
using Minimap;

public class UIStageMapPreviewContext : BaseContext
{
	[Header("Stage info")]
	public TextMeshProUGUI stageLengthInfo;
	public TextMeshProUGUI stagePath;
	public TextMeshProUGUI stageNumber;

	[Header("Stage heights")]
	public TextMeshProUGUI finishHeight;
	public TextMeshProUGUI minHeight;
	public TextMeshProUGUI maxHeight;
	public TextMeshProUGUI avgHeight;

	[Header("Render options")]
	public Material material;
	public RectTransform viewport;
	public float padding;

	/// <summary>
	/// Half width of the road quads in pixels; the start and finish markers add 20 to it.
	/// </summary>
	public float lineHalfThickness = 6f;

	[DI.Dependency]
	GameManager m_gameManager;

	TrackMinimapBuilder m_minimapBuilder;

	public override void OnActivate()
	{
		base.OnActivate();

		m_gameManager.SetGamePause(true);
		BuildMinimap();

		var stage = RaceContextData.lastStage;

		// Only the track length is rounded with F0; the finish distance uses its default string
		// form.
		stageLengthInfo.text = string.Format("{0} / {1:F0}", m_minimapBuilder.finishDistance, m_minimapBuilder.trackLength);
		stagePath.text = stage.levelResourcePath;

		// The label's current text is the format template, so it must contain {0}; avgHeight also
		// needs {1} for the variance.
		minHeight.text = string.Format(minHeight.text, m_minimapBuilder.minHeight.ToString("F1"));
		maxHeight.text = string.Format(maxHeight.text, m_minimapBuilder.maxHeight.ToString("F1"));
		finishHeight.text = string.Format(finishHeight.text, m_minimapBuilder.finishHeight.ToString("F1"));
		avgHeight.text = string.Format(avgHeight.text, m_minimapBuilder.avgHeight.ToString("F1"), m_minimapBuilder.heightVariance.ToString("F1"));
	}

	private void OnGUI()
	{
		RenderMinimap();
	}

	void BuildMinimap()
	{
		var trackBuilder = FindObjectOfType<TrackBuilder>();
		m_minimapBuilder = new TrackMinimapBuilder(trackBuilder);
		m_minimapBuilder.Build(viewport, padding);
	}

	void RenderMinimap()
	{
		if (material != null)
		{
			GL.PushMatrix();
			material.SetPass(0);
			// Pixel coordinates are used, so track point x and z are drawn directly as screen x
			// and y inside the viewport rectangle.
			GL.LoadPixelMatrix();
			GL.Viewport(m_minimapBuilder.GetViewportRect(viewport));

			RenderStartAndFinishLines();
			RenderMinimapRoad();
			RenderLegend();

			GL.PopMatrix();
		}
	}

	void RenderLegend()
	{
		var clr = Color.white;
		clr.a = 0.25f;

		// A translucent 30 by 210 pixel backdrop at (5, 5), then 100 strips 2 pixels tall stacked
		// from y 10 to 210.
		GL.Begin(GL.QUADS);
		GL.Color(clr);
		GL.Vertex3(5, 5, 0);
		GL.Vertex3(35, 5, 0);
		GL.Vertex3(35, 215, 0);
		GL.Vertex3(5, 215, 0);

		clr.a = 1f;
		const int c_sampleCount = 100;
		for (int i = 0; i < c_sampleCount; ++i)
		{
			// Maps strip i onto -1 to just under 1: i 0 gives -1, i 50 gives 0, i 99 gives 0.98.
			float z = 2f * i / c_sampleCount - 1;
			m_minimapBuilder.SetHeightColor(ref clr, z);
			GL.Color(clr);
			GL.Vertex3(10, 10 + i * 2, 0);
			GL.Vertex3(30, 10 + i * 2, 0);
			GL.Vertex3(30, 10 + (i+1) * 2, 0);
			GL.Vertex3(10, 10 + (i+1) * 2, 0);
		}
		GL.End();
	}

	void RenderStartAndFinishLines()
	{
		var points = m_minimapBuilder.trackPoints;
		// A marker needs a neighbouring point for its direction, so fewer than two points draws
		// nothing.
		if (points.Length < 2)
		{
			return;
		}

		Vector3 perp = Vector3.zero;
		// With the default 6 the markers reach 26 pixels to each side of the track point, wider
		// than the road.
		float halfThickness = lineHalfThickness + 20;

		GL.Begin(GL.LINES);
		//
		// start line
		//
		int startIndex = m_minimapBuilder.startPointIndex;
		// The start marker takes its direction from the next point, the finish marker from the
		// previous one.
		Vector3 A = points[startIndex];
		Vector3 B = points[startIndex + 1];
		Utils.Math.LinearTransformUtils.PerpVectorXZ(A, B, halfThickness, ref perp);
		GL.Color(Color.white);
		GL.Vertex3(A.x + perp.x, A.z + perp.z, 0);
		GL.Vertex3(A.x - perp.x, A.z - perp.z, 0);
		//
		// end line
		//
		int endIndex = m_minimapBuilder.finishPointIndex;
		A = points[endIndex];
		B = points[endIndex - 1];
		Utils.Math.LinearTransformUtils.PerpVectorXZ(B, A, halfThickness, ref perp);
		GL.Color(Color.green);
		GL.Vertex3(A.x + perp.x, A.z + perp.z, 0);
		GL.Vertex3(A.x - perp.x, A.z - perp.z, 0);

		GL.End();
	}

	private void RenderMinimapRoad()
	{
		Vector3 perp = Vector3.zero;
		Vector3[] positions = m_minimapBuilder.trackPoints;
		Color clr = m_minimapBuilder.zeroHeightColor;

		GL.Begin(GL.QUADS);

		// With one point or none the count is zero or negative and no quad is emitted.
		int count = positions.Length - 1;
		for (int i = 0; i < count; i++)
		{
			Vector3 A = positions[i];
			Vector3 B = positions[i + 1];
			Utils.Math.LinearTransformUtils.PerpVectorXZ(A, B, lineHalfThickness, ref perp);

			// Each end of a segment gets its own height colour, so GL blends the colour along the
			// quad.
			m_minimapBuilder.SetHeightColor(ref clr, A);
			GL.Color(clr);
			GL.Vertex3(A.x - perp.x, A.z - perp.z, 0);
			GL.Vertex3(A.x + perp.x, A.z + perp.z, 0);

			m_minimapBuilder.SetHeightColor(ref clr, B);
			GL.Color(clr);
			GL.Vertex3(B.x + perp.x, B.z + perp.z, 0);
			GL.Vertex3(B.x - perp.x, B.z - perp.z, 0);
		}
		GL.End();
	}

	public override void OnDeactivate()
	{
		m_gameManager.SetGamePause(false);
		base.OnDeactivate();
	}
}
