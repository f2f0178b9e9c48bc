using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FenvaRa;
using torsaFen.Forms.Dialogs;
using torsaFen.ModuleManager;
using Utilities;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Dialogs, pages and the module manager, driven through their own controls as a user would.
    /// </summary>
    public class FormsTests
    {
        /// <summary>
        /// Runs <paramref name="open"/>, which shows a modal dialog of type T from its constructor, and
        /// drives the dialog once it is on screen. A dialog still open after 10 seconds is closed, so
        /// the test cannot hang.
        /// </summary>
        static T WithModal<T>(Func<T> open, Action<T> drive) where T : Form
        {
            Exception failure = null;
            int ticks = 0;
            bool driven = false;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    ticks++;
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                    if (form == null)
                        return;
                    if (!driven)
                    {
                        driven = true;
                        try { drive(form); }
                        catch (Exception ex) { failure = ex; }
                    }
                    if (ticks > 200 || failure != null)
                        form.Close();
                };
                timer.Start();
                T dialog = open();
                timer.Stop();
                if (failure != null)
                    throw new Exception("driving the dialog failed", failure);
                Assert.True(driven, "the dialog was never shown");
                return dialog;
            }
        }

        static TControl Find<TControl>(Control parent, string name) where TControl : Control
        {
            return (TControl)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Types a value and presses Confirm; returns the dialog's Result right after.</summary>
        static DialogResult Enter(ValueInputDialog dialog, string text)
        {
            Find<TextBox>(dialog, "ValueBox").Text = text;
            Find<Button>(dialog, "BTN_Confirm").PerformClick();
            return dialog.Result;
        }

        [Fact]
        public void TheValueDialogTakesOnlyWholeNumbersFromMinToMaxWhenAskedForAnInteger()
        {
            var refused = new List<DialogResult>();
            // as the loiter wizard asks for its altitude: whole metres from 35 to 110
            ValueInputDialog dialog = WithModal(
                () => new ValueInputDialog("altitude of the loiter [m]", "100", 35, 110, true, false, "Confirm", "Cancel"),
                d =>
                {
                    foreach (string text in new[] { "34", "111", "50.5", "abc", "" })
                        refused.Add(Enter(d, text));
                    Enter(d, "110");
                });

            Assert.All(refused, result => Assert.Equal(DialogResult.Cancel, result));
            Assert.Equal(DialogResult.OK, dialog.Result);
            Assert.Equal("110", dialog.Value);
            Assert.Contains("35", Find<Label>(dialog, "RuleText").Text);
        }

        [Fact]
        public void TheValueDialogTakesFractionsForAQuantityInUnitsAndAnyTextForAName()
        {
            DialogResult tooLarge = DialogResult.None;
            // as the loiter radius: a quantity in units, -999 to 999, with a comma as decimal point
            ValueInputDialog radius = WithModal(
                () => new ValueInputDialog("Enter loiter radius (m):", "80", -999, 999, true, true, "Confirm", "Cancel"),
                d =>
                {
                    tooLarge = Enter(d, "999.5");
                    Enter(d, "-12,5");
                });
            Assert.Equal(DialogResult.Cancel, tooLarge);
            Assert.Equal(DialogResult.OK, radius.Result);
            Assert.Equal("-12,5", radius.Value);

            // as the rename of a geofence: no number asked, any text goes
            ValueInputDialog name = WithModal(
                () => new ValueInputDialog("Rename geofence:", "Fence", float.MinValue, float.MaxValue, false, false, "Confirm", "Cancel"),
                d => Enter(d, "North field"));
            Assert.Equal(DialogResult.OK, name.Result);
            Assert.Equal("North field", name.Value);

            // Cancel leaves the text given to the dialog
            ValueInputDialog cancelled = WithModal(
                () => new ValueInputDialog("Enter rows count:", "3", float.MinValue, float.MaxValue, true, false, "Confirm", "Cancel"),
                d =>
                {
                    Find<TextBox>(d, "ValueBox").Text = "7";
                    Find<Button>(d, "BTN_Cancel").PerformClick();
                });
            Assert.Equal(DialogResult.Cancel, cancelled.Result);
            Assert.Equal("3", cancelled.Value);
        }

        [Fact]
        public void AnExtensionSwitchedOffAndOnInTheModuleManagerIsFoundUnderAnyLetterCase()
        {
            using (var folders = new TestFolders())
            {
                Settings.Instance["ExtensionsSwitchedOff"] = null;
                // a DLL with version information, named as a plugin
                string dll = Path.Combine(folders.UserData, "TrimPlugin.dll");
                File.Copy(typeof(PluginLoader).Assembly.Location, dll);
                var row = new ModuleControlUI(dll);
                Button switchButton = Find<Button>(row, "BTN_Switch");
                Assert.Equal("Switch off", switchButton.Text);

                switchButton.PerformClick();

                Assert.True(PluginLoader.IsSwitchedOff("trimplugin"));
                Assert.True(PluginLoader.IsSwitchedOff("TRIMPLUGIN"));
                Assert.Equal("Switch on", switchButton.Text);
                Assert.Equal("Off after the restart of torsaFen", Find<Label>(row, "LBL_State").Text);

                // switching off again under another case keeps one entry; the choice is saved
                PluginLoader.SetSwitchedOff("TRIMPLUGIN", true);
                Assert.Single(PluginLoader.SwitchedOffDllNames());
                Settings.Instance["ExtensionsSwitchedOff"] = null;
                Settings.Instance.Load();
                Assert.True(PluginLoader.IsSwitchedOff("TrimPlugin"));

                // switched on under yet another case, the name leaves the list
                PluginLoader.SetSwitchedOff("trimPlugin", false);
                Assert.False(PluginLoader.IsSwitchedOff("TrimPlugin"));
                Assert.Empty(PluginLoader.SwitchedOffDllNames());
            }
        }
    }
}
