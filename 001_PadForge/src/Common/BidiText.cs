/*
 * Shows a string in a TextBlock, giving left-to-right flow to bracketed spans that sit among
 * right-to-left letters. Setting Text runs Split, which returns plain pieces and pieces to mark;
 * the change handler then either assigns the string as is or rebuilds the block's Inlines as one
 * Run per piece. Setting ToolTip puts the string into a TextBlock tooltip through the same Text
 * property, so both paths share one splitting routine.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PadForge.Common;

public static class BidiText
{
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.RegisterAttached(
            "Text",
            typeof(string),
            typeof(BidiText),
            new PropertyMetadata(null, OnTextChanged));

    public static readonly DependencyProperty ToolTipProperty =
        DependencyProperty.RegisterAttached(
            "ToolTip",
            typeof(string),
            typeof(BidiText),
            new PropertyMetadata(null, OnToolTipChanged));

    public static void SetText(DependencyObject obj, string? value) => obj.SetValue(TextProperty, value);

    public static string? GetText(DependencyObject obj) => (string?)obj.GetValue(TextProperty);

    public static void SetToolTip(DependencyObject obj, string? value) => obj.SetValue(ToolTipProperty, value);

    public static string? GetToolTip(DependencyObject obj) => (string?)obj.GetValue(ToolTipProperty);

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock block)
            return;

        // A null or non-string value is shown as an empty string, which Split turns into no
        // pieces.
        string text = e.NewValue as string ?? "";
        List<(string Text, bool Reversed)> pieces = Split(text);

        // With no marked piece, including the empty list, plain Text assignment is enough and
        // replaces any Runs left from an earlier value.
        if (pieces.TrueForAll(piece => !piece.Reversed))
        {
            block.Text = text;
            return;
        }

        block.Inlines.Clear();

        foreach ((string Text, bool Reversed) in pieces)
        {
            var run = new Run(Text);

            if (Reversed)
                run.FlowDirection = FlowDirection.LeftToRight;

            block.Inlines.Add(run);
        }
    }

    private static void OnToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
            return;

        string? text = e.NewValue as string;

        // Null or empty removes the tooltip instead of showing an empty box.
        if (string.IsNullOrEmpty(text))
        {
            element.ToolTip = null;
            return;
        }

        // An existing TextBlock tooltip is reused, so only its Text changes.
        if (element.ToolTip is not TextBlock tip)
        {
            tip = new TextBlock();
            element.ToolTip = tip;
        }

        SetText(tip, text);
    }

    /// <summary>
    /// Returns pieces that together reproduce the text in order, each flagged when it should be
    /// laid out left to right. For example, with " (abc) " between two right-to-left words, the
    /// result is the first word plus the space, then "(abc)" flagged, then the rest.
    /// </summary>
    internal static List<(string Text, bool Reversed)> Split(string text)
    {
        var pieces = new List<(string Text, bool Reversed)>();

        if (string.IsNullOrEmpty(text))
            return pieces;

        int done = 0;
        int i = 0;

        while (i < text.Length)
        {
            // Right-to-left letters are left for the trailing plain piece; only the stretches
            // between them are examined.
            if (IsRightToLeftLetter(text[i]))
            {
                i++;
                continue;
            }

            int start = i;
            while (i < text.Length && !IsRightToLeftLetter(text[i]))
                i++;

            // Unmatched closing brackets, and opening brackets still open at the end of the
            // stretch, become cut points, so no wrapped span contains an unbalanced bracket.
            var cuts = new SortedSet<int>();
            var open = new Stack<int>();

            for (int k = start; k < i; k++)
            {
                if (IsOpening(text[k]))
                    open.Push(k);
                else if (IsClosing(text[k]))
                {
                    if (open.Count > 0)
                        open.Pop();
                    else
                        cuts.Add(k);
                }
            }

            foreach (int k in open)
                cuts.Add(k);

            // The stretch end is always a cut, so the segment after the last bracket cut is still
            // wrapped.
            cuts.Add(i);

            int first = start;
            foreach (int cut in cuts)
            {
                // The segment excludes the cut character itself; Wrap advances done past each
                // emitted span so plain text is never duplicated.
                Wrap(text, first, cut - 1, pieces, ref done);
                first = cut + 1;
            }
        }

        // Whatever follows the last marked span, or the whole text when none was marked, becomes
        // one plain piece.
        if (done < text.Length)
            pieces.Add((text[done..], false));

        return pieces;
    }

    // Trims characters that are not left-to-right letters or digits off both ends of
    // [first, last], stopping at an opening bracket in front and a closing one at the
    // back, and marks the rest as a left-to-right piece when it holds an opening bracket.
    private static void Wrap(
        string text,
        int first,
        int last,
        List<(string Text, bool Reversed)> pieces,
        ref int done)
    {
        while (first <= last && !IsLeftToRight(text[first]))
        {
            if (IsOpening(text[first]))
                break;

            first++;
        }

        while (last >= first && !IsLeftToRight(text[last]) && !IsClosing(text[last]))
            last--;

        bool nested = false;
        for (int i = first; i <= last && !nested; i++)
            nested |= IsOpening(text[i]);

        if (!nested)
            return;

        if (first > done)
            pieces.Add((text[done..first], false));

        pieces.Add((text[first..(last + 1)], true));
        done = last + 1;
    }

    private static bool IsOpening(char c) => c is '(' or '[' or '{';

    private static bool IsClosing(char c) => c is ')' or ']' or '}';

    /// <summary>
    /// Code-point ranges of right-to-left scripts such as Hebrew and Arabic, including their
    /// presentation forms.
    /// </summary>
    private static bool InRightToLeftBlock(char c) =>
        c is >= '\u0590' and <= '\u08FF' or >= '\uFB1D' and <= '\uFDFF' or >= '\uFE70' and <= '\uFEFF';

    private static bool IsRightToLeftLetter(char c) => InRightToLeftBlock(c) && char.IsLetter(c);

    /// <summary>
    /// Digits inside those ranges do not count as left-to-right, so Wrap trims them off span ends.
    /// </summary>
    private static bool IsLeftToRight(char c) => char.IsLetterOrDigit(c) && !InRightToLeftBlock(c);
}
