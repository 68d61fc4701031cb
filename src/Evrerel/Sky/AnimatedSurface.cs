/*
 * Surface that adds a progress value, settable only inside this class, and an animation-ended
 * callback.
 */
using System;
using UnityEngine;

namespace Evrerel.Sky 
{
	public class AnimatedSurface: BaseSurface
	{
		public virtual float Progress { get; private set; }
		
		public Action animationEnded;
	}

}
