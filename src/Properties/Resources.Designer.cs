namespace ElneTor.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElneTor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap background_downloaded {
            get {
                object obj = ResourceManager.GetObject("background_downloaded", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap background_downloading {
            get {
                object obj = ResourceManager.GetObject("background_downloading", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap background_uploaded {
            get {
                object obj = ResourceManager.GetObject("background_uploaded", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap background_uploading {
            get {
                object obj = ResourceManager.GetObject("background_uploading", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap dir_normal {
            get {
                object obj = ResourceManager.GetObject("dir_normal", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   提示
        /// </summary>
        internal static string TooltipString {
            get {
                return ResourceManager.GetString("TooltipString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   检测到新版本的文件传输助手，是否立即更新？
        /// </summary>
        internal static string WhetherUpdate {
            get {
                return ResourceManager.GetString("WhetherUpdate", resourceCulture);
            }
        }
    }
}
