using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;
using Evrerel.SolarWalk;

/// <summary>
/// The trajectory lines shown, per viewer. The lines are copies of one line prefab, placed
/// under one parent object.
/// </summary>
public class TrajectoryManager
{
	public static TrajectoryManager Instance { get; set; }

	readonly Transform parent;
	readonly GameObject linePrefab;
	readonly Dictionary<IViewer, List<ITrajectoryObject>> shown = new Dictionary<IViewer, List<ITrajectoryObject>>();
	readonly Dictionary<IViewer, Dictionary<ITrajectoryObject, Trajectory>> trajectories = new Dictionary<IViewer, Dictionary<ITrajectoryObject, Trajectory>>();

	/// <summary>
	/// linePrefab holds a LineMesh with its MeshFilter and MeshRenderer.
	/// </summary>
	public TrajectoryManager(Transform parent, GameObject linePrefab)
	{
		this.parent = parent;
		this.linePrefab = linePrefab;
	}

	/// <summary>
	/// The paths shown for the viewer. Showing and hiding change this list.
	/// </summary>
	public List<ITrajectoryObject> GetTrajectoryObjects(IViewer viewer)
	{
		List<ITrajectoryObject> list;
		if (!shown.TryGetValue(viewer, out list))
		{
			list = new List<ITrajectoryObject>();
			shown[viewer] = list;
			trajectories[viewer] = new Dictionary<ITrajectoryObject, Trajectory>();
		}
		return list;
	}

	/// <summary>
	/// Null when the path is not shown for the viewer.
	/// </summary>
	public Trajectory GetTrajectory(ITrajectoryObject obj, IViewer viewer)
	{
		Dictionary<ITrajectoryObject, Trajectory> byObject;
		Trajectory trajectory;
		if (obj == null || !trajectories.TryGetValue(viewer, out byObject) || !byObject.TryGetValue(obj, out trajectory))
			return null;
		return trajectory;
	}

	public void ShowTrajectory(ITrajectoryObject obj, SkyViewerScript viewer, string name, double dotPart, Color lineColor, Color dotColor)
	{
		List<ITrajectoryObject> list = GetTrajectoryObjects(viewer);
		if (obj == null || list.Contains(obj))
			return;

		GameObject line = Object.Instantiate(linePrefab);
		line.name = name;
		line.transform.parent = parent;
		var trajectory = new Trajectory(obj, viewer, line.GetComponent<LineMesh>(), dotPart, lineColor, dotColor);
		var solarTrajectory = obj as SolarTrajectoryObject;
		trajectory.TransformScale = solarTrajectory != null ? solarTrajectory.Multiplier : 1;

		list.Add(obj);
		trajectories[viewer][obj] = trajectory;
		trajectory.Update(true);
	}

	public void HideTrajectory(ITrajectoryObject obj, IViewer viewer)
	{
		Trajectory trajectory = GetTrajectory(obj, viewer);
		if (trajectory == null)
			return;
		shown[viewer].Remove(obj);
		trajectories[viewer].Remove(obj);
		Object.Destroy(trajectory.Line.gameObject);
	}

	/// <summary>
	/// Brings every shown line up to date; force resamples all paths.
	/// </summary>
	public void Update(bool force)
	{
		foreach (KeyValuePair<IViewer, List<ITrajectoryObject>> pair in shown)
		{
			Dictionary<ITrajectoryObject, Trajectory> byObject = trajectories[pair.Key];
			for (int i = 0; i < pair.Value.Count; i++)
			{
				byObject[pair.Value[i]].Update(force);
			}
		}
	}
}
