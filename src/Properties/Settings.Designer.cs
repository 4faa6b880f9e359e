namespace ElveRo.Properties
{
    /// <summary>
    /// The user's settings; BaseAddress is the EvveTix web service that every call goes to.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AccessToken
        {
            get { return ((string)(this["AccessToken"])); }
            set { this["AccessToken"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PrivatePgpKey
        {
            get { return ((string)(this["PrivatePgpKey"])); }
            set { this["PrivatePgpKey"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PublicPgpKey
        {
            get { return ((string)(this["PublicPgpKey"])); }
            set { this["PublicPgpKey"] = value; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:5080/")]
        public string BaseAddress
        {
            get { return ((string)(this["BaseAddress"])); }
        }
    }
}
