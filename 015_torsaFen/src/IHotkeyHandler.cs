using System.Windows.Forms;

namespace torsaFen
{
    /// <summary>A part of the program that wants the main window's key presses first.</summary>
    public interface IHotkeyHandler
    {
        /// <summary>True when the key was handled and goes no further.</summary>
        bool HandleKeyEvent(KeyEventArgs e);
    }
}
