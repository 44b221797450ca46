using System.Configuration;

namespace PubAssist_FTP.Properties
{
    /// <summary>
    /// The user's settings, read from the userSettings section of the program's .config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>Completion sound: 0 ding, 1 done, 2 musicbox, 3 twotone.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Sound
        {
            get { return (int)this["Sound"]; }
            set { this["Sound"] = value; }
        }
    }
}
