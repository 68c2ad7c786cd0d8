/*
 * Holds per-user settings with one string, XmlExportDirectory, that defaults to "C:\". Values are
 * read and written through the ApplicationSettingsBase indexer by key and persist only after Save
 * is called.
 */
namespace TORTERIO.TORTERIOTools {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
            
            /// <summary>
            /// Default returns this one synchronized wrapper, so all callers share the same
            /// settings values.
            /// </summary>
            private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
            
            public static Settings Default {
                get {
                    return defaultInstance;
                }
            }
            
            [global::System.Configuration.UserScopedSettingAttribute()]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Configuration.DefaultSettingValueAttribute("C:\\")]
            public string XmlExportDirectory {
                get {
                    return ((string)(this["XmlExportDirectory"]));
                }
                set {
                    this["XmlExportDirectory"] = value;
                }
            }
        }
    }
