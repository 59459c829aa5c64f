/*
 * Tests the language packs in the Languages folder beside the program: which cultures are shipped,
 * the key/value pairs read from a pack, and which files count as languages.
 */
using System.IO;
using System.Linq;
using Step.Model;
using Step.Utils;
using Xunit;

public class LanguageControllerTests
{
    [Fact]
    public void LanguageIsAvailable_OnlyForAShippedPack()
    {
        Assert.True(LanguageController.LanguageIsAvailable("it-IT"));
        Assert.False(LanguageController.LanguageIsAvailable("fr-FR"));
    }

    [Fact]
    public void GetTranslationsFromFile_ReadsThePairsOfThePack()
    {
        var translations = LanguageController.GetTranslationsFromFile("it-IT");
        Assert.Equal("Errore", translations["Error"]);
        // Both packs must translate the same set of keys.
        Assert.Equal(LanguageController.GetTranslationsFromFile("en-US").Keys, translations.Keys);
    }

    [Fact]
    public void GetLanguageListFromDirectory_ListsThePacksThatAreLanguages()
    {
        var notALanguage = Constants.LANGUAGE_PACK_DIRECTORY + "readme.xml";
        try
        {
            // A readme.xml holding an empty Translations element is written into the pack folder.
            // The listing must skip it and give two-letter ids with each pack's own name.
            File.WriteAllText(notALanguage, "<Translations />");
            var languages = LanguageController.GetLanguageListFromDirectory().OrderBy(l => l.IsoId).Select(l => l.IsoId + " " + l.Name);
            Assert.Equal(new[] { "en English", "it Italiano" }, languages);
        }
        finally { File.Delete(notALanguage); }
        Assert.False(LanguageController.IsValidLanguage("xx"));
    }
}
