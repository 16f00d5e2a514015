/*
 * Declares a delegate that maps a float _t to a float, plus an enum naming 24 easing curves in In,
 * Out and InOut triplets across eight families.
 */
using System;

namespace Magma.Math
{
	public delegate float EasingFunction(float _t);
	
	public enum EEasingFunctionType
	{
		EaseInSine,
		EaseOutSine,
		EaseInOutSine,
		EaseInQuad,
		EaseOutQuad,
		EaseInOutQuad,
		EaseInCubic,
		EaseOutCubic,
		EaseInOutCubic,
		EaseInQuart,
		EaseOutQuart,
		EaseInOutQuart,
		EaseInQuint,
		EaseOutQuint,
		EaseInOutQuint,
		EaseInExpo,
		EaseOutExpo,
		EaseInOutExpo,
		EaseInCirc,
		EaseOutCirc,
		EaseInOutCirc,
		EaseInBack,
		EaseOutBack,
		EaseInOutBack
	}
}
