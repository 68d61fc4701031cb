/*
 * Supplies infographic data for a sky object in two parts: text and image item descriptors parsed
 * from a JSON file in streaming assets, and PNG textures for image items, fetched from a server
 * and cached on disk. GetImagesAsync reads the cached version, downloads the current version file
 * and falls back to the cached one on failure. It then tries the cache directory for that version,
 * language, object and pixel scale, and accepts it only if every requested image is present. On a
 * miss it downloads the object's zip, extracts it, deletes it and loads again, this time accepting
 * a partial set. The result is a magnitude-name-to-texture map, or null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Network;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public static class InfographicsProvider
	{
		/// <summary>
		/// Magnitudes whose image names and localization keys gain an "_IMP" suffix when imperial
		/// units are active; CombineImageName and ParseInfographicsItemInfo both consult this set.
		/// </summary>
		private static readonly HashSet<string> magnitudesCanBeInImperialUnits = new HashSet<string>()
		{
			"METEOR_SPEED",
			"DISTANCE_FROM_EARTH",
			"APPARENT_DIAMETER",
			"AVG_DISTANCE_FROM_EARTH",
			"RADIUS",
			"VOLUME",
			"DENSITY",
			"SURFACE",
			"GRAVITY",
			"DISTANCE_FROM_SUN",
			"ORBIT",
			"MASS"
		};
		/// <summary>
		/// Magnitudes that gain "_F" or "_C" depending on the temperature scale.
		/// </summary>
		private static readonly HashSet<string> magnitudesInTemperatureUnits = new HashSet<string>()
		{
			"TEMPERATURE"
		};
		private static readonly string VERSION_FILE_NAME = "version.txt";
		/// <summary>
		/// Server root taken from the INFOGRAPHICS_SERVER_URL environment variable when it is set,
		/// otherwise the built-in default; GetBaseUrl appends "Infographics" to it.
		/// </summary>
		private static readonly string URL_PREFIX = Environment.GetEnvironmentVariable("INFOGRAPHICS_SERVER_URL") ?? "http://localhost:8765";

		public static void GetImagesAsync(
			String objectName,
			IEnumerable<String> magnitudeNames,
			float pixelScale,
			Action<IDictionary<String, Texture2D>> completion)
		{
			// A missing object name or magnitude list still answers through Dispatcher with null,
			// so the callback does not run inside this call.
			if (String.IsNullOrEmpty(objectName) || magnitudeNames == null)
			{
				if (completion != null)
				{
					Dispatcher.Add(() => { completion(null); });
				}
				return;
			}
			var language = Localization.activeLanguageShort;
			// The cached version is captured before the download because a successful
			// DownloadVersion overwrites the same version.txt; this copy is the fallback when the
			// download fails.
			string oldVersion = LoadVersion();
			DownloadVersion(version =>
			{
				if (version == null)
					version = oldVersion;
				// With neither a downloaded nor a cached version there is no path segment to build
				// the cache directory or URL from.
				if (version == null)
				{
					if (completion != null)
						completion(null);
					return;
				}
				var dir = CombineDir(objectName, language, version, pixelScale);
				// The first cache lookup runs on the thread pool with allOrNothing set to true, so
				// a partially filled directory counts as a miss and triggers a download.
				ThreadPool.QueueUserWorkItem((a) =>
				{
					LoadImagesInternal(dir, objectName, magnitudeNames, pixelScale, true, (texMap) =>
					{
						if (texMap == null)
						{
							// The archive is fetched into the cache directory itself, next to
							// where its images will be extracted.
							var url = CombineUrl(objectName, language, version, pixelScale);
							var zipPath = Path.Combine(dir, objectName + ".zip");
							Download(url, zipPath, (isOk) =>
							{
								if (!isOk)
								{
									if (completion != null)
										completion(null);
									return;
								}
								// After extraction the zip is deleted, and the second load passes
								// allOrNothing as false, so images absent from the archive simply
								// become missing keys instead of failing the whole request.
								ThreadPool.QueueUserWorkItem((b) =>
								{
									if (!ExtractFiles(zipPath, dir))
									{
										if (completion != null)
											Dispatcher.Add(() => { completion(null); });
										return;
									}
									FileDelete(zipPath);
									LoadImagesInternal(dir, objectName, magnitudeNames, pixelScale, false, completion);
								});
							});
						}
						else
						{
							if (completion != null)
								completion(texMap);
						}
					});
				});
			});
		}

		/// <summary>
		/// Finds and reads one file per magnitude on the calling thread, then hands texture
		/// creation and the completion to Dispatcher.
		/// </summary>
		private static void LoadImagesInternal(string dir,
			String objectName,
			IEnumerable<String> magnitudeNames,
			float pixelScale,
			bool allOrNothing,
			Action<IDictionary<String, Texture2D>> completion)
		{
			// A missing or unreadable directory yields null, which GetImagesAsync treats as a
			// cache miss.
			var files = Directory.Exists(dir) ? DirectoryGetFiles(dir) : null;
			if (files == null)
			{
				if (completion != null)
					Dispatcher.Add(() => { completion(null); });
				return;
			}
			var nameToData = new Dictionary<String, byte[]>();
			// Variant order is the order of preference. Imperial is tried first only when the user
			// has imperial units, and metric is tried after. Within each, the user's temperature
			// scale comes first, then no temperature suffix. For "TEMPERATURE" with Fahrenheit,
			// this probes "TEMPERATURE_F_&&_…" before "TEMPERATURE_&&_…".
			var isImperialVariants = new List<bool>();
			if (States.isImperial)
				isImperialVariants.Add(true);
			isImperialVariants.Add(false);
			var isFahrenheitVariants = new List<bool?>() { States.isFahrenheit, null };
			int magnitudeCount = 0;
			foreach (var magnitudeName in magnitudeNames)
			{
				// Counted before the lookup, so missing images still count against
				// nameToData.Count. Duplicate names fall on one dictionary key and also leave the
				// two counts unequal.
				magnitudeCount++;
				string path = null;
				foreach (var isImperial in isImperialVariants)
				{
					foreach (var isFahrenheit in isFahrenheitVariants)
					{
						var imageName = CombineImageName(magnitudeName, objectName, pixelScale, isImperial, isFahrenheit);
						path = files.FirstOrDefault(x => Path.GetFileName(x) == imageName);
						if (path != null)
							break;
					}
					if (path != null)
						break;
				}
				if (path == null)
					continue;
				// An unreadable file is logged and skipped, which leaves the count short.
				var data = ReadAllBytes(path);
				if (data != null)
					nameToData[magnitudeName] = data;
			}
			Dispatcher.Add(() =>
			{
				IDictionary<String, Texture2D> result = null;
				// With allOrNothing, any missing or unreadable magnitude gives null. An empty
				// magnitude list gives an empty, non-null map because both counts are zero.
				if (!allOrNothing || (nameToData.Count == magnitudeCount))
					result = CreateTextureMap(nameToData);
				if (completion != null)
					completion(result);
			});
		}


		/// <summary>
		/// Each byte array is decoded into a new texture whose 1x1 starting size is replaced by
		/// LoadImage. Clamp wrap mode keeps sampling from wrapping across the image edges.
		/// </summary>
		private static Dictionary<String, Texture2D> CreateTextureMap(Dictionary<String, byte[]> nameToData)
		{
			var texMap = new Dictionary<String, Texture2D>();
			foreach (var item in nameToData)
			{
				var tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				tex.LoadImage(item.Value);
				tex.wrapMode = TextureWrapMode.Clamp;
				texMap[item.Key] = tex;
			}
			return texMap;
		}
		
		/// <summary>
		/// Only Complete counts as success. Loading and write errors are logged with the URL and
		/// target path, and any other status fails without a log.
		/// </summary>
		private static void Download(string url, string path, Action<bool> completion)
		{
			DownloadFile.Load(new Uri(url), path, (status) =>
			{
				switch (status)
				{
					case DownloadFile.DownloadStatus.Complete:
					{
						if (completion != null)
							completion(true);
						break;
					}
					case DownloadFile.DownloadStatus.LoadingError:
					{
						Debug.LogError("InfographicsProvider.Download: loading error: " + url + " " + path);
						if (completion != null)
							completion(false);
						break;
					}
					case DownloadFile.DownloadStatus.WriteError:
					{
						Debug.LogError("InfographicsProvider.Download: write error: " + url + " " + path);
						if (completion != null)
							completion(false);
						break;
					}
					default:
					{
						if (completion != null)
							completion(false);
						break;
					}
				}
			}, false);
		}

		private static String GetBaseUrl()
		{
			return Path.Combine(URL_PREFIX, "Infographics");
		}

		private static String CombineUrl(string objectName, string language, string version, float pixelScale)
		{
			var suffix = "@" + pixelScale.ToString(CultureInfo.InvariantCulture);
			return Path.Combine(Path.Combine(Path.Combine(GetBaseUrl(), version), language), objectName + suffix + ".zip");
		}

		private static String GetBaseDir()
		{
			return Path.Combine(Application.temporaryCachePath, "Infographics");
		}

		/// <summary>
		/// Mirrors the URL layout under the temporary cache. For example, version "7", language
		/// "en", object "Earth" and scale 2 give …/Infographics/7/en/Earth@2. A new version
		/// therefore gets a fresh directory.
		/// </summary>
		private static String CombineDir(string objectName, string language, string version, float pixelScale)
		{
			var suffix = "@" + pixelScale.ToString(CultureInfo.InvariantCulture);
			return Path.Combine(Path.Combine(Path.Combine(GetBaseDir(), version), language), objectName + suffix);
		}

		private static String CombineImageName(
			string magnitudeName,
			string objectName,
			float pixelScale,
			bool isImperial,
			bool? isFahrenheit)
		{
			if (magnitudesCanBeInImperialUnits.Contains(magnitudeName) && isImperial)
				magnitudeName += "_IMP";
			// A null isFahrenheit adds no suffix, which lets a unit-less temperature image match
			// as the last resort.
			if (magnitudesInTemperatureUnits.Contains(magnitudeName) && isFahrenheit.HasValue)
			{
				if (isFahrenheit.Value)
					magnitudeName += "_F";
				else
					magnitudeName += "_C";
			}
			var suffix = "@" + pixelScale.ToString(CultureInfo.InvariantCulture);
			return magnitudeName + "_&&_" + objectName + suffix + ".png";
		}

		/// <summary>
		/// This helper and the file helpers below turn exceptions into logged errors plus a false
		/// or null return, so the worker-thread callbacks never throw.
		/// </summary>
		static bool ExtractFiles(String zipPath, String dir)
		{
			try
			{
				Zip.ExtractFiles(zipPath, dir);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.Extract: error: " + zipPath + " " + e.Message + " " + e.StackTrace);
			}
			return false;
		}

		static byte[] ReadAllBytes(String path)
		{
			try
			{
				var data = File.ReadAllBytes(path);
				return data;
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.ReadAllBytes: error: " + path + " " + e.Message + " " + e.StackTrace);
			}
			return null;
		}

		static String ReadAllText(String path)
		{
			string s = null;
			try
			{
				s = File.ReadAllText(path);
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.ReadAllText: error: " + e.Message + " " + e.StackTrace);
			}
			return s;
		}

		static bool WriteAllText(String path, String text)
		{
			if (path == null || text == null)
				return false;
			try
			{
				File.WriteAllText(path, text);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.WriteAllText: error: " + e.Message + " " + e.StackTrace);
			}
			return false;
		}

		static bool FileDelete(String path)
		{
			if (path == null)
				return false;
			try
			{
				File.Delete(path);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.FileDelete: error: " + e.Message + " " + e.StackTrace);
			}
			return false;
		}


		static String[] DirectoryGetFiles(String dir)
		{
			String[] files = null;
			try
			{
				files = Directory.GetFiles(dir);
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.DirectoryGetFiles: error: " + e.Message + " " + e.StackTrace);
			}
			return files;
		}
		
		/// <summary>
		/// Reads version.txt from the cache root and trims it; a missing, unreadable or blank file
		/// gives null.
		/// </summary>
		static String LoadVersion()
		{
			var path = Path.Combine(GetBaseDir(), VERSION_FILE_NAME);
			if (!File.Exists(path))
				return null;
			var str = ReadAllText(path)?.Trim();
			return string.IsNullOrEmpty(str) ? null : str;
		}
		
		static void SaveVersion(String version)
		{
			WriteAllText(Path.Combine(GetBaseDir(), VERSION_FILE_NAME), version);
		}

		/// <summary>
		/// Downloads into the same path LoadVersion reads, then rereads it; a failed download
		/// reports null and the caller falls back to the earlier cached value.
		/// </summary>
		static void DownloadVersion(Action<String> completion)
		{
			Download(Path.Combine(GetBaseUrl(), VERSION_FILE_NAME), Path.Combine(GetBaseDir(), VERSION_FILE_NAME), (isOk) =>
			{
				String version = null;
				if (isOk)
					version = LoadVersion();
				if (completion != null)
					completion(version);
			});
		}

		/// <summary>
		/// Returns null for a null object, a missing kind, a missing file or a JSON root that is
		/// not a list. Invalid elements are skipped, so the returned list may be empty.
		/// </summary>
		public static ICollection<InfographicsItemInfo> GetInfographicsItems(IInfoObject iObject)
		{
			if (iObject == null)
				return null;

			var infographicsKind = iObject.GetInfographicsKind();
			if (infographicsKind == null)
				return null;

			var path = Path.Combine(Application.streamingAssetsPath, Path.Combine("Info", Path.Combine("Infographics", infographicsKind + ".json")));
			var jsonStr = Utils.LoadTextFromStreamingAssets(path);

			if (jsonStr == null)
				return null;

			var deserialized = (MiniJSON.Json.Deserialize(jsonStr));
			if (deserialized == null)
			{
				Debug.LogError("InfographicsProvider.GetInfographicsItems: failed to deserialize data. ");
				return null;
			}
			var jsonRoot = deserialized as List<object>;
			if (jsonRoot == null)
			{
				Debug.LogError("InfographicsProvider.GetInfographicsItems: Info root is not a list. ");
				return null;
			}

			var itemsInfo = new List<InfographicsItemInfo>();

			foreach (var elem in jsonRoot)
			{
				var itemInfo = ParseInfographicsItemInfo(elem, iObject);
				if (itemInfo != null)
					itemsInfo.Add(itemInfo);
			}

			return itemsInfo;
		}

		/// <summary>
		/// Requires a string "name" and a "type" of exactly "text" or "image"; anything else is
		/// logged and dropped.
		/// </summary>
		private static InfographicsItemInfo ParseInfographicsItemInfo(object obj, IInfoObject iObject)
		{
			var rawData = obj as Dictionary<string, object>;
			if (rawData == null)
			{
				Debug.LogError("InfographicsProvider.ParseInfographicsItemInfo: Info root is not a dictionary. ");
				return null;
			}
			object objName = null;
			rawData.TryGetValue("name", out objName);
			var name = objName as string;
			if (name == null)
			{
				Debug.LogError("InfographicsProvider.ParseInfographicsItemInfo: No name. ");
				return null;
			}
			object objType = null;
			rawData.TryGetValue("type", out objType);
			var type = objType as string;
			if (type == null)
			{
				Debug.LogError("InfographicsProvider.ParseInfographicsItemInfo: No type. ");
				return null;
			}
			if (type != "text" && type != "image")
			{
				Debug.LogError("InfographicsProvider.ParseInfographicsItemInfo: Wrong type value: " + type);
				return null;
			}
			var itemType = InfographicsItemType.Text;
			if (type == "image")
				itemType = InfographicsItemType.Image;

			var result = new InfographicsItemInfo(){ Name = name, Type = itemType };

			result.LocalizedName = Localization.Localize(name + "_TAG_NAME", "infotags");
			
			// The value key gets a unit suffix only when one applies. For example, "RADIUS" under
			// imperial units for tag "Mars" becomes "RADIUS_IMP_TAG_VALUE_Mars". Metric
			// imperial-capable magnitudes keep a null key and go straight to the computed value.
			string localizationKey = null;
			if (magnitudesCanBeInImperialUnits.Contains(name) && States.isImperial)
				localizationKey = name + "_IMP";
			if (magnitudesInTemperatureUnits.Contains(name))
			{
				if (States.isFahrenheit)
					localizationKey = name + "_F";
				else
					localizationKey = name + "_C";
			}
			if (localizationKey != null)
			{
				localizationKey = localizationKey + "_TAG_VALUE_" + iObject.tag;
				result.LocalizedValue = Localization.Localize(localizationKey, "info");
				// Localize handing back the key itself is taken as "no entry", which falls through
				// to the object's own value.
				if (result.LocalizedValue == localizationKey)
					result.LocalizedValue = null;
			}
			// The computed value comes from the object using TimeManager's JD, the sun object and
			// the navigator.
			if (result.LocalizedValue == null)
				result.LocalizedValue = iObject.GetValueForKey(name, TimeManager.Instance.JD, Objects.sun, SkyCore.navigator);
			// Text items are always kept, with blanks for untranslated parts. Image items are
			// dropped when either the label or the value is unresolved.
			if (itemType == InfographicsItemType.Text)
			{
				if (string.IsNullOrEmpty(result.LocalizedName) || result.LocalizedName == name + "_TAG_NAME")
					result.LocalizedName = string.Empty; // show text tag as is
				if (String.IsNullOrEmpty(result.LocalizedValue))
					result.LocalizedValue = string.Empty; // show text tag as is
			}
			else
			{
				if (string.IsNullOrEmpty(result.LocalizedName) || result.LocalizedName == name + "_TAG_NAME")
					return null; // skip the item
				if (String.IsNullOrEmpty(result.LocalizedValue))
					return null; // skip the item
			}
			
			return result;
		}
	}
}
