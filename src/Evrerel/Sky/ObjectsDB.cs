using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// The object catalogue in SQLite. The database file is built on first open from the SQL
	/// text shipped as StreamingAssets/*.sql (run in name order), and built again when any of
	/// those files is newer than it. Tables are named after the classes whose rows they hold.
	/// </summary>
	public static class ObjectsDB
	{
		const string FileName = "objects.db";

		static SQLiteConnection _db;

		/// <summary>
		/// Raised after a server refresh with the ellipticals it inserted, updated and removed.
		/// </summary>
		public static Action<List<EllipticalObject>, List<EllipticalObject>, List<EllipticalObject>> OnUpdateEllipticals;

		static SQLiteConnection DB
		{
			get
			{
				if (_db == null)
				{
					_db = Open();
				}
				return _db;
			}
		}

		static SQLiteConnection Open()
		{
			string path = Path.Combine(Application.persistentDataPath, FileName);
			string[] sqlFiles = Directory.GetFiles(Application.streamingAssetsPath, "*.sql");
			Array.Sort(sqlFiles, StringComparer.Ordinal);
			DateTime newest = sqlFiles.Select(File.GetLastWriteTimeUtc).DefaultIfEmpty(DateTime.MinValue).Max();
			if (!File.Exists(path) || File.GetLastWriteTimeUtc(path) < newest)
			{
				Build(path, sqlFiles);
			}
			return new SQLiteConnection(path);
		}

		/// <summary>
		/// Builds into a file of its own and moves it into place, so a reader never opens a
		/// half-built database.
		/// </summary>
		static void Build(string path, string[] sqlFiles)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string building = path + "." + Guid.NewGuid().ToString("N");
			using (var db = new SQLiteConnection(building))
			{
				foreach (string file in sqlFiles)
				{
					int rc = SQLitePCL.raw.sqlite3_exec(db.Handle, File.ReadAllText(file), null, null, out string error);
					if (rc != SQLitePCL.raw.SQLITE_OK)
					{
						throw SQLiteException.New((SQLite3.Result)rc, Path.GetFileName(file) + ": " + error);
					}
				}
			}
			File.Move(building, path, true);
		}

		/// <summary>
		/// The Sun, planets, moons and the Pluto system, parents before their moons.
		/// </summary>
		public static IEnumerable<PlanetObject> PlanetObject()
		{
			return DB.Query<PlanetObject>("SELECT * FROM PlanetObject ORDER BY rowid");
		}

		public static IEnumerable<Constellation> ConstellationObjects()
		{
			var list = DB.Query<Constellation>("SELECT * FROM Constellation");
			list.ForEach(x => x.UpdateRealPosition());
			return list;
		}

		public static IEnumerable<DeepSpaceObject> DeepSpaceObjects()
		{
			var list = DB.Query<DeepSpaceObject>("SELECT * FROM DeepSpaceObject");
			list.ForEach(x => x.UpdateRealPosition());
			return list;
		}

		public static IEnumerable<Meteor> MeteorObjects()
		{
			var list = DB.Query<Meteor>("SELECT * FROM Meteor");
			list.ForEach(x => x.UpdateRealPosition());
			return list;
		}

		/// <summary>
		/// The stars that have a proper name.
		/// </summary>
		public static IEnumerable<Star> StarNamedObjects()
		{
			var list = DB.Query<Star>("SELECT * FROM Star WHERE name <> ''");
			list.ForEach(x => x.UpdateRealPosition());
			return list;
		}

		public static IEnumerable<EllipticalObject> EllipticalObjects()
		{
			return DB.Query<EllipticalObject>("SELECT * FROM EllipticalObject ORDER BY rowid");
		}

		/// <summary>
		/// Null when there is no such row.
		/// </summary>
		public static EllipticalObject GetElliptical(int id)
		{
			return DB.Query<EllipticalObject>("SELECT * FROM EllipticalObject WHERE id = ?", id).FirstOrDefault();
		}

		/// <summary>
		/// The layers of a body from the core outwards.
		/// </summary>
		public static List<InteriorObject> GetInteriorObjectsBySolarObject(SolarObject solarObject)
		{
			return DB.Query<InteriorObject>("SELECT * FROM InteriorObject WHERE parentID = ? ORDER BY layer", solarObject.id);
		}

		/// <summary>
		/// Null when the catalogue does not know the satellite.
		/// </summary>
		public static SatelliteObject GetSatellite(int noradID)
		{
			return DB.Query<SatelliteObject>("SELECT * FROM SatelliteObject WHERE noradID = ?", noradID).FirstOrDefault();
		}

		public static List<OrbitMissionObject> OrbitMissionObjectsByPlanet(SolarObject parent)
		{
			return DB.Query<OrbitMissionObject>("SELECT * FROM OrbitMissionObject WHERE parent = ?", parent.id);
		}

		public static List<LandingMissionObject> LandingMissionObjectsByPlanet(SolarObject parent)
		{
			return DB.Query<LandingMissionObject>("SELECT * FROM LandingMissionObject WHERE parent = ?", parent.id);
		}

		public static List<PassingMissionObject> PassingMissionObjectsByPlanet(SolarObject parent)
		{
			return DB.Query<PassingMissionObject>("SELECT * FROM PassingMissionObject WHERE parent = ?", parent.id);
		}

		/// <summary>
		/// The tags of the missions at a body (orbiting, landed on or passing it).
		/// </summary>
		public static IEnumerable<string> MissionsTags(SolarObject parent)
		{
			return DB.Query<MissionObject>("SELECT id FROM OrbitMissionObject WHERE parent = ? UNION SELECT id FROM LandingMissionObject WHERE parent = ? UNION SELECT id FROM PassingMissionObject WHERE parent = ?",
			                               parent.id, parent.id, parent.id).Select(x => x.id == 0 ? "Santa" : x.id.ToString());
		}

		/// <summary>
		/// The model a mission shows on a segment: the modelTag of its row for the segment's
		/// parent body. Null when the catalogue has none.
		/// </summary>
		public static string MissionModelTag(int id, SolarOrbit orbit)
		{
			if (orbit == null || orbit.parent == null)
			{
				return null;
			}
			SolarObject parent = Objects.Instance.solarObjects.Find(x => x.baseObject == orbit.parent);
			if (parent == null)
			{
				return null;
			}
			return DB.Query<MissionObject>("SELECT modelTag FROM OrbitMissionObject WHERE id = ? AND parent = ? UNION ALL SELECT modelTag FROM LandingMissionObject WHERE id = ? AND parent = ? UNION ALL SELECT modelTag FROM PassingMissionObject WHERE id = ? AND parent = ?",
			                               id, parent.id, id, parent.id, id, parent.id).Select(x => x.modelTag).FirstOrDefault(x => !string.IsNullOrEmpty(x));
		}

		/// <summary>
		/// Stores the asteroids and comets the server sent: a row of the same id and type is
		/// replaced, a new one added, and a row an earlier refresh wrote that the server no longer
		/// lists is removed. Then OnUpdateEllipticals gets the three lists.
		/// </summary>
		public static void UpdateEllipticalsFromServer(List<EllipticalObject> ellipticals)
		{
			var inserted = new List<EllipticalObject>();
			var updated = new List<EllipticalObject>();
			var removed = new List<EllipticalObject>();
			DB.RunInTransaction(() => {
				var stored = DB.Query<EllipticalObject>("SELECT * FROM EllipticalObject");
				foreach (EllipticalObject e in ellipticals)
				{
					int deleted = DB.Execute("DELETE FROM EllipticalObject WHERE id = ? AND type = ?", e.id, (int)e.type);
					DB.Insert(e);
					(deleted > 0 ? updated : inserted).Add(e);
				}
				foreach (EllipticalObject old in stored)
				{
					if (old.fromServer && !ellipticals.Any(x => x.id == old.id && x.type == old.type))
					{
						DB.Execute("DELETE FROM EllipticalObject WHERE id = ? AND type = ?", old.id, (int)old.type);
						removed.Add(old);
					}
				}
			});
			if (OnUpdateEllipticals != null)
			{
				OnUpdateEllipticals(inserted, updated, removed);
			}
		}
	}
}
