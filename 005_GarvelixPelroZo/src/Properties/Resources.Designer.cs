namespace Garvelix.PelroZo.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Garvelix.SkyDemon.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string NoticeDuplicateWaypoint {
            get {
                return ResourceManager.GetString("NoticeDuplicateWaypoint", resourceCulture);
            }
        }

        internal static string NoticeGarminMagellanExportSucceeded {
            get {
                return ResourceManager.GetString("NoticeGarminMagellanExportSucceeded", resourceCulture);
            }
        }

        internal static string NoticeMapEntityZoomedOut {
            get {
                return ResourceManager.GetString("NoticeMapEntityZoomedOut", resourceCulture);
            }
        }

        internal static string NoticeRapiDataFailed {
            get {
                return ResourceManager.GetString("NoticeRapiDataFailed", resourceCulture);
            }
        }

        internal static string NoticeRapiInstallAlreadyInstalled {
            get {
                return ResourceManager.GetString("NoticeRapiInstallAlreadyInstalled", resourceCulture);
            }
        }

        internal static string NoticeSyncCompactFramework {
            get {
                return ResourceManager.GetString("NoticeSyncCompactFramework", resourceCulture);
            }
        }

        internal static string NoticeSyncMemory {
            get {
                return ResourceManager.GetString("NoticeSyncMemory", resourceCulture);
            }
        }

        internal static string NoticeSyncMobileNotFoundNoDevice {
            get {
                return ResourceManager.GetString("NoticeSyncMobileNotFoundNoDevice", resourceCulture);
            }
        }

        internal static string NoticeSyncMobileNotFoundRapiError {
            get {
                return ResourceManager.GetString("NoticeSyncMobileNotFoundRapiError", resourceCulture);
            }
        }

        internal static string NoticeSyncProgramFiles {
            get {
                return ResourceManager.GetString("NoticeSyncProgramFiles", resourceCulture);
            }
        }

        internal static string NoticeSyncRegisterBlankDevice {
            get {
                return ResourceManager.GetString("NoticeSyncRegisterBlankDevice", resourceCulture);
            }
        }

        internal static string NoticeSyncRegisterForeignDevice {
            get {
                return ResourceManager.GetString("NoticeSyncRegisterForeignDevice", resourceCulture);
            }
        }

        internal static string NoticeSyncRestartRequired {
            get {
                return ResourceManager.GetString("NoticeSyncRestartRequired", resourceCulture);
            }
        }
    }
}
