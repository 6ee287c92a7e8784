namespace CallaBex.Diagnostic.AntifraudLaw.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CallaBex.Diagnostic.AntifraudLaw.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap icono_info_detallada {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("icono_info_detallada")));
            }
        }
        
        internal static System.Drawing.Bitmap info_16x16 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("info_16x16")));
            }
        }
    }
}
