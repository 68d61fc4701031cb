using System;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Five drums side by side (month, day, year, hour, minute). A vertical drag on a drum turns it
	/// one value per rowHeight design units (upward to later values); a release with speed lets it
	/// run on and slow down, then it settles on a value.
	/// </summary>
	public class DrumTimePicker : Control
	{
		const int Drums = 5;
		const float Friction = 4;

		public float rowHeight = 40;

		int year = 2000;
		int month = 1;
		int day = 1;
		int hour;
		int minute;

		int drum = -1;
		float offset;
		float velocity;
		bool touched;

		public DrumTimePicker()
		{
			MouseControl = true;
		}

		public TimeStruct Time
		{
			get { return new TimeStruct(TimeStruct.ToUT(TimeStruct.ToJD(year, month, day) + (hour * 60 + minute) / 1440.0)); }
			set
			{
				Stop();
				year = value.Year;
				month = value.Month;
				day = value.Day;
				hour = value.Hour;
				minute = value.Minute;
			}
		}

		/// <summary>
		/// Stops a running drum on the value it shows.
		/// </summary>
		public void Stop()
		{
			velocity = 0;
			offset = 0;
			drum = -1;
		}

		public override void OnBegin(Vector2 pos)
		{
			Stop();
			float left = position.x + Screen.width / 2f - size.x * PixelScale / 2;
			drum = Mathf.Clamp((int)((pos.x - left) / (size.x * PixelScale / Drums)), 0, Drums - 1);
			touched = true;
		}

		public override void OnEnd()
		{
			touched = false;
		}

		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			velocity = 0;
			Turn(deltaPos.y / PixelScale);
		}

		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{
			Turn(deltaPos.y / PixelScale);
			velocity = deltaTime > 0 ? deltaPos.y / PixelScale / deltaTime : 0;
		}

		void Update()
		{
			if (drum < 0 || touched)
			{
				return;
			}
			if (Mathf.Abs(velocity) * PixelScale > 1)
			{
				Turn(velocity * UnityEngine.Time.deltaTime);
				velocity *= Mathf.Exp(-Friction * UnityEngine.Time.deltaTime);
			}
			else
			{
				// Settles on the nearest value.
				if (offset > rowHeight / 2)
				{
					Step(1);
				}
				else if (offset < -rowHeight / 2)
				{
					Step(-1);
				}
				Stop();
			}
		}

		void Turn(float distance)
		{
			if (drum < 0)
			{
				return;
			}
			offset += distance;
			while (offset >= rowHeight)
			{
				offset -= rowHeight;
				Step(1);
			}
			while (offset <= -rowHeight)
			{
				offset += rowHeight;
				Step(-1);
			}
		}

		void Step(int n)
		{
			switch (drum)
			{
				case 0:
					month = Wrap(month - 1 + n, 12) + 1;
					break;
				case 1:
					day = Wrap(day - 1 + n, TimeStruct.DaysInMonth(year, month)) + 1;
					break;
				case 2:
					year += n;
					break;
				case 3:
					hour = Wrap(hour + n, 24);
					break;
				case 4:
					minute = Wrap(minute + n, 60);
					break;
			}
			day = Math.Min(day, TimeStruct.DaysInMonth(year, month));
		}

		static int Wrap(int value, int count)
		{
			return ((value % count) + count) % count;
		}
	}
}
