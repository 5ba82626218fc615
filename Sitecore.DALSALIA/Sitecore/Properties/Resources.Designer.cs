namespace Sitecore.Properties {
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Globalization;
    using System.CodeDom.Compiler;
    
    
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    [CompilerGenerated]
    internal class Resources {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Sitecore.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string BROWSE_TITLE {
            get {
                return ResourceManager.GetString("BROWSE_TITLE", resourceCulture);
            }
        }
        
        internal static string CANNOT_BE_EMPTY {
            get {
                return ResourceManager.GetString("CANNOT_BE_EMPTY", resourceCulture);
            }
        }
        
        internal static string CANNOT_BE_NULL_OR_EMPTY {
            get {
                return ResourceManager.GetString("CANNOT_BE_NULL_OR_EMPTY", resourceCulture);
            }
        }
        
        internal static string CLOSE {
            get {
                return ResourceManager.GetString("CLOSE", resourceCulture);
            }
        }
        
        internal static string COMPLETED {
            get {
                return ResourceManager.GetString("COMPLETED", resourceCulture);
            }
        }
        
        internal static string DATABASE_TITLE {
            get {
                return ResourceManager.GetString("DATABASE_TITLE", resourceCulture);
            }
        }
        
        internal static string DIFFPROVIDERS {
            get {
                return ResourceManager.GetString("DIFFPROVIDERS", resourceCulture);
            }
        }
        
        internal static string ESTIMATING {
            get {
                return ResourceManager.GetString("ESTIMATING", resourceCulture);
            }
        }
        
        internal static string EXECUTING {
            get {
                return ResourceManager.GetString("EXECUTING", resourceCulture);
            }
        }
        
        internal static string FAIL_TASK {
            get {
                return ResourceManager.GetString("FAIL_TASK", resourceCulture);
            }
        }
        
        internal static string FAILED {
            get {
                return ResourceManager.GetString("FAILED", resourceCulture);
            }
        }
        
        internal static string FAILEDON {
            get {
                return ResourceManager.GetString("FAILEDON", resourceCulture);
            }
        }
        
        internal static string FILE_TITLE {
            get {
                return ResourceManager.GetString("FILE_TITLE", resourceCulture);
            }
        }
        
        internal static string FILENOTFOUND {
            get {
                return ResourceManager.GetString("FILENOTFOUND", resourceCulture);
            }
        }
        
        internal static string HIDE {
            get {
                return ResourceManager.GetString("HIDE", resourceCulture);
            }
        }
        
        internal static string HIDEDETAILS {
            get {
                return ResourceManager.GetString("HIDEDETAILS", resourceCulture);
            }
        }
        
        internal static string MONITORE {
            get {
                return ResourceManager.GetString("MONITORE", resourceCulture);
            }
        }
        
        internal static string PROCESSED {
            get {
                return ResourceManager.GetString("PROCESSED", resourceCulture);
            }
        }
        
        internal static string REFRESH_TITLE {
            get {
                return ResourceManager.GetString("REFRESH_TITLE", resourceCulture);
            }
        }
        
        internal static string SERVER {
            get {
                return ResourceManager.GetString("SERVER", resourceCulture);
            }
        }
        
        internal static string SETTING_WIZARD {
            get {
                return ResourceManager.GetString("SETTING_WIZARD", resourceCulture);
            }
        }
        
        internal static string SHOWDETAILS {
            get {
                return ResourceManager.GetString("SHOWDETAILS", resourceCulture);
            }
        }
        
        internal static string SOURCE {
            get {
                return ResourceManager.GetString("SOURCE", resourceCulture);
            }
        }
        
        internal static string SOURCE_DATABASE {
            get {
                return ResourceManager.GetString("SOURCE_DATABASE", resourceCulture);
            }
        }
        
        internal static string SOURCE_FILE {
            get {
                return ResourceManager.GetString("SOURCE_FILE", resourceCulture);
            }
        }
        
        internal static string SOURCE_SERVER {
            get {
                return ResourceManager.GetString("SOURCE_SERVER", resourceCulture);
            }
        }
        
        internal static string STOP_MESSAGE {
            get {
                return ResourceManager.GetString("STOP_MESSAGE", resourceCulture);
            }
        }
        
        internal static string SUCCESS_TASK {
            get {
                return ResourceManager.GetString("SUCCESS_TASK", resourceCulture);
            }
        }
        
        internal static string TARGET {
            get {
                return ResourceManager.GetString("TARGET", resourceCulture);
            }
        }
        
        internal static string TARGET_DATABASE {
            get {
                return ResourceManager.GetString("TARGET_DATABASE", resourceCulture);
            }
        }
        
        internal static string TARGET_FILE {
            get {
                return ResourceManager.GetString("TARGET_FILE", resourceCulture);
            }
        }
        
        internal static string TARGET_SERVER {
            get {
                return ResourceManager.GetString("TARGET_SERVER", resourceCulture);
            }
        }
        
        internal static string TASKSUMMARY {
            get {
                return ResourceManager.GetString("TASKSUMMARY", resourceCulture);
            }
        }
        
        internal static string TEST {
            get {
                return ResourceManager.GetString("TEST", resourceCulture);
            }
        }
        
        internal static string TEST_RESULT {
            get {
                return ResourceManager.GetString("TEST_RESULT", resourceCulture);
            }
        }
        
        internal static string TOTAL_TASK {
            get {
                return ResourceManager.GetString("TOTAL_TASK", resourceCulture);
            }
        }
        
        internal static string WAIT_TASK {
            get {
                return ResourceManager.GetString("WAIT_TASK", resourceCulture);
            }
        }
        
        internal static string WAITING {
            get {
                return ResourceManager.GetString("WAITING", resourceCulture);
            }
        }

    }
}
