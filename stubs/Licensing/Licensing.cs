// Stand-in for the licensing library and its licence server, which cannot be had here. It never
// grants a licence: IsValidLicense is always false, Validate always refuses, and the activation
// form only says that the licence cannot be activated here.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Licensing
{
    /// <summary>Base of the program's licence class: no licence is ever valid here.</summary>
    public class GDLicenseManager
    {
        public bool IsValidLicense => false;
    }

    /// <summary>Grants no design-time or run-time licence.</summary>
    public class GDLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
                throw new LicenseException(type, instance, "The licence cannot be checked here.");
            return null;
        }
    }

    /// <summary>The licence server's answer: always refused.</summary>
    public class LicenseValidator
    {
        static readonly LicenseValidator instance = new LicenseValidator();

        public static LicenseValidator Instance() => instance;

        public bool Validate(string guid) => false;

        /// <summary>There is no stored licence to remove.</summary>
        public void RemoveRegistryEntry(string guid)
        {
        }
    }

    /// <summary>Shows the product's licence GUID and that it cannot be activated here.</summary>
    public class LicenseForm : Form
    {
        public LicenseForm(string guid)
        {
            Text = "Licence";
            ClientSize = new Size(460, 150);
            BackColor = Color.FromArgb(60, 63, 65);
            ForeColor = Color.Gainsboro;
            var message = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "This copy has no licence.\n\nProduct " + guid + "\n\nThe licence cannot be activated here.",
            };
            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, Height = 30, FlatStyle = FlatStyle.Flat };
            close.Click += (s, e) => Close();
            Controls.Add(message);
            Controls.Add(close);
        }
    }
}
