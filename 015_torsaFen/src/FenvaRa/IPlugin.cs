using DarkUI.Docking;

namespace FenvaRa
{
    /// <summary>
    /// What an extension DLL in Plugins/ offers the host. The host finds the class by this
    /// interface's full name and creates it with its public parameterless constructor.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        /// <summary>"" for no menu item, "Top/Item" for an item in the top strip's dropdown Top, a single word for the Plugins dropdown.</summary>
        string MenuPath { get; }

        /// <summary>Name of the top-strip dropdown after which a new dropdown is inserted.</summary>
        string InsertAfter { get; }

        /// <summary>Lowest host version the plugin runs on.</summary>
        string gcsVersion { get; }

        /// <summary>A widget is a tool window the host creates at start and docks with the others.</summary>
        bool isWidget { get; }

        DarkToolWindow pluginUI { get; set; }

        bool isLicenseValidated { get; set; }

        void Run();

        void RunOnStart();

        void RunOnClose();
    }
}
