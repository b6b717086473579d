namespace FileManager.Eip {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ProdType {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProdType() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FileManager.Eip.ProdType", typeof(ProdType).Assembly);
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
        
        internal static string hex0x00 {
            get {
                return ResourceManager.GetString("hex0x00", resourceCulture);
            }
        }
        
        internal static string hex0x02 {
            get {
                return ResourceManager.GetString("hex0x02", resourceCulture);
            }
        }
        
        internal static string hex0x03 {
            get {
                return ResourceManager.GetString("hex0x03", resourceCulture);
            }
        }
        
        internal static string hex0x04 {
            get {
                return ResourceManager.GetString("hex0x04", resourceCulture);
            }
        }
        
        internal static string hex0x05 {
            get {
                return ResourceManager.GetString("hex0x05", resourceCulture);
            }
        }
        
        internal static string hex0x06 {
            get {
                return ResourceManager.GetString("hex0x06", resourceCulture);
            }
        }
        
        internal static string hex0x07 {
            get {
                return ResourceManager.GetString("hex0x07", resourceCulture);
            }
        }
        
        internal static string hex0x09 {
            get {
                return ResourceManager.GetString("hex0x09", resourceCulture);
            }
        }
        
        internal static string hex0x0C {
            get {
                return ResourceManager.GetString("hex0x0C", resourceCulture);
            }
        }
        
        internal static string hex0x0E {
            get {
                return ResourceManager.GetString("hex0x0E", resourceCulture);
            }
        }
        
        internal static string hex0x10 {
            get {
                return ResourceManager.GetString("hex0x10", resourceCulture);
            }
        }
        
        internal static string hex0x13 {
            get {
                return ResourceManager.GetString("hex0x13", resourceCulture);
            }
        }
        
        internal static string hex0x15 {
            get {
                return ResourceManager.GetString("hex0x15", resourceCulture);
            }
        }
        
        internal static string hex0x16 {
            get {
                return ResourceManager.GetString("hex0x16", resourceCulture);
            }
        }
        
        internal static string hex0x17 {
            get {
                return ResourceManager.GetString("hex0x17", resourceCulture);
            }
        }
        
        internal static string hex0x18 {
            get {
                return ResourceManager.GetString("hex0x18", resourceCulture);
            }
        }
        
        internal static string hex0x1A {
            get {
                return ResourceManager.GetString("hex0x1A", resourceCulture);
            }
        }
        
        internal static string hex0x1B {
            get {
                return ResourceManager.GetString("hex0x1B", resourceCulture);
            }
        }
        
        internal static string hex0x1C {
            get {
                return ResourceManager.GetString("hex0x1C", resourceCulture);
            }
        }
        
        internal static string hex0x1D {
            get {
                return ResourceManager.GetString("hex0x1D", resourceCulture);
            }
        }
        
        internal static string hex0x1E {
            get {
                return ResourceManager.GetString("hex0x1E", resourceCulture);
            }
        }
        
        internal static string hex0x1F {
            get {
                return ResourceManager.GetString("hex0x1F", resourceCulture);
            }
        }
        
        internal static string hex0x20 {
            get {
                return ResourceManager.GetString("hex0x20", resourceCulture);
            }
        }
        
        internal static string hex0x21 {
            get {
                return ResourceManager.GetString("hex0x21", resourceCulture);
            }
        }
        
        internal static string hex0x22 {
            get {
                return ResourceManager.GetString("hex0x22", resourceCulture);
            }
        }
        
        internal static string hex0x23 {
            get {
                return ResourceManager.GetString("hex0x23", resourceCulture);
            }
        }
        
        internal static string hex0x24 {
            get {
                return ResourceManager.GetString("hex0x24", resourceCulture);
            }
        }
        
        internal static string hex0x25 {
            get {
                return ResourceManager.GetString("hex0x25", resourceCulture);
            }
        }
        
        internal static string hex0x26 {
            get {
                return ResourceManager.GetString("hex0x26", resourceCulture);
            }
        }
        
        internal static string hex0x27 {
            get {
                return ResourceManager.GetString("hex0x27", resourceCulture);
            }
        }
        
        internal static string hex0x28 {
            get {
                return ResourceManager.GetString("hex0x28", resourceCulture);
            }
        }
        
        internal static string hex0x29 {
            get {
                return ResourceManager.GetString("hex0x29", resourceCulture);
            }
        }
        
        internal static string hex0x2A {
            get {
                return ResourceManager.GetString("hex0x2A", resourceCulture);
            }
        }
        
        internal static string hex0x2B {
            get {
                return ResourceManager.GetString("hex0x2B", resourceCulture);
            }
        }
        
        internal static string hex0x2C {
            get {
                return ResourceManager.GetString("hex0x2C", resourceCulture);
            }
        }
        
        internal static string hex0x2D {
            get {
                return ResourceManager.GetString("hex0x2D", resourceCulture);
            }
        }
        
        internal static string hex0x2E {
            get {
                return ResourceManager.GetString("hex0x2E", resourceCulture);
            }
        }
        
        internal static string hex0x2F {
            get {
                return ResourceManager.GetString("hex0x2F", resourceCulture);
            }
        }
        
        internal static string hex0x30 {
            get {
                return ResourceManager.GetString("hex0x30", resourceCulture);
            }
        }
        
        internal static string hex0x31 {
            get {
                return ResourceManager.GetString("hex0x31", resourceCulture);
            }
        }
        
        internal static string hex0x32 {
            get {
                return ResourceManager.GetString("hex0x32", resourceCulture);
            }
        }
        
        internal static string hex0xC8 {
            get {
                return ResourceManager.GetString("hex0xC8", resourceCulture);
            }
        }
    }
}
