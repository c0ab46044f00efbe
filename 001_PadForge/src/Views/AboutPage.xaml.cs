using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using PadForge.Resources.Strings;

namespace PadForge.Views;

/// <summary>
/// The About page: the app's name, version, runtime and SDL versions (from the main view
/// model's settings), the licence, and the credits: every About_X string that has an
/// About_XDesc beside it.
/// </summary>
public partial class AboutPage : UserControl
{
    public AboutPage()
    {
        InitializeComponent();
        LoadCredits();
        Strings.CultureChanged += LoadCredits;
    }

    /// <summary>One credit: a library, reference or source and what the app owes it.</summary>
    public sealed record Credit(string Name, string Description);

    private void LoadCredits()
    {
        var strings = Strings.Instance;
        var byName = typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.PropertyType == typeof(string) && p.Name.StartsWith("About_", System.StringComparison.Ordinal))
            .ToDictionary(p => p.Name);
        var credits = new List<Credit>();
        foreach (var (name, property) in byName.OrderBy(kv => kv.Key, System.StringComparer.Ordinal))
        {
            if (name.EndsWith("Desc", System.StringComparison.Ordinal)) continue;
            if (!byName.TryGetValue(name + "Desc", out var desc)) continue;
            credits.Add(new Credit((string?)property.GetValue(strings) ?? name, (string?)desc.GetValue(strings) ?? string.Empty));
        }
        CreditsList.ItemsSource = credits;
    }
}
