using System;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;

/// <summary>
/// The line of one path seen by one viewer: the path sampled over the last period up to the
/// current date, relative to its focus, kept up to date as the date moves.
/// </summary>
public class Trajectory
{
	/// <summary>
	/// Periods from this on belong to open paths (a mission's data span); a line draws at most
	/// this many days.
	/// </summary>
	public const double MaxPeriod = 1e6;

	const int PointsPerPeriod = 256;

	readonly ITrajectoryObject obj;
	readonly SkyViewerScript viewer;
	readonly double dotPart;
	readonly Color lineColor;
	readonly Color dotColor;

	/// <summary>
	/// Sample i lies at baseJD + i * step.
	/// </summary>
	readonly IndexedDeque<Vector3D> points = new IndexedDeque<Vector3D>();
	double baseJD;
	double step;
	bool sampled;
	Vector3D meshCurrent;

	public Trajectory(ITrajectoryObject obj, SkyViewerScript viewer, LineMesh line, double dotPart, Color lineColor, Color dotColor)
	{
		this.obj = obj;
		this.viewer = viewer;
		this.dotPart = dotPart;
		this.lineColor = lineColor;
		this.dotColor = dotColor;
		Line = line;
		line.trajectoryObject = obj;
	}

	public LineMesh Line { get; private set; }

	public float Alpha { get; set; }

	/// <summary>
	/// The orrery scale of the line; the path is sampled unscaled.
	/// </summary>
	public float TransformScale
	{
		get { return Line.transform.localScale.x; }
		set { Line.transform.localScale = Vector3.one * value; }
	}

	/// <summary>
	/// Fades the line by the viewer's measure, resamples the path where the date has moved and
	/// places the line. force rebuilds the samples.
	/// </summary>
	public void Update(bool force)
	{
		Alpha = viewer.TrajectoryAlpha(obj);
		bool visible = Alpha > 0;
		if (Line.gameObject.activeSelf != visible)
			Line.gameObject.SetActive(visible);
		if (!visible)
			return;

		double jd = TimeManager.Instance.JD + obj.TrajectoryTimeShift;
		double period = obj.TrajectoryPeriod(jd);
		double newStep = Math.Min(period, MaxPeriod) / PointsPerPeriod;
		if (!(newStep > 0))
		{
			Line.gameObject.SetActive(false);
			return;
		}

		bool changed = false;
		double now = Math.Floor((jd - baseJD) / step);
		if (force || !sampled || Math.Abs(newStep - step) > 0.01 * step ||
			now < points.FirstIndex - PointsPerPeriod || now > points.FirstIndex + points.Count + PointsPerPeriod)
		{
			step = newStep;
			baseJD = jd;
			now = 0;
			points.Clear(-PointsPerPeriod);
			sampled = true;
		}

		int current = (int)now;
		while (points.Count > 0 && points.FirstIndex < current - PointsPerPeriod)
		{
			points.RemoveFirst();
			changed = true;
		}
		while (points.Count > 0 && points.FirstIndex + points.Count - 1 > current + 1)
		{
			points.RemoveLast();
			changed = true;
		}
		if (points.Count == 0)
			points.Clear(current - PointsPerPeriod);
		while (points.FirstIndex + points.Count - 1 < current + 1)
		{
			points.AddLast(Sample(points.FirstIndex + points.Count));
			changed = true;
		}
		while (points.FirstIndex > current - PointsPerPeriod)
		{
			points.AddFirst(Sample(points.FirstIndex - 1));
			changed = true;
		}

		Line.AllowToBeCycled(period < MaxPeriod);
		Material material = Line.meshRenderer.material;
		material.SetColor("_Color", new Color(lineColor.r, lineColor.g, lineColor.b, lineColor.a * Alpha));
		material.SetColor("_DotColor", new Color(dotColor.r, dotColor.g, dotColor.b, dotColor.a * Alpha));
		material.SetFloat("_DotPart", (float)dotPart);

		Vector3D focus = obj.TrajectoryFocus(jd, viewer, true);
		if (changed)
		{
			meshCurrent = obj.TrajectoryPosition(jd, false);
			Line.GenerateMesh(points, points.FirstIndex, current - PointsPerPeriod, current, meshCurrent, focus);
		}
		else
		{
			Line.RefreshParameters(points.FirstIndex, current - PointsPerPeriod, current, meshCurrent, focus);
		}
	}

	Vector3D Sample(int index)
	{
		return obj.TrajectoryPosition(baseJD + index * step, false);
	}
}
