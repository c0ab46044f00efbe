// Stands in for the WPF-UI control library: a text entry that suggests matching items.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

/// <summary>
/// An editable combo box: as the user types, its list shows only the items whose text contains
/// what was typed, and opens.
/// </summary>
public class AutoSuggestBox : ComboBox
{
    private System.Windows.Controls.TextBox? _editor;
    private bool _selecting;

    public AutoSuggestBox()
    {
        IsEditable = true;
        IsTextSearchEnabled = false;
        StaysOpenOnEdit = true;
    }

    public override void OnApplyTemplate()
    {
        if (_editor != null)
            _editor.TextChanged -= OnEditorTextChanged;
        base.OnApplyTemplate();
        _editor = GetTemplateChild("PART_EditableTextBox") as System.Windows.Controls.TextBox;
        if (_editor != null)
            _editor.TextChanged += OnEditorTextChanged;
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        // Choosing a suggestion writes its text into the editor; that is no new query.
        _selecting = true;
        try { base.OnSelectionChanged(e); }
        finally { _selecting = false; }
    }

    private void OnEditorTextChanged(object sender, TextChangedEventArgs e)
    {
        if (_selecting || !Items.CanFilter)
            return;

        string query = _editor?.Text ?? string.Empty;
        Items.Filter = query.Length == 0
            ? null
            : item => ItemText(item).Contains(query, StringComparison.CurrentCultureIgnoreCase);

        if (_editor is { IsKeyboardFocusWithin: true })
            IsDropDownOpen = query.Length != 0 && !Items.IsEmpty;
    }

    private string ItemText(object? item)
    {
        if (item == null)
            return string.Empty;
        if (!string.IsNullOrEmpty(DisplayMemberPath))
            return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString() ?? string.Empty;
        return item.ToString() ?? string.Empty;
    }
}
