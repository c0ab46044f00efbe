using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PadForge.Controls;

/// <summary>
/// The small button beside a setting that puts it back to its default. <see cref="Value"/> is
/// bound two-way to the setting; a click writes <see cref="DefaultValue"/> into it. The button is
/// off while the setting already holds its default. <see cref="SettingLabel"/> names the setting
/// for screen readers, and the setting's input takes its name from it.
/// </summary>
public sealed class SettingResetButton : Button
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(object), typeof(SettingResetButton),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((SettingResetButton)d).UpdateEnabled()));

    public static readonly DependencyProperty DefaultValueProperty =
        DependencyProperty.Register(nameof(DefaultValue), typeof(object), typeof(SettingResetButton),
            new PropertyMetadata(null, (d, _) => ((SettingResetButton)d).UpdateEnabled()));

    public static readonly DependencyProperty SettingLabelProperty =
        DependencyProperty.Register(nameof(SettingLabel), typeof(string), typeof(SettingResetButton),
            new PropertyMetadata(string.Empty));

    public SettingResetButton()
    {
        Content = "\u21BA"; // anticlockwise open circle arrow
    }

    /// <summary>The setting's current value, bound two-way.</summary>
    public object? Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>The setting's default; text given in XAML is converted to the value's type.</summary>
    public object? DefaultValue
    {
        get => GetValue(DefaultValueProperty);
        set => SetValue(DefaultValueProperty, value);
    }

    /// <summary>The name of the setting this button resets.</summary>
    public string SettingLabel
    {
        get => (string)GetValue(SettingLabelProperty);
        set => SetValue(SettingLabelProperty, value);
    }

    protected override void OnInitialized(EventArgs e)
    {
        BaseStyle.Take(this, typeof(Button));
        base.OnInitialized(e);
    }

    protected override void OnClick()
    {
        base.OnClick();
        Value = Coerced(DefaultValue, Value);
        // Pushes the new value through a binding whose trigger is not PropertyChanged.
        BindingOperations.GetBindingExpression(this, ValueProperty)?.UpdateSource();
    }

    private void UpdateEnabled() => IsEnabled = !Equals(Coerced(DefaultValue, Value), Value);

    /// <summary>The default in the value's own type, so "0" from XAML compares equal to 0.0.</summary>
    private static object? Coerced(object? def, object? like)
    {
        if (def == null || like == null || def.GetType() == like.GetType()) return def;
        try
        {
            return like is Enum
                ? Enum.Parse(like.GetType(), def.ToString()!)
                : Convert.ChangeType(def, like.GetType(), System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or ArgumentException or OverflowException)
        {
            return def;
        }
    }
}
