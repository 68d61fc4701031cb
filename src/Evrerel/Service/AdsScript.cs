/*
 * Unity component for interstitial ads: it loads ad ids from a JSON file in streaming assets,
 * keeps an AdCenter, and requests ads again when the screen orientation changes. AdSupported
 * returns false, so Start, UpdateAds and the public TurnInterstitial all return before doing any
 * work, and adCenter and adInfos stay unset. OnDestroy still updates a smoothed session length
 * stored in PlayerPrefs, and CreateAdCenter reads that value as the expected session length.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Evrerel.Service;

using MiniJSON;

namespace Evrerel.Service
{
	public class AdsScript : MonoBehaviour
	{
		const string mediumSessionKey = "MediumSession";
		[SerializeField]
		public string serverURL;
		public Orientation orientation;
		
		void Start () 
		{
			if (!AdSupported)
			{
				return;
			}
			orientation.OrientationChanged += UpdateAds;
			CreateAdCenter();
			UpdateAds();
		}
		
		void OnDestroy()
		{
			SaveSessionLength();
			orientation.OrientationChanged -= UpdateAds;
		}
		
		void CreateAdCenter()
		{
			float expectedSessionLength = PlayerPrefs.GetFloat(mediumSessionKey, 60);
			adCenter = new AdCenter(EvrerelAppIdentifier.appID, serverURL, expectedSessionLength);
			adInfos = LoadInfos();
		}
		
		Dictionary<string, AdInfo> LoadInfos()
		{
			Dictionary<string, AdInfo> adInfos = new Dictionary<string, AdInfo>();
			// Expects a JSON array of objects, each with a non-empty "adID" and "googleID".
			// Entries missing either field are skipped and flagged as an error.
			string adIDsFilePath = Path.Combine(Application.streamingAssetsPath, "ads.json");
			bool error = false;
			
			try
			{
        		string result = Utils.LoadTextFromStreamingAssets(adIDsFilePath);
				
				List<object> sources = MiniJSON.Json.Deserialize(result) as List<object>;
				foreach (object source in sources)
				{
					Dictionary<string, object> dict = source as Dictionary<string, object>;
					string adID = dict["adID"] as string;
					string googleID = dict["googleID"] as string;
					if (string.IsNullOrEmpty(adID) || string.IsNullOrEmpty(googleID))
					{
						error = true;
						continue;
					}
					AdInfo adInfo = new AdInfo(adID, googleID);
					// A duplicate adID makes Add throw; the catch keeps the entries added so far
					// and drops the rest.
					adInfos.Add(adID, adInfo);
				}
			}
			catch (Exception ex)
			{
				error = true;
				Debug.LogError(ex.Message);
			}
			
			if (error || adInfos.Count == 0)
			{
				Analytics.LogEvent("Ad", "Error", "LoadIDs", false);
			}

			return adInfos;
		}
		
		public Func<bool> IsSupported;
		
		public event Action<string> OnAdLoaded;
		
		bool AdSupported
		{
			get
			{
				return false;
			}
		}
		
		AdCenter adCenter;
		Dictionary<string, AdInfo> adInfos;
		
		void SaveSessionLength()
		{
			float expectedSessionLength = PlayerPrefs.GetFloat(mediumSessionKey, 60);
			// Weighted average of five parts old value to one part this run's time. With the
			// default 60 and a 120-second run, (300 + 120) / 6 = 70.
			expectedSessionLength = expectedSessionLength * 5 + Time.realtimeSinceStartup;
			PlayerPrefs.SetFloat(mediumSessionKey, expectedSessionLength / 6);
			
		}
		
		void UpdateAds()
		{
			if (!AdSupported)
			{
				return;
			}
			RequestInterstitials();
		}
		
		void RequestInterstitials()
		{
			foreach (AdInfo info in adInfos.Values)
			{
				RequestInterstitial(info.googleID);
			}
		}
		
		void RequestInterstitial(string googleID)
		{		
		}

		private class AdInfo
		{
			public AdInfo(string adID, string googleID)
			{
				this.adID = adID;
				this.googleID = googleID;
			}
			
			public string adID {get; private set;}
			public int delayed;
			public int shown;
			
			public string googleID {get; private set;}
		}
		
		public void TurnInterstitial(string adID)
		{
			if (!AdSupported)
			{
				return;
			}
			AdInfo info;
			if (!adInfos.TryGetValue(adID, out info))
			{
				return;
			}
			TurnInterstitial(info);
		}
		
		void TurnInterstitial(AdInfo info)
		{
		}
	}
}
