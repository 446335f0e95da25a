using System.Collections.Generic;
using System.IO;
using ALRITRA.Library.MultiLingual;

namespace Lorrator.Library.MultiLingual
{
    /// <summary>
    /// The languages in the Languages folder of the working directory, after English (the
    /// source texts).
    /// </summary>
    public static class AvailableLanguages
    {
        public static List<Language> Languages { get; private set; } = new List<Language>();

        /// <summary>
        /// Unreadable language files are left out.
        /// </summary>
        public static void Generate()
        {
            List<Language> languages = new List<Language>() { new Language() { Translation = "English", ISO = "en" } };
            string folder = @".\Languages";
            if (Directory.Exists(folder))
            {
                foreach (string fileName in Directory.GetFiles(folder, "*.xml"))
                {
                    try
                    {
                        LanguageFile file = LanguageFile.Read(fileName);
                        languages.Add(new Language() { Translation = file.Translation, ISO = file.ISO });
                    }
                    catch
                    {
                    }
                }
            }
            Languages = languages;
        }
    }
}
