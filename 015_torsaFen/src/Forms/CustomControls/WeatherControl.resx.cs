/*
 * Resource accessor for the WeatherControl resources. It hands out one ResourceManager for the
 * resources named "torsaFen.Forms.CustomControls.WeatherControl" in this assembly, created on
 * first use, plus a settable Culture. InternalSyncObject supplies the lock object that guards that
 * first creation. The nested ResourceNames class has no members.
 */
namespace torsaFen.Forms.CustomControls {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Reflection.ObfuscationAttribute(Exclude=true, ApplyToMembers=true)]
    public class WeatherControl {
        
        private static global::System.Resources.ResourceManager _resourceManager;
        
        private static object _internalSyncObject;

        private static global::System.Globalization.CultureInfo _resourceCulture;
        
        public WeatherControl() {
        }

        /// <summary>
        ///   Internal use only.
        /// </summary>
        public static object InternalSyncObject {
            get {
                if ((_internalSyncObject == null)) {
                    // CompareExchange installs the new object only if the field is still null.
                    // Threads racing here therefore share whichever object was stored first,
                    // because the return reads the field, not a local instance.
                    global::System.Threading.Interlocked.CompareExchange(ref _internalSyncObject, new object(), null);
                }
                return _internalSyncObject;
            }
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Double-checked creation. The unlocked test skips the lock once the manager
                // exists. The test inside the lock stops a thread that waited for the lock from
                // creating a second manager.
                if ((_resourceManager == null)) {
                    global::System.Threading.Monitor.Enter(InternalSyncObject);
                    try {
                        if ((_resourceManager == null)) {
                            // The manager looks up resources by this base name in the assembly
                            // that defines WeatherControl.
                            global::System.Threading.Interlocked.Exchange(ref _resourceManager, new global::System.Resources.ResourceManager("torsaFen.Forms.CustomControls.WeatherControl", typeof(WeatherControl).Assembly));
                        }
                    }
                    finally {
                        global::System.Threading.Monitor.Exit(InternalSyncObject);
                    }
                }
                return _resourceManager;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                // Null until a caller assigns it.
                return _resourceCulture;
            }
            set {
                _resourceCulture = value;
            }
        }

        public class ResourceNames {
            public ResourceNames() {
            }
        }
    }
}
