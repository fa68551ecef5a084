namespace Logistyka.Web.Properties
{
    #region wygenerowana klasa
    /// <summary>
    ///   Klasa zasobu ciągu z odwołaniem z kodu itp.
    /// </summary>
    // Ta klasa została wygenerowana automatycznie za pomocą klasy StronglyTypedResourceBuilder
    // klasa za pośrednictwem narzędzia, takiego jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć członka, edytuj plik ResX, a następnie ponownie uruchom element ResGen
    // z opcją /str lub ponownie utwórz projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUnusedPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   Zwraca buforowane wystąpienie klasy ResourceManager używanej w tej klasie.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Logistyka.Web.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Przesłania bieżącą właściwość CurrentUICulture bieżącego wątku dla wszystkich
        ///   przypadków przeszukiwania zasobu przy użyciu tej klasy zasobu ciągu z odwołaniem z kodu.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg z odwołaniem z kodu podobny do BASE.
        /// </summary>
        public static string Serial_BASE {
            get {
                return ResourceManager.GetString("Serial_BASE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg z odwołaniem z kodu podobny do IMC_PASS.
        /// </summary>
        public static string Serial_IMC_PASS {
            get {
                return ResourceManager.GetString("Serial_IMC_PASS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg z odwołaniem z kodu podobny do MAC.
        /// </summary>
        public static string Serial_MAC {
            get {
                return ResourceManager.GetString("Serial_MAC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg z odwołaniem z kodu podobny do MODEM1.
        /// </summary>
        public static string Serial_MODEM1 {
            get {
                return ResourceManager.GetString("Serial_MODEM1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg z odwołaniem z kodu podobny do MODEM2.
        /// </summary>
        public static string Serial_MODEM2 {
            get {
                return ResourceManager.GetString("Serial_MODEM2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg z odwołaniem z kodu podobny do Płytka Proc.
        /// </summary>
        public static string Serial_PłytkaProc {
            get {
                return ResourceManager.GetString("Serial_PłytkaProc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg z odwołaniem z kodu podobny do SBC.
        /// </summary>
        public static string Serial_SBC {
            get {
                return ResourceManager.GetString("Serial_SBC", resourceCulture);
            }
        }
    }
    #endregion
}
