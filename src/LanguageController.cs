/*
 * Finds and loads translation packs stored as XML files named by two-letter language code in the
 * language pack directory. Culture names are reduced to their ISO code to build the path, and the
 * root's children in each file become key/value translations.
 */
using Step.Model;
using Step.Model.DTOModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using TeamDev.SDK.MVVM;

namespace Step.Utils
{
    public static class LanguageController
    {
        public static bool LanguageIsAvailable(string language)
        {
            CultureInfo cInfo = CultureInfo.CreateSpecificCulture(language);
            // E.g. "it-IT" gives "it.xml"; an unknown culture name makes CreateSpecificCulture
            // throw rather than return false.
            string filePath = Constants.LANGUAGE_PACK_DIRECTORY + cInfo.TwoLetterISOLanguageName + ".xml";
            if (!File.Exists(filePath)) return false;
            return true;
        }
        public static Dictionary<string, string> GetTranslationsFromFile(string language)
        {
            CultureInfo cInfo = CultureInfo.CreateSpecificCulture(language);
            string filePath = Constants.LANGUAGE_PACK_DIRECTORY + cInfo.TwoLetterISOLanguageName + ".xml";
            // Each child of the root maps its element name to its text; two elements with the same
            // name make ToDictionary throw.
            return XDocument.Load(filePath).Root?.Elements()
                .ToDictionary(x => x.Name.ToString(), x => x.Value);
        }
        public static List<DTOLanguageModel> GetLanguageListFromDirectory()
        {
            // Returns null when the directory is missing or empty, but an empty list when it has
            // entries and none is a valid .xml pack.
            if (Directory.Exists(Constants.LANGUAGE_PACK_DIRECTORY))
                if (Directory.EnumerateFileSystemEntries(Constants.LANGUAGE_PACK_DIRECTORY).Any())
                    return Directory.GetFiles(Constants.LANGUAGE_PACK_DIRECTORY, "*.xml", SearchOption.TopDirectoryOnly).Select(Path.GetFileNameWithoutExtension)
                        .Where(x => IsValidLanguage(x)).Select(x =>
                        {
                            var cultureInfo = new CultureInfo(x);
                            return new DTOLanguageModel()
                            {
                                IsoId = cultureInfo.TwoLetterISOLanguageName,
                                Name = char.ToUpper(cultureInfo.NativeName[0]) + cultureInfo.NativeName.Substring(1)
                            };
                        }).ToList();
            return null;
        }
        public static bool IsValidLanguage(string language)
        {
            // Matches case-insensitively on the two-letter code, so "IT" and "it" both pass, while
            // full names like "it-IT" do not.
            var currentCulture = CultureInfo.GetCultures(CultureTypes.AllCultures)
                .FirstOrDefault(l => l.TwoLetterISOLanguageName == language.ToLower());
            if (currentCulture == null) return false;
            return true;
        }
        //Validates xml document
        //Return true if file is fine, else false
        private static bool FileIsValid = true;
        private static bool ValidateTranslationsFile(XDocument xmlLanguageFile, string validatorFilePath)
        {
            // Reset before each run because the handler only ever clears the shared flag; warnings
            // leave it true and only error-severity events fail the file.
            FileIsValid = true;
            var validatorSchema = new XmlSchemaSet();
            validatorSchema.Add(null, validatorFilePath);
            xmlLanguageFile.Validate(validatorSchema, ValidationHandler);
            return FileIsValid;
        }
        private static void ValidationHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Error) FileIsValid = false;
        }
    }
}
