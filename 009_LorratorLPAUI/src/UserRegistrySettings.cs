/*
 * Holds the user's UI preferences as static properties and moves them to and from the current
 * user's registry through the library's CurrentUserRegistry helper. ReadSettings fills all seven
 * properties, and WriteSettings stores them back under the same value names. Code elsewhere reads
 * this in-memory copy rather than the registry, for example the result formatting in the device
 * status view models. Until ReadSettings runs, the properties keep their type defaults: null,
 * false and 0.
 */
using Lorrator.LPParticles;
namespace Lorrator.LPAUI
{
    public class UserRegistrySettings
    {
        /// <summary>
        /// These are the value names in the registry, and reads and writes share them, so renaming
        /// one stops it finding the value stored under the old name.
        /// </summary>
        private const string languageSetting = "Language";
        private const string descriptionSetting = "Description";
        private const string reasonSetting = "Reason";
        private const string extendedSetting = "Extended";
        private const string hideWhenMinimisedSetting = "HideWhenMinimised";
        private const string themeSetting = "Theme";
        private const string resultFormatSetting = "ResultFormat";

        public static string Language { get; set; }
        public static bool Description { get; set; }
        public static bool Reason { get; set; }
        public static bool Extended { get; set; }
        public static bool HideWhenMinimised { get; set; }
        public static int Theme { get; set; }
        public static ParticleInfo.Format ResultFormat { get; set; }

        public static void ReadSettings()
        {
            Language = Lorrator.Library.Registry.CurrentUserRegistry.GetString(languageSetting);
            Description = Lorrator.Library.Registry.CurrentUserRegistry.GetBool(descriptionSetting);
            Reason = Lorrator.Library.Registry.CurrentUserRegistry.GetBool(reasonSetting);
            Extended = Lorrator.Library.Registry.CurrentUserRegistry.GetBool(extendedSetting);
            HideWhenMinimised = Lorrator.Library.Registry.CurrentUserRegistry.GetBool(hideWhenMinimisedSetting);
            Theme = Lorrator.Library.Registry.CurrentUserRegistry.GetInt(themeSetting);
            // The format is stored as a plain int, so the cast accepts any stored number,
            // including one with no named Format member.
            ResultFormat = (ParticleInfo.Format)Lorrator.Library.Registry.CurrentUserRegistry.GetInt(resultFormatSetting);
        }

        public static void WriteSettings()
        {             
            Lorrator.Library.Registry.CurrentUserRegistry.SetString(languageSetting, Language);
            Lorrator.Library.Registry.CurrentUserRegistry.SetBool(descriptionSetting, Description);
            Lorrator.Library.Registry.CurrentUserRegistry.SetBool(reasonSetting, Reason);
            Lorrator.Library.Registry.CurrentUserRegistry.SetBool(extendedSetting, Extended);
            Lorrator.Library.Registry.CurrentUserRegistry.SetBool(hideWhenMinimisedSetting, HideWhenMinimised);
            Lorrator.Library.Registry.CurrentUserRegistry.SetInt(themeSetting, Theme);
            Lorrator.Library.Registry.CurrentUserRegistry.SetInt(resultFormatSetting, (int)ResultFormat);
        }
    }
}
