using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Engine.Menus;

namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// One slot's frozen control state for an on-screen keyboard tick.
/// </summary>
public sealed class OskControlState
{
	/// <summary>
	/// Number of button actions the OSK reads.
	/// </summary>
	public const int ActionCount = 48;

	public readonly bool[] Down = new bool[ActionCount];
	/// <summary>
	/// Which client slots share physical touch surfaces with another slot.
	/// </summary>
	public readonly int[] Shared = new int[ActionCount];
	/// <summary>
	/// Fingers currently down on the touch surface, as normalized surface coordinates.
	/// </summary>
	public OskTouch[] Touch = [];
	public float SX, SY, S2X, S2Y;

	/// <summary>
	/// The action's value must be below ActionCount.
	/// </summary>
	public bool Button(KeyboardControlAction a) => Down[(int)a];

	/// <summary>
	/// Resets the state for a new tick.
	/// </summary>
	public void Clear()
	{
		Array.Clear(Down);
		Array.Clear(Shared);
		SX = SY = S2X = S2Y = 0;
		Touch = [];
	}

	public void CopyFrom(OskControlState s)
	{
		Array.Copy(s.Down, Down, ActionCount);
		Array.Copy(s.Shared, Shared, ActionCount);
		SX = s.SX; SY = s.SY; S2X = s.S2X; S2Y = s.S2Y;
		// The touch array is shared, not copied. Clear assigns a new empty array rather than
		// emptying it, so clearing this state leaves the source's touches intact.
		Touch = s.Touch;
	}
}

/// <summary>
/// A built OSK layout: the rows of keys plus their per-row x-start positions,
/// computed after the total width is known so right-aligned layouts line up.
/// </summary>
public sealed class OskBoard
{
	public OskKey[][] Rows;
	public float[][] Starts;
	public float MaxW;
	/// <summary>When true, each row is right-aligned to MaxW (bottom-right corner).</summary>
	public bool AlignRight;
	/// <summary>When true, Rows[0] is the suggestion strip.</summary>
	public bool HasSuggestionRow;

	/// <summary>
	/// Add this to a keyboard row index to skip the suggestion strip.
	/// </summary>
	public int Offset => HasSuggestionRow ? 1 : 0;

	internal static OskBoard Build(List<OskKey[]> rows, bool alignRight, bool suggestionRow, float[] suggestionWidths)
	{
		var allRows = new List<OskKey[]>(rows);
		if (suggestionRow)
		{
			var suggestionKeys = new OskKey[suggestionWidths.Length];
			int suggestionStart = 0;
			for (int i = 0; i < suggestionKeys.Length; i++)
				suggestionKeys[i] = new OskKey { Kind = OskKeyKind.Suggestion, SuggestionIndex = suggestionStart + i, W = suggestionWidths[i] };
			allRows.Insert(0, suggestionKeys);
		}

		var board = new OskBoard { Rows = allRows.ToArray(), AlignRight = alignRight, HasSuggestionRow = suggestionRow };
		float[] widths = board.Rows.Select(r => r.Sum(k => k.W)).ToArray();
		// Max throws on an empty sequence, so a board with no rows gets width 0.
		board.MaxW = widths.Length == 0 ? 0f : widths.Max();
		board.Starts = new float[board.Rows.Length][];
		for (int r = 0; r < board.Rows.Length; r++)
		{
			// Right-aligned rows start at MaxW minus their own width, so all rows end at the same
			// x. Row widths 10 and 7 give starts 0 and 3.
			float x = alignRight ? board.MaxW - widths[r] : 0f;
			board.Starts[r] = new float[board.Rows[r].Length];
			for (int c = 0; c < board.Rows[r].Length; c++)
			{
				board.Starts[r][c] = x;
				x += board.Rows[r][c].W;
			}
		}
		return board;
	}

	/// <summary>
	/// Re-labels the suggestion strip with indices [start .. start + cols). The
	/// strip is always Rows[0].
	/// </summary>
	internal OskBoard WithSuggestionStart(int start)
	{
		if (!HasSuggestionRow)
			return this;
		for (int c = 0; c < Rows[0].Length; c++)
			Rows[0][c] = new OskKey { Kind = OskKeyKind.Suggestion, SuggestionIndex = start + c, W = Rows[0][c].W };
		return this;
	}
}
