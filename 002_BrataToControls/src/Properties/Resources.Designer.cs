namespace BrataTo.Controls.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("BrataTo.Controls.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static global::System.Drawing.Icon BrataTo {
            get {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("BrataTo", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap CheckAlertIcon {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("CheckAlertIcon", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ErrorAlertIcon {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ErrorAlertIcon", resourceCulture);
            }
        }
    }
}
