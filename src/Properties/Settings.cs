/*
 * Typed access to the program's settings: a per-user trusted list that can be saved, and two
 * switches fixed by application configuration.
 */
namespace AutoSkype.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so its members can be used from more than one
        /// thread.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User scoped, so a value that is set stays in memory until Save stores it for this user.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string trustUsers
        {
            get { return ((string)(this["trustUsers"])); }
            set { this["trustUsers"] = value; }
        }

        /// <summary>
        /// There is no setter, so only the indexer can change this value at run time.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool StartSkype
        {
            get { return ((bool)(this["StartSkype"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool StopAtLogoffOrExit
        {
            get { return ((bool)(this["StopAtLogoffOrExit"])); }
        }
    }
}
