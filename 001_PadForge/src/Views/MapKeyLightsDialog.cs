using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Resources.Strings;
using PadForge.ViewModels;
using Wpf.Ui.Controls;
using Button = System.Windows.Controls.Button;
using TextBlock = System.Windows.Controls.TextBlock;

namespace PadForge.Views;

/// <summary>
/// The key-light map: it lights one of a keyboard's LEDs at a time (<see cref="MapKeyLightsViewModel"/>)
/// and takes the key pressed as the key under it, until every LED is named. The keys learnt can be
/// forgotten one by one or all, and exported to or imported from a file (the product's name, then
/// its map as <see cref="LearnedKeyMaps.Format"/> writes it).
/// </summary>
public sealed class MapKeyLightsDialog : FluentWindow
{
    private const int WM_KEYDOWN = 0x0100, WM_SYSKEYDOWN = 0x0104;
    private readonly MapKeyLightsViewModel _vm;
    private readonly TextBlock _note = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };

    internal MapKeyLightsDialog(OutputPath path, string? deviceName)
    {
        var s = Strings.Instance;
        _vm = new MapKeyLightsViewModel(path, deviceName ?? string.Empty);
        DataContext = _vm;
        Title = s.MapKeyLights_Title;
        Width = 760;
        SizeToContent = SizeToContent.Height;

        var panel = new StackPanel { Margin = new Thickness(20) };
        panel.Children.Add(new TextBlock { Text = s.MapKeyLights_Title, FontSize = 18, FontWeight = FontWeights.SemiBold });
        panel.Children.Add(new TextBlock { Text = s.MapKeyLights_Intro, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
        panel.Children.Add(new TextBlock { Text = s.MapKeyLights_DeviceLabel + ": " + _vm.DeviceName, Margin = new Thickness(0, 8, 0, 0) });
        panel.Children.Add(new KeyLightsView { Source = _vm, Margin = new Thickness(0, 8, 0, 0) });
        panel.Children.Add(Bound(nameof(MapKeyLightsViewModel.Status)));
        panel.Children.Add(Bound(nameof(MapKeyLightsViewModel.Progress)));
        if (!_vm.CanLearn) panel.Children.Add(new TextBlock { Text = s.MapKeyLights_NoLightHint, TextWrapping = TextWrapping.Wrap });

        var buttons = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
        Add(buttons, s.MapKeyLights_Start, null, _vm.Start);
        Add(buttons, s.MapKeyLights_Skip, s.MapKeyLights_Skip_Tooltip, _vm.Skip);
        Add(buttons, s.MapKeyLights_Back, null, _vm.Back);
        Add(buttons, s.MapKeyLights_Stop, null, _vm.Stop);
        Add(buttons, s.MapKeyLights_Forget, s.MapKeyLights_Forget_Tooltip, _vm.Forget);
        Add(buttons, s.MapKeyLights_ForgetAll, s.MapKeyLights_ForgetAll_Tooltip, _vm.ForgetAll);
        Add(buttons, s.MapKeyLights_Export, null, Export);
        Add(buttons, s.MapKeyLights_Import, null, Import);
        panel.Children.Add(buttons);
        panel.Children.Add(_note);
        Content = panel;

        // While a key is asked about, the key pressed names it; every key is taken then.
        PreviewKeyDown += OnPreviewKeyDown;
        Closed += (_, _) => _vm.Dispose();
    }

    private static TextBlock Bound(string property)
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        text.SetBinding(TextBlock.TextProperty, new Binding(property));
        return text;
    }

    private static void Add(Panel panel, string label, string? tooltip, Action action)
    {
        var button = new Button { Content = label, ToolTip = tooltip, Margin = new Thickness(0, 0, 8, 8), MinWidth = 90, Focusable = false };
        button.Click += (_, _) => action();
        panel.Children.Add(button);
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!_vm.IsListening) return;
        e.Handled = true;
        var msg = ComponentDispatcher.CurrentKeyboardMessage;
        if (e.IsRepeat || msg.message is not (WM_KEYDOWN or WM_SYSKEYDOWN) || KeyLightsView.IsAltGrLeftControl(msg)) return;
        int scan = KeyLightsView.ScanKey(msg);
        var usages = scan != 0
            ? KbmHidKeyMap.UsagesOfScanKey(scan).ToList()
            : new[] { KbmHidKeyMap.Resolve((int)msg.wParam & 0xFF, KbmHidKeyMap.UiLayout()) }.Where(k => k.IsKeyboard).Select(k => k.Usage).ToList();
        _vm.Name(_vm.Choose(usages));
    }

    private void Export()
    {
        var s = Strings.Instance;
        var dialog = new SaveFileDialog { FileName = _vm.Product.Replace(':', '_') + ".txt", Filter = "*.txt|*.txt" };
        if (dialog.ShowDialog(this) != true) return;
        var names = LearnedKeyMaps.For(_vm.Product);
        File.WriteAllLines(dialog.FileName, [_vm.Product, LearnedKeyMaps.Format(names)]);
        _note.Text = string.Format(CultureInfo.CurrentCulture, s.MapKeyLights_ExportedFormat, names.Count, dialog.FileName);
    }

    /// <summary>Reads a file an export wrote; a map of another product is taken for this one, and said so.</summary>
    private void Import()
    {
        var s = Strings.Instance;
        var dialog = new OpenFileDialog { Filter = "*.txt|*.txt" };
        if (dialog.ShowDialog(this) != true) return;
        string[] lines;
        try { lines = File.ReadAllLines(dialog.FileName); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { lines = []; }
        var names = lines.Length == 2 ? LearnedKeyMaps.Parse(lines[1]) : [];
        if (names.Count == 0)
        {
            _note.Text = s.MapKeyLights_ImportNotAFile;
            return;
        }
        LearnedKeyMaps.Replace(_vm.Product, names);
        _note.Text = string.Equals(lines[0], _vm.Product, StringComparison.OrdinalIgnoreCase)
            ? string.Format(CultureInfo.CurrentCulture, s.MapKeyLights_ImportedFormat, names.Count)
            : string.Format(CultureInfo.CurrentCulture, s.MapKeyLights_ImportedOtherFormat, names.Count, lines[0]);
    }
}
