/*
 * Checks that the embedded table holds only English. English culture names resolve to it,
 * regardless of letter case, while French resolves to null; InterfaceCulture still returns fr-FR
 * for fr-FR.
 */
using System.Globalization;
using PadForge.Common;

namespace PadForge.Tests;

public class LanguageCatalogTests
{
    [Fact]
    public void TheEmbeddedTableGivesEnglishToEveryEnglishCulture()
    {
        var english = Assert.Single(LanguageCatalog.All);
        Assert.Same(english, LanguageCatalog.English);
        Assert.True(english.IsComplete);
        Assert.False(english.IsRightToLeft);

        Assert.Same(english, LanguageCatalog.Find("EN-us"));
        Assert.Same(english, LanguageCatalog.Resolve(CultureInfo.GetCultureInfo("en-CA")));
        Assert.Null(LanguageCatalog.Resolve(CultureInfo.GetCultureInfo("fr-FR")));
        Assert.Equal("fr-FR", LanguageCatalog.InterfaceCulture(CultureInfo.GetCultureInfo("fr-FR")).Name);
    }
}
