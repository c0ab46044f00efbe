using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace PadForge.Common;

/// <summary>
/// Keeps left-to-right text readable inside a right-to-left context.
///
/// Text whose edges are not letters, or that holds brackets, gets reordered by the
/// bidirectional algorithm when it is laid out right-to-left. A purely left-to-right
/// string in such a block is flipped to left-to-right with its alignment and padding
/// mirrored, so it still sits where a right-to-left line would. A string that mixes
/// right-to-left letters with left-to-right parts is split into runs, each with its
/// own direction.
///
/// Only a block holding a single plain run is taken over; formatted inlines are left
/// alone.
/// </summary>
internal static class TextDirection
{
    /// <summary>The bracket characters the unicode algorithm mirrors.</summary>
    private static readonly char[] Brackets = { '(', ')', '[', ']', '{', '}' };

    /// <summary>
    /// Local values on a run that count as formatting; a run carrying any of them is
    /// not taken over.
    /// </summary>
    private static readonly DependencyProperty[] Formatting =
    {
        TextElement.FontWeightProperty, TextElement.FontStyleProperty, TextElement.FontSizeProperty,
        TextElement.FontFamilyProperty, TextElement.ForegroundProperty, TextElement.BackgroundProperty,
        Inline.TextDecorationsProperty, Inline.BaselineAlignmentProperty,
    };

    /// <summary>The state behind each element.</summary>
    private static readonly DependencyProperty StateProperty =
        DependencyProperty.RegisterAttached("State", typeof(State), typeof(TextDirection));

