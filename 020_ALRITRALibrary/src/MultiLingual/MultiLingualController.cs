using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALRITRA.Library.Helpers;

namespace ALRITRA.Library.MultiLingual
{
    /// <summary>
    /// One language file, "&lt;ISO&gt;.xml": the language's own name, its reading direction and
    /// a text for each MLString, keyed "&lt;class full name&gt;.&lt;field name&gt;".
    /// </summary>
    public class LanguageFile
    {
        public string ISO { get; set; }

        public string Translation { get; set; }

        public bool LeftToRight { get; set; } = true;

        public List<LanguageText> Texts { get; set; } = new List<LanguageText>();

        public static LanguageFile Read(string fileName)
        {
            return (LanguageFile)XmlHelper.Read(fileName, typeof(LanguageFile));
        }
    }

    public class LanguageText
    {
        public string Key { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// Translates the MLString fields of the [MLClass] classes in an application's assembly and
    /// the assemblies it references.
    /// </summary>
    public class MultiLingualController
    {
        public static MultiLingualController Instance { get; } = new MultiLingualController();

        public bool LeftToRight { get; private set; } = true;

        /// <summary>
        /// Writes "&lt;path&gt;&lt;iso&gt;.xml" holding every source text, for a translator to
        /// fill in.
        /// </summary>
        public void GenerateLanguageFiles(Type application, string iso, string path)
        {
            LanguageFile file = new LanguageFile() { ISO = iso, Translation = iso };
            foreach (KeyValuePair<string, MLString> text in Strings(application))
            {
                file.Texts.Add(new LanguageText() { Key = text.Key, Text = text.Value.Source });
            }
            XmlHelper.Write(Path.Combine(path, iso + ".xml"), file);
        }

        /// <summary>
        /// Takes the texts from "&lt;path&gt;\&lt;iso&gt;.xml"; with no readable such file (English)
        /// or no entry for a text, the source text is used.
        /// </summary>
        public void ChangeLanguage(Type application, string path, string translation, string iso)
        {
            LanguageFile file = new LanguageFile();
            try
            {
                file = LanguageFile.Read(Path.Combine(path, iso + ".xml"));
            }
            catch
            {
            }
            Dictionary<string, string> texts = new Dictionary<string, string>();
            foreach (LanguageText text in file.Texts)
            {
                texts[text.Key] = text.Text;
            }

            foreach (KeyValuePair<string, MLString> text in Strings(application))
            {
                text.Value.Text = texts.TryGetValue(text.Key, out string translated) ? translated : text.Value.Source;
            }
            LeftToRight = file.LeftToRight;
        }

        private static IEnumerable<KeyValuePair<string, MLString>> Strings(Type application)
        {
            List<Assembly> assemblies = new List<Assembly>() { application.Assembly };
            foreach (AssemblyName name in application.Assembly.GetReferencedAssemblies())
            {
                try
                {
                    assemblies.Add(Assembly.Load(name));
                }
                catch
                {
                }
            }

            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(MLClassAttribute), false)))
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(MLString)))
                {
                    yield return new KeyValuePair<string, MLString>(type.FullName + "." + field.Name, (MLString)field.GetValue(null));
                }
            }
        }
    }
}
