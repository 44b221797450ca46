using System.Configuration;

namespace PubAssist_FTP.Properties
{
    /// <summary>
    /// The program's settings, chosen in the applicationSettings section of its .config (Mono
    /// ignores the values that a .config gives in userSettings).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>Completion sound: 0 ding, 1 done, 2 musicbox, 3 twotone.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public int Sound
        {
            get { return (int)this["Sound"]; }
            set { this["Sound"] = value; }
        }
    }
}
