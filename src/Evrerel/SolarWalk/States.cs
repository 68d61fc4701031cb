/*
 * Keeps app-wide settings as static fields and persists them in PlayerPrefs under fixed keys. Load
 * replaces each field with its stored value, falling back to the same default as the field
 * initializer. Save writes every field back, with booleans stored as the ints 1 and 0.
 */
using UnityEngine;

namespace Evrerel.SolarWalk
{
	public class States
	{
		public static float magnitude = 0.5f;
		public static bool isOrreryMode;
		public static bool isSounds = true;
		public static bool isMusic = true;
		public static bool isPlanetSounds = true;
		public static bool isImperial;
		public static bool isFahrenheit;
		public static bool isOrbits = true;
		public static bool isArtificialObjects = true;
		public static bool isCaptions = true;
		public static bool shouldShowTutorial = true;
		public static bool isStarsSelectable = true;
		public static bool isCalendarNotificationOn = true;
		public static bool isVisualEffects = true;

		/// <summary>
		/// These strings are the PlayerPrefs names; renaming one makes the value stored under the
		/// old name unreachable, so Load returns the default instead.
		/// </summary>
		static string magnitudeKey = "Magnitude";
		static string isOrreryModeKey = "OrreryMode";
		static string isSoundsKey = "Sounds";
		static string isMusicKey = "Music";
		static string isPlanetSoundsKey = "PlanetSounds";
		static string isImperialKey = "Imperial";
		static string isFahrenheitKey = "Fahrenheit";
		static string isOrbitsKey = "Orbits";
		static string isArtificialObjectsKey = "ArtificialObjects";
		static string isCaptionsKey = "Captions";
		static string shouldShowTutorialKey = "ShouldShowTutorial";
		static string isStarsSelectableKey = "StarsSelectable";
		static string isCalendarNotificationOnKey = "CalendarNotificationOn";
		static string isVisualEffectsKey = "VisualEffects";

		static bool LoadBool( string key, bool defaultValue )
		{
			// Only a stored 1 reads as true, so any other stored int, such as 2, reads as false.
			return PlayerPrefs.GetInt( key, defaultValue ? 1 : 0 ) == 1;
		}

		static void SaveBool( string key, bool value )
		{
			PlayerPrefs.SetInt( key, value ? 1 : 0 );
		}

		public static void Load()
		{
			magnitude = PlayerPrefs.GetFloat( magnitudeKey, 0.5f );
			isOrreryMode = LoadBool( isOrreryModeKey, false );
			isSounds = LoadBool( isSoundsKey, true );
			isMusic = LoadBool( isMusicKey, true );
			isPlanetSounds = LoadBool( isPlanetSoundsKey, true );
			isImperial = LoadBool( isImperialKey, false );
			isFahrenheit = LoadBool( isFahrenheitKey, false );
			isOrbits = LoadBool( isOrbitsKey, true );
			isArtificialObjects = LoadBool( isArtificialObjectsKey, true );
			isCaptions = LoadBool( isCaptionsKey, true );
			shouldShowTutorial = LoadBool( shouldShowTutorialKey, true );
			isStarsSelectable = LoadBool( isStarsSelectableKey, true );
			isCalendarNotificationOn = LoadBool( isCalendarNotificationOnKey, true );
			// A stored true still loads as false when HDR effects are unsupported, and the next
			// Save writes that false back over it.
			isVisualEffects = LoadBool( isVisualEffectsKey, true ) && FeatureAvailability.SupportHDRVisualEffects;
		}

		/// <summary>
		/// Keys must match those used in Load; this method only sets the values and does not call
		/// PlayerPrefs.Save itself.
		/// </summary>
		public static void Save()
		{
			PlayerPrefs.SetFloat( magnitudeKey, magnitude );
			SaveBool( isOrreryModeKey, isOrreryMode );
			SaveBool( isSoundsKey, isSounds );
			SaveBool( isMusicKey, isMusic );
			SaveBool( isPlanetSoundsKey, isPlanetSounds );
			SaveBool( isImperialKey, isImperial );
			SaveBool( isFahrenheitKey, isFahrenheit );
			SaveBool( isOrbitsKey, isOrbits );
			SaveBool( isArtificialObjectsKey, isArtificialObjects );
			SaveBool( isCaptionsKey, isCaptions );
			SaveBool( shouldShowTutorialKey, shouldShowTutorial );
			SaveBool( isStarsSelectableKey, isStarsSelectable );
			SaveBool( isCalendarNotificationOnKey, isCalendarNotificationOn );
			SaveBool( isVisualEffectsKey, isVisualEffects );
		}

		/// <summary>
		/// Not part of Load or Save, so it starts false on every run.
		/// </summary>
		static bool allowExitToHome;
		public static bool AllowExitToHome
		{
			get
			{ 
				return allowExitToHome;
			}
			set
			{
				if( value == allowExitToHome )
					return;

				allowExitToHome = value;
			}
		}
	}
}
