using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using PadForge.Resources.Strings;

namespace PadForge.Tests;

/// <summary>
/// The UI strings: lookup through the embedded neutral resources and the culture switch.
/// </summary>
// The culture switch is process-wide, so these run apart from the other tests that switch it.
[Collection(SettingsCollectionDefinition.Name)]
public class StringsTests
{
    [Fact]
    public void Lookup_ResolvesKeysToTheirEnglishText()
    {
        Assert.Equal("Save", Strings.Instance.Common_Save);
        Assert.Equal("Cancel", Strings.Get("Common_Cancel"));
        Assert.Equal("Port 5000: a game is sending to controller 3, which does not exist.",
            string.Format(CultureInfo.InvariantCulture, Strings.Instance.GameMods_SendingPastControllers_Format,
                5000, "a game", 3));
    }

    [Fact]
    public void Lookup_UnknownKeyFallsBackToTheKey()
    {
        Assert.Equal("No_Such_Key_Anywhere", Strings.Get("No_Such_Key_Anywhere"));
    }

    [Fact]
    public void EveryPropertyHasAnEntry_AndFormatsTakeAnArgument()
    {
        var missing = new List<string>();
        var formatsWithoutPlaceholder = new List<string>();
        foreach (PropertyInfo property in typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (property.PropertyType != typeof(string)) continue;
            var text = (string)property.GetValue(Strings.Instance)!;
            // Get returns the key itself when the resources hold no entry for it.
            if (text == property.Name) missing.Add(property.Name);
            if (property.Name.EndsWith("_Format", StringComparison.Ordinal) && !text.Contains("{0"))
                formatsWithoutPlaceholder.Add(property.Name);
        }

        Assert.Empty(missing);
        Assert.Empty(formatsWithoutPlaceholder);
    }

    [Fact]
    public void ChangeCulture_SwitchesTheLookupCulture_AndFallsBackToNeutral()
    {
        CultureInfo before = CultureInfo.CurrentUICulture;
        CultureInfo? defaultBefore = CultureInfo.DefaultThreadCurrentUICulture;
        var raised = new List<string?>();
        int cultureChanged = 0;
        PropertyChangedEventHandler onProperty = (_, e) => raised.Add(e.PropertyName);
        // A closure like this one is held strongly (other targets weakly); the test keeps it alive anyway.
        Action onCulture = () => cultureChanged++;
        Strings.Instance.PropertyChanged += onProperty;
        Strings.CultureChanged += onCulture;
        try
        {
            var german = CultureInfo.GetCultureInfo("de-DE");
            Strings.ChangeCulture(german);

            Assert.Equal(german, CultureInfo.CurrentUICulture);
            Assert.Equal(german, CultureInfo.DefaultThreadCurrentUICulture);
            // Only the neutral resources ship, so the German lookup falls back to English.
            Assert.Equal("Save", Strings.Instance.Common_Save);
            Assert.Equal("Save", Strings.ResourceManager.GetString("Common_Save", german));
            // Bindings refresh every property at once (a null name), then the culture listeners run.
            Assert.Equal(new string?[] { null }, raised);
            Assert.Equal(1, cultureChanged);
        }
        finally
        {
            Strings.Instance.PropertyChanged -= onProperty;
            Strings.CultureChanged -= onCulture;
            GC.KeepAlive(onCulture);
            CultureInfo.CurrentUICulture = before;
            CultureInfo.DefaultThreadCurrentUICulture = defaultBefore;
        }
    }

    [Fact]
    public void ChangeCulture_SkipsAHandlerThatWasRemoved()
    {
        CultureInfo before = CultureInfo.CurrentUICulture;
        CultureInfo? defaultBefore = CultureInfo.DefaultThreadCurrentUICulture;
        int cultureChanged = 0;
        Action onCulture = () => cultureChanged++;
        Strings.CultureChanged += onCulture;
        Strings.CultureChanged -= onCulture;
        try
        {
            Strings.ChangeCulture(CultureInfo.GetCultureInfo("de-DE"));
            Assert.Equal(0, cultureChanged);
        }
        finally
        {
            GC.KeepAlive(onCulture);
            CultureInfo.CurrentUICulture = before;
            CultureInfo.DefaultThreadCurrentUICulture = defaultBefore;
        }
    }

    [Fact]
    public void ChangeCulture_StillCallsALambdaHandlerAfterACollection()
    {
        CultureInfo before = CultureInfo.CurrentUICulture;
        CultureInfo? defaultBefore = CultureInfo.DefaultThreadCurrentUICulture;
        var calls = new List<Action>();
        SubscribeLambda(calls);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        try
        {
            Strings.ChangeCulture(CultureInfo.GetCultureInfo("de-DE"));
            Assert.Single(calls);
        }
        finally
        {
            foreach (Action handler in calls) Strings.CultureChanged -= handler;
            CultureInfo.CurrentUICulture = before;
            CultureInfo.DefaultThreadCurrentUICulture = defaultBefore;
        }
    }

    // Only the subscription holds the lambda's closure once this returns; the handler hands
    // itself to the test when it runs, so the test can remove it.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void SubscribeLambda(List<Action> calls)
    {
        Action? handler = null;
        handler = () => calls.Add(handler!);
        Strings.CultureChanged += handler;
    }
}
