using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Evrerel.Network
{
	/// <summary>
	/// Downloads a URL into a file on a worker thread. The completion runs on the main thread in a
	/// later frame, since the callers touch engine objects and settings.
	/// </summary>
	public class DownloadFile
	{
		/// <summary>
		/// Complete and Completed are one value; callers use both names.
		/// </summary>
		public enum DownloadStatus { Complete, Completed = Complete, NotModified, LoadingError, WriteError }

		static readonly HttpClient client = new HttpClient();
		static readonly ConcurrentQueue<Action> finished = new ConcurrentQueue<Action>();
		static Runner runner;

		/// <summary>
		/// With inBackground the completion runs on the download thread instead of the main thread.
		/// </summary>
		public static void Load(Uri url, string path, Action<DownloadStatus> completion, bool inBackground)
		{
			Start(url, path, completion, inBackground, false);
		}

		/// <summary>
		/// Downloads only a copy newer than the file at path (If-Modified-Since); an unchanged one
		/// gives NotModified and leaves the file as it is.
		/// </summary>
		public static void LoadWithDate(Uri url, string path, Action<DownloadStatus> completion, bool inBackground)
		{
			Start(url, path, completion, inBackground, true);
		}

		static void Start(Uri url, string path, Action<DownloadStatus> completion, bool inBackground, bool withDate)
		{
			if (!inBackground && runner == null)
				runner = new GameObject("DownloadFile").AddComponent<Runner>();
			Task.Run(() => Fetch(url, path, withDate)).ContinueWith(task =>
			{
				Action done = () => { if (completion != null) completion(task.Result); };
				if (inBackground)
					done();
				else
					finished.Enqueue(done);
			});
		}

		static async Task<DownloadStatus> Fetch(Uri url, string path, bool withDate)
		{
			byte[] data;
			DateTimeOffset? lastModified;
			try
			{
				var request = new HttpRequestMessage(HttpMethod.Get, url);
				if (withDate && File.Exists(path))
					request.Headers.IfModifiedSince = File.GetLastWriteTimeUtc(path);
				using (var response = await client.SendAsync(request))
				{
					if (response.StatusCode == HttpStatusCode.NotModified)
						return DownloadStatus.NotModified;
					if (!response.IsSuccessStatusCode)
						return DownloadStatus.LoadingError;
					data = await response.Content.ReadAsByteArrayAsync();
					lastModified = response.Content.Headers.LastModified;
				}
			}
			catch (Exception)
			{
				return DownloadStatus.LoadingError;
			}
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, data);
				// The file carries the server's date, which the next LoadWithDate sends back.
				if (lastModified.HasValue)
					File.SetLastWriteTimeUtc(path, lastModified.Value.UtcDateTime);
			}
			catch (Exception)
			{
				return DownloadStatus.WriteError;
			}
			return DownloadStatus.Complete;
		}

		/// <summary>
		/// Runs the finished downloads' completions each frame.
		/// </summary>
		class Runner : MonoBehaviour
		{
			void Update()
			{
				Action done;
				while (finished.TryDequeue(out done))
					done();
			}
		}
	}
}
