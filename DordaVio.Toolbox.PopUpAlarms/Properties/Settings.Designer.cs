namespace DordaVio.Toolbox.PopUpAlarms.Properties;

[System.Runtime.CompilerServices.CompilerGenerated]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.12.0.0")]
internal sealed class Settings : System.Configuration.ApplicationSettingsBase
{
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));

    public static Settings Default => defaultInstance;

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string TriggeredAlarmsWindow_Placement {
        get {
            return ((string)(this["TriggeredAlarmsWindow_Placement"]));
        }
        set {
            this["TriggeredAlarmsWindow_Placement"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool TriggeredAlarmsWindow_AlwaysOnTop {
        get {
            return ((bool)(this["TriggeredAlarmsWindow_AlwaysOnTop"]));
        }
        set {
            this["TriggeredAlarmsWindow_AlwaysOnTop"] = value;
        }
    }
}
