/*
 * Typed access to the player's settings through ApplicationSettingsBase. Each property reads and
 * writes the base indexer under its own name. Default is the single shared, synchronized instance.
 * Application-scoped values have only getters, so they are read-only at run time.
 */
using System.Configuration;

namespace Teldetia.Client.Properties
{
    /// <summary>
    /// The player's settings. User-scoped values are saved per user by Save(); their defaults, and
    /// ClientServer in particular, can be set in the userSettings section of Teldetia.Client.exe.config.
    /// The file names are those of the files kept under %APPDATA%\TeldeTia.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized locks every access, so the timer and tracker threads can read settings at
        /// the same time.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// FileDownloadAgent builds save paths as LibraryPath + "\" + SavedAs. With the empty
        /// default, "a.jpg" becomes "\a.jpg", at the root of the current drive.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LibraryPath
        {
            // The indexer key must equal the property name; a different key throws
            // SettingsPropertyNotFoundException.
            get { return (string)this["LibraryPath"]; }
            set { this["LibraryPath"] = value; }
        }

        /// <summary>
        /// By default this points to port 8080 on the loopback address.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8080")]
        public string ClientServer
        {
            get { return (string)this["ClientServer"]; }
            set { this["ClientServer"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SplashOverride
        {
            get { return (string)this["SplashOverride"]; }
            set { this["SplashOverride"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool isRegistred
        {
            // The string "False" is converted to a boolean before this cast unboxes it.
            get { return (bool)this["isRegistred"]; }
            set { this["isRegistred"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double ScreenWidth
        {
            // The default is 0.
            get { return (double)this["ScreenWidth"]; }
            set { this["ScreenWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double ScreenHeight
        {
            get { return (double)this["ScreenHeight"]; }
            set { this["ScreenHeight"] = value; }
        }

        /// <summary>
        /// These names are of files under %APPDATA%\TeldeTia, and they cannot be set in code.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("TeldeTiaSettings.xml")]
        public string AppSettings
        {
            get { return (string)this["AppSettings"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ChangeTrackerManager.xml")]
        public string ChangeTrackerManager
        {
            get { return (string)this["ChangeTrackerManager"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("RequiredFiles.xml")]
        public string RequiredFilesFile
        {
            get { return (string)this["RequiredFilesFile"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Schedule.json")]
        public string ScheduleFile
        {
            get { return (string)this["ScheduleFile"]; }
        }
    }
}