    /// <summary>
    /// Turns the correction on, for itself and for everything that inherits it.
    /// </summary>
    internal static readonly DependencyProperty WatchProperty =
        DependencyProperty.RegisterAttached("Watch", typeof(bool), typeof(TextDirection),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnWatchChanged));

    /// <summary>
    /// Follows a watched block's text, so that every change of it is seen.
    /// </summary>
    internal static readonly DependencyProperty ShownTextProperty =
        DependencyProperty.RegisterAttached("ShownText", typeof(string), typeof(TextDirection),
            new PropertyMetadata(null, OnTextChanged));

    /// <summary>The text's original binding, once the block's inlines have been taken over.</summary>
    internal static readonly DependencyProperty SourceTextProperty =
        DependencyProperty.RegisterAttached("SourceText", typeof(string), typeof(TextDirection),
            new PropertyMetadata(null, OnTextChanged));

    private static bool _started;

    internal static void SetWatch(DependencyObject d, bool value) => d.SetValue(WatchProperty, value);

    internal static bool GetWatch(DependencyObject d) => (bool)d.GetValue(WatchProperty);

    /// <summary>
    /// Makes tooltips and context menus follow their placement target. They do not
    /// inherit from the element they are placed on, so the watch has to be passed on
    /// when they open. Only the first call registers the handlers.
    /// </summary>
    internal static void Start()
    {
        // Class handlers apply to every instance, so a second registration would run OnPopupOpened
        // twice per opening.
        if (_started)
        {
            return;
        }
        _started = true;

        EventManager.RegisterClassHandler(typeof(ToolTip), ToolTip.OpenedEvent,
            new RoutedEventHandler(OnPopupOpened));
        EventManager.RegisterClassHandler(typeof(ContextMenu), ContextMenu.OpenedEvent,
            new RoutedEventHandler(OnPopupOpened));
    }

    /// <summary>
    /// Watches an opened popup when its placement target is watched, or, without a
    /// target, when the popup itself is right-to-left.
    /// </summary>
    private static void OnPopupOpened(object? sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement popup)
        {
            return;
        }

        UIElement? target = (popup as ToolTip)?.PlacementTarget
                            ?? (popup as ContextMenu)?.PlacementTarget;

        // Set locally, this overrides whatever the popup would inherit.
        SetWatch(popup, target is not null
            ? GetWatch(target)
            : popup.FlowDirection == FlowDirection.RightToLeft);
    }

    /// <summary>
    /// Binds a newly watched block's text to <see cref="ShownTextProperty"/> and
    /// schedules a correction when its text needs one.
    /// </summary>
    private static void OnWatchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock block)
        {
            return;
        }

        // The binding is added once and stays even if the watch is turned off later.
        if ((bool)e.NewValue && BindingOperations.GetBindingExpressionBase(block, ShownTextProperty) is null)
        {
            BindingOperations.SetBinding(block, ShownTextProperty, new Binding
            {
                Path = new PropertyPath(TextBlock.TextProperty),
                RelativeSource = RelativeSource.Self,
                Mode = BindingMode.OneWay,
            });
        }

        // Also runs when the watch turns off, so a flipped or owned block gets corrected back.
        if (Interesting(block, block.Text))
        {
            Schedule(block);
        }
    }

    /// <summary>Re-applies when the text changes, however it changed.</summary>
    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TextBlock block && Interesting(block, (string?)e.NewValue))
        {
            Schedule(block);
        }
    }

    /// <summary>Whether a change needs looking at; most assignments carry nothing worth arranging.</summary>
    private static bool Interesting(TextBlock block, string? text)
    {
        // A block that has been taken over or flipped is always looked at again.
        if (block.GetValue(StateProperty) is State claimed && (claimed.Owned || claimed.Flipped))
        {
            // This lets an empty or plain new text still undo a flip or rebuild the runs.
            return true;
        }

        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        bool hasLetters = false;
        foreach (char ch in text)
        {
            if (char.IsLetter(ch))
            {
                hasLetters = true;
                break;
            }
        }
        // Text with no letter, such as "(1)", is never looked at.
        return hasLetters && (text.IndexOfAny(Brackets) >= 0 || NeedsLeftToRight(text));
    }

    /// <summary>Defers until the rest of the assignment has happened, once.</summary>
    private static void Schedule(TextBlock block)
    {
        State state = Ensure(block);
        if (state.Pending)
        {
            return;
        }
        state.Pending = true;
        // Send is the highest dispatcher priority, so Apply runs before layout but after the
        // current property change finishes. Pending keeps one queued call per block, and it is
        // cleared before Apply so changes made during Apply can queue again.
        block.Dispatcher.BeginInvoke(DispatcherPriority.Send, () =>
        {
            state.Pending = false;
            Apply(block);
        });
    }

    /// <summary>
    /// Applies the correction to the block's text as it stands now.
    /// </summary>
    internal static void Apply(TextBlock block)
    {
        State state = Ensure(block);

        // Once taken over with a binding, the text comes from the moved binding.
        string source = state.Owned && state.Bound
            ? (string?)block.GetValue(SourceTextProperty) ?? string.Empty
            : block.Text ?? string.Empty;

        // Rebuilt when the text changed or something outside replaced the inlines.
        if (state.Owned && (state.Built != source || !Ours(block, state)))
        {
            // An owned block is rebuilt before the direction check, so it shows current text even
            // if the flip is undone below.
            Build(block, state, source);
        }

        // When the block stops being watched or leaves a right-to-left context, any flip is
        // undone.
        bool wanted = GetWatch(block) && ContextDirection(block, state) == FlowDirection.RightToLeft;
        if (!wanted)
        {
            Unflip(block, state);
            return;
        }

        // Digits and symbols count as neither. "(v2.0)" has only left-to-right letters and a
        // bracket, so it is flipped.
        bool rtl = false;
        bool ltr = false;
        foreach (char ch in source)
        {
            if (IsRightToLeftLetter(ch))
            {
                rtl = true;
            }
            else if (char.IsLetter(ch))
            {
                ltr = true;
            }
        }

        // Purely left-to-right text that would be reordered is flipped as a whole.
        if (!rtl && ltr && NeedsLeftToRight(source))
        {
            Flip(block, state);
            return;
        }

        // Mixed text keeps the surrounding direction; only its left-to-right parts get runs of
        // their own.
        Unflip(block, state);

        // Mixed text with left-to-right parts is split into runs of their own.
        if (rtl && !state.Owned && BidiText.GetText(block) is null
            && BidiText.Split(source).Exists(p => p.Item2)
            && TakeOver(block, state))
        {
            Build(block, state, source);
        }
    }

    /// <summary>
    /// Whether the text would be drawn wrongly right-to-left: it holds brackets, or it
    /// does not start with a letter or end with a letter or digit.
    /// </summary>
    internal static bool NeedsLeftToRight(string text)
    {
        // A null or whitespace-only text never needs it.
        string trimmed = (text ?? string.Empty).Trim();
        if (trimmed.Length == 0)
        {
            return false;
        }

        if (trimmed.IndexOfAny(Brackets) >= 0)
        {
            return true;
        }

        // "50%" and "Save…" need it; "Volume 50" does not.
        return !char.IsLetter(trimmed[0]) || !char.IsLetterOrDigit(trimmed[trimmed.Length - 1]);
    }

    /// <summary>
    /// The direction around the block; while it is flipped, its own direction is local,
    /// so the parent's is used.
    /// </summary>
    private static FlowDirection ContextDirection(TextBlock block, State state)
    {
        if (!state.Flipped)
        {
            return block.FlowDirection;
        }

        DependencyObject? parent = VisualTreeHelper.GetParent(block) ?? LogicalTreeHelper.GetParent(block);
        if (parent is null)
        {
            // A detached block stays flipped until there is a parent to read.
            return FlowDirection.RightToLeft;
        }

        // The flow direction is inherited, so the parent's value is the surrounding direction.
        return (FlowDirection)parent.GetValue(FrameworkElement.FlowDirectionProperty);
    }

    /// <summary>
    /// Makes the block left-to-right and mirrors its alignment and padding, unless its
    /// direction is set locally or it is transformed.
    /// </summary>
    private static void Flip(TextBlock block, State state)
    {
        if (state.Flipped)
        {
            return;
        }

        // A locally set direction is left alone. This also lets Unflip clear the direction
        // outright.
        if (block.ReadLocalValue(FrameworkElement.FlowDirectionProperty) != DependencyProperty.UnsetValue)
        {
            return;
        }

        // The mirrored alignment and padding would not line up under a transform.
        if (!IsIdentity(block.RenderTransform) || !IsIdentity(block.LayoutTransform))
        {
            return;
        }

        // ReadLocalValue gives UnsetValue when nothing was set locally; Restore then clears the
        // property, so a styled alignment or padding comes back instead of staying pinned.
        state.TextAlignment = block.ReadLocalValue(TextBlock.TextAlignmentProperty);
        state.Padding = block.ReadLocalValue(TextBlock.PaddingProperty);
        // The effective values decide the mirroring, whether they were set locally or by a style.
        TextAlignment alignment = block.TextAlignment;
        Thickness padding = block.Padding;

        // Flipped is set before the direction changes, so ContextDirection reads the parent's
        // direction from here on.
        state.Flipped = true;
        block.FlowDirection = FlowDirection.LeftToRight;

        // Center and Justify read the same either way, so they are kept.
        if (alignment == TextAlignment.Left)
        {
            block.TextAlignment = TextAlignment.Right;
        }
        else if (alignment == TextAlignment.Right)
        {
            block.TextAlignment = TextAlignment.Left;
        }

        // Padding (4,0,10,0) becomes (10,0,4,0); equal sides need no swap.
        if (padding.Left != padding.Right)
        {
            block.Padding = new Thickness(padding.Right, padding.Top, padding.Left, padding.Bottom);
        }
    }

    /// <summary>Undoes <see cref="Flip"/>, restoring what was set before.</summary>
    private static void Unflip(TextBlock block, State state)
    {
        if (!state.Flipped)
        {
            return;
        }

        state.Flipped = false;
        block.ClearValue(FrameworkElement.FlowDirectionProperty);
        Restore(block, TextBlock.TextAlignmentProperty, state.TextAlignment);
        Restore(block, TextBlock.PaddingProperty, state.Padding);
    }

    private static void Restore(DependencyObject d, DependencyProperty dp, object? saved)
    {
        if (saved == DependencyProperty.UnsetValue || saved is null)
        {
            d.ClearValue(dp);
            return;
        }

        d.SetValue(dp, saved);
    }

    /// <summary>
    /// Takes over a plain block's inlines, moving the binding behind its text, if any,
    /// onto <see cref="SourceTextProperty"/>. Returns false when the text comes from
    /// somewhere that cannot be followed.
    /// </summary>
    private static bool TakeOver(TextBlock block, State state)
    {
        if (!Plain(block))
        {
            return false;
        }

        // Only text from a local value, a style or a template is taken over; any other source
        // cannot be followed.
        ValueSource valueSource = DependencyPropertyHelper.GetValueSource(block, TextBlock.TextProperty);
        switch (valueSource.BaseValueSource)
        {
            case BaseValueSource.DefaultStyle:
            case BaseValueSource.Style:
            case BaseValueSource.ImplicitStyleReference:
            case BaseValueSource.ParentTemplate:
            case BaseValueSource.Local:
                break;
            default:
                return false;
        }

        // Any of the three binding kinds is moved as it is onto SourceTextProperty.
        BindingBase? binding = BindingOperations.GetBindingExpressionBase(block, TextBlock.TextProperty) switch
        {
            BindingExpression single => single.ParentBinding,
            MultiBindingExpression multi => multi.ParentMultiBinding,
            PriorityBindingExpression priority => priority.ParentPriorityBinding,
            _ => null,
        };

        // Text a content presenter shows for string content is followed through the presenter.
        if (binding is null && valueSource.BaseValueSource == BaseValueSource.ParentTemplate
            && block.TemplatedParent is ContentPresenter presenter
            && presenter.Content is string
            && VisualTreeHelper.GetParent(block) == presenter)
        {
            // Changes to the presenter's content then reach SourceTextProperty.
            binding = new Binding("Content") { Source = presenter, Mode = BindingMode.OneWay };
        }

        // The text comes from an expression that is not a binding, such as a resource reference,
        // which cannot be moved.
        if (binding is null && valueSource.IsExpression)
        {
            return false;
        }

        // Without a binding the block is Owned but not Bound, so Apply keeps reading block.Text. A
        // later local assignment replaces the runs, and Ours catches it.
        state.Owned = true;
        state.Bound = binding is not null;
        if (binding is not null)
        {
            BindingOperations.SetBinding(block, SourceTextProperty, binding);
        }
        return true;
    }

    /// <summary>Replaces the block's inlines with one run per direction segment.</summary>
    private static void Build(TextBlock block, State state, string text)
    {
        // Apply compares with Built to rebuild only when the text changes.
        state.Built = text;
        block.Inlines.Clear();

        foreach ((string segment, bool ltr) in BidiText.Split(text))
        {
            Run run = new Run(segment);
            if (ltr)
            {
                run.FlowDirection = FlowDirection.LeftToRight;
            }
            block.Inlines.Add(run);
        }

        // Ours compares against this. If no run was added, First is null and Ours reports false.
        state.First = block.Inlines.FirstInline;
    }

    /// <summary>Whether the block still shows the inlines last built.</summary>
    private static bool Ours(TextBlock block, State state)
    {
        return state.First is not null && block.Inlines.FirstInline == state.First;
    }

    /// <summary>Whether the block holds a single run with no formatting of its own.</summary>
    private static bool Plain(TextBlock block)
    {
        // Subclasses of Run are excluded as well.
        if (block.Inlines.Count != 1 || block.Inlines.FirstInline is not Run run || run.GetType() != typeof(Run))
        {
            return false;
        }

        foreach (DependencyProperty property in Formatting)
        {
            if (run.ReadLocalValue(property) != DependencyProperty.UnsetValue)
            {
                return false;
            }
        }

        // A style on the run counts as formatting too.
        return run.Style is null;
    }

    private static State Ensure(TextBlock block)
    {
        if (block.GetValue(StateProperty) is not State state)
        {
            state = new State();
            block.SetValue(StateProperty, state);
        }
        return state;
    }

    private static bool IsIdentity(Transform? transform)
    {
        return transform is null || transform.Value.IsIdentity;
    }

    /// <summary>Whether the character is a letter of a right-to-left script.</summary>
    private static bool IsRightToLeftLetter(char c)
    {
        if (!char.IsLetter(c))
        {
            return false;
        }

        // Hebrew and Arabic script blocks and their presentation forms. A char outside the basic
        // plane is never a letter here.
        return (c >= '\u0590' && c <= '\u08FF')
               || (c >= '\uFB1D' && c <= '\uFDFF')
               || (c >= '\uFE70' && c <= '\uFEFF');
    }

    /// <summary>
    /// Per-block record kept in StateProperty and created on first use by Ensure.
    /// </summary>
    private sealed class State
    {
        public bool Pending;
        public bool Owned;
        public bool Bound;
        public string? Built;
        public Inline? First;
        public bool Flipped;
        /// <summary>
        /// Saved ReadLocalValue results, UnsetValue when nothing was set locally.
        /// </summary>
        public object? TextAlignment;
        public object? Padding;
    }
}
