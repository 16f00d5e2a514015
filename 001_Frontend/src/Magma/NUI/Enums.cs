/*
 * UI enumerations. ControlStates is a bit set of five states, so Focused | Pressed is 8 | 16 = 24,
 * and 0 is unnamed. ETextAlignment uses a long base type.
 */
using System;

namespace Magma.NUI
{
	[Flags]
	public enum ControlStates
	{
		Disabled = 1 << 0,
		Active = 1 << 1,
		Highlighted = 1 << 2,
		Focused = 1 << 3,
		Pressed = 1 << 4
	}

	public enum EAspectRatioMode : byte
	{
		None,
		Pad,
		Crop
	}

	public enum ENodeDataType
	{
		Bool,
		Int,
		String,
		Float,
		WindowStartupPosition,
		Vector2,
		Measure,
		TextAlignment,
		NullableMeasure,
	}

	public enum ETextAlignment : long
	{
		Left,
		Center,
		Right,
		JustifyLeft,
		JustifyRight
	}
}
