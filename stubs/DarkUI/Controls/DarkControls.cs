// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Controls
{
    public class DarkLabel : Label
    {
        public DarkLabel()
        {
            ForeColor = Colors.LightText;
        }
    }

    /// <summary>A flat button; its hover and press colours follow the palette as it is when the mouse arrives.</summary>
    public class DarkButton : Button
    {
        public DarkButton()
        {
            FlatStyle = FlatStyle.Flat;
            BackColor = Colors.LightBackground;
            ForeColor = Colors.LightText;
            UpdateFlatColors();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            UpdateFlatColors();
            base.OnMouseEnter(e);
        }

        void UpdateFlatColors()
        {
            FlatAppearance.BorderColor = Colors.GreySelection;
            FlatAppearance.MouseOverBackColor = Colors.LighterBackground;
            FlatAppearance.MouseDownBackColor = Colors.DarkBackground;
        }
    }

    public class DarkTextBox : TextBox
    {
        public DarkTextBox()
        {
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = Colors.LightBackground;
            ForeColor = Colors.LightText;
        }
    }

    public class DarkCheckBox : CheckBox
    {
        public DarkCheckBox()
        {
            ForeColor = Colors.LightText;
        }
    }

    public class DarkRadioButton : RadioButton
    {
        public DarkRadioButton()
        {
            ForeColor = Colors.LightText;
        }
    }
}
