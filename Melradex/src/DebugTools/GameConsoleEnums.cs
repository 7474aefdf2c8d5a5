/*
 * Enumerations for the debug console. Alignment holds combinable horizontal and vertical placement
 * bits, DebugCommandMessage gives the kind of an echoed message, and AppendNumberOptions holds
 * flags for number formatting.
 */
using System;

namespace Melradex.DebugTools
{
	[Flags]
	public enum Alignment
	{
		None = 0,
		Left = 0x1,
		Right = 0x2,
		HorizontalCenter = 0x4,

		Top = 0x8,
		Bottom = 0x10,
		VerticalCenter = 0x20,

		/// <summary>
		/// Each combined value adds two distinct bits, so + gives the same result as |. For
		/// example, TopLeft is 0x8 + 0x1 = 0x9.
		/// </summary>
		TopLeft = Top + Left,
		TopRight = Top + Right,
		TopCenter = Top + HorizontalCenter,
		BottomLeft = Bottom + Left,
		BottomRight = Bottom + Right,
		BottomCenter = Bottom + HorizontalCenter,
		CenterLeft = VerticalCenter + Left,
		CenterRight = VerticalCenter + Right,
		Center = VerticalCenter + HorizontalCenter
	}

	public enum DebugCommandMessage
	{
		Standard = 1,
		Error = 2,
		Warning = 3
	}


	[Flags]
	public enum AppendNumberOptions
	{
		None = 0,
		PositiveSign = 0x1,
		NumberGroup = 0x2,
	}
}
