namespace PrileLix.ObbeRex.Properties {
    /// <summary>
    ///   Classe di risorse fortemente tipizzata per la ricerca delle stringhe localizzate e così via.
    /// </summary>
    // Questa classe è stata generata automaticamente dalla classe StronglyTypedResourceBuilder
    // tramite uno strumento quale ResGen o Visual Studio.
    // Per aggiungere o rimuovere un membro, modificare il file con estensione ResX ed eseguire nuovamente ResGen
    // con l'opzione /str oppure ricompilare il progetto VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Restituisce l'istanza di ResourceManager nella cache utilizzata da questa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrileLix.ObbeRex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Esegue l'override della proprietà CurrentUICulture del thread corrente per tutte le
        ///   ricerche di risorse eseguite utilizzando questa classe di risorse fortemente tipizzata.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static System.Drawing.Bitmap Cancella {
            get {
                object obj = ResourceManager.GetObject("Cancella", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap Config {
            get {
                object obj = ResourceManager.GetObject("Config", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap CreaMovimenti {
            get {
                object obj = ResourceManager.GetObject("CreaMovimenti", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap Da_A {
            get {
                object obj = ResourceManager.GetObject("Da_A", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap database {
            get {
                object obj = ResourceManager.GetObject("database", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap errore {
            get {
                object obj = ResourceManager.GetObject("errore", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap ErroreInfo {
            get {
                object obj = ResourceManager.GetObject("ErroreInfo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Exit {
            get {
                object obj = ResourceManager.GetObject("Exit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string fatturaordinaria_v1_2_1 {
            get {
                return ResourceManager.GetString("fatturaordinaria_v1_2_1", resourceCulture);
            }
        }

        public static string fatturapa_v1_2 {
            get {
                return ResourceManager.GetString("fatturapa_v1_2", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap Filtro {
            get {
                object obj = ResourceManager.GetObject("Filtro", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Find {
            get {
                object obj = ResourceManager.GetObject("Find", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string FoglioStileAssoSoftware {
            get {
                return ResourceManager.GetString("FoglioStileAssoSoftware", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap iconizzare {
            get {
                object obj = ResourceManager.GetObject("iconizzare", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap Indietro {
            get {
                object obj = ResourceManager.GetObject("Indietro", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap info {
            get {
                object obj = ResourceManager.GetObject("info", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string MC_v1_1 {
            get {
                return ResourceManager.GetString("MC_v1_1", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap Modifica {
            get {
                object obj = ResourceManager.GetObject("Modifica", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static string MT_v1_1 {
            get {
                return ResourceManager.GetString("MT_v1_1", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap New {
            get {
                object obj = ResourceManager.GetObject("New", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string NS_v1_1 {
            get {
                return ResourceManager.GetString("NS_v1_1", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap Off {
            get {
                object obj = ResourceManager.GetObject("Off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap On {
            get {
                object obj = ResourceManager.GetObject("On", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap OrderColumns {
            get {
                object obj = ResourceManager.GetObject("OrderColumns", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap OrderRows {
            get {
                object obj = ResourceManager.GetObject("OrderRows", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap OrderVertical {
            get {
                object obj = ResourceManager.GetObject("OrderVertical", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap Pianificato {
            get {
                object obj = ResourceManager.GetObject("Pianificato", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap Prelievo {
            get {
                object obj = ResourceManager.GetObject("Prelievo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static string RC_v1_1 {
            get {
                return ResourceManager.GetString("RC_v1_1", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap Reso {
            get {
                object obj = ResourceManager.GetObject("Reso", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Save {
            get {
                object obj = ResourceManager.GetObject("Save", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap TestConnection {
            get {
                object obj = ResourceManager.GetObject("TestConnection", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string Theme {
            get {
                return ResourceManager.GetString("Theme", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap Unione {
            get {
                object obj = ResourceManager.GetObject("Unione", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Xmltool {
            get {
                object obj = ResourceManager.GetObject("Xmltool", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
