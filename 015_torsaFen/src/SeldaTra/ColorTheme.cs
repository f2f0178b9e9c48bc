/*
 * Switches the application between three color schemes and pushes the chosen colors onto controls.
 * Setting Theme stores the scheme and calls SwitchColors. SwitchColors overwrites the
 * DarkUI.Config.Colors statics shared by DarkUI controls, this instance's four color properties,
 * and the PFD sky and ground colors. ApplyTheme then walks a control tree and copies the instance
 * colors onto each control, with special cases by name and type, so it must run after Theme is
 * set. SwitchIcons is called separately to swap map button images. StatusColor and the static
 * Colors table give scheme-dependent colors without needing an instance.
 */
using DarkUI.Config;
using torsaFen.Forms.CustomControls;
using torsaFen.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.SeldaTra;

/// <summary>
/// Instance state (_theme and the four color properties) changes only through the Theme setter and
/// SwitchColors, while the static members read MainView and DarkUI state directly.
/// </summary>
public class ColorTheme
{
    /// <summary>
    /// Only Night, Day and Dracula are distinct values (0, 1, 2), and every alias below equals one
    /// of them, so switches and dictionary lookups treat DarkMode and Light exactly as Day.
    /// </summary>
    public enum ColorScheme
    {
        Night,
        Day,
        Dracula,
        // The names callers pair with MainView.isDayMode, which is true while the dark scheme shows.
        DayMode = Night,
        BrightDay = Night,
        LightMode = Night,
        NightMode = Day,
        DarkMode = Day,
        // The names callers pair with IsLightScheme.
        Light = Day,
        Dark = Night
    }

    /// <summary>
    /// One scheme's four base colors, kept per scheme in Colors and read by StatusColor and
    /// UpdateRichTextBoxTheme; the instance properties of the same names hold the colors
    /// SwitchColors last set.
    /// </summary>
    public struct ColorSet
    {
        public Color BackColor;

        public Color BackColorLight;

        public Color ForeColor;

        public Color BorderColor;
    }

    /// <summary>
    /// Background and text pair returned by StatusColor for one StatusLevel.
    /// </summary>
    public struct StatusColors
    {
        public Color Back;

        public Color Text;
    }

    public enum StatusLevel
    {
        Normal,
        Inactive,
        Good,
        Warning,
        Alarm
    }

    /// <summary>
    /// Defaults to Night (value 0) before Theme is assigned, but the instance color properties stay
    /// Color.Empty until SwitchColors runs.
    /// </summary>
    private ColorScheme _theme;

    /// <summary>
    /// Read from MainView.isDayMode on every call, not from any ColorTheme instance's Theme.
    /// </summary>
    public static bool IsLightScheme => !MainView.isDayMode;

    /// <summary>
    /// Keyed only by the three distinct values, so a lookup with any alias hits one of these
    /// entries. Night and Dracula BackColor and Dracula BorderColor copy DarkUI's GreyBackground
    /// and DarkBorder once, when the class is first used, so later SwitchColors calls that change
    /// those globals leave these entries as they were.
    /// </summary>
    public static Dictionary<ColorScheme, ColorSet> Colors = new Dictionary<ColorScheme, ColorSet>
    {
        [ColorScheme.Day] = new ColorSet
        {
            BackColor = Color.FromArgb(250, 250, 250),
            BackColorLight = Color.White,
            BorderColor = Color.Gray,
            ForeColor = Color.FromArgb(50, 50, 50)
        },
        [ColorScheme.Night] = new ColorSet
        {
            BackColor = DarkUI.Config.Colors.GreyBackground,
            BackColorLight = Color.Black,
            ForeColor = Color.FromArgb(220, 220, 220),
            BorderColor = Color.DimGray
        },
        [ColorScheme.Dracula] = new ColorSet
        {
            BackColor = DarkUI.Config.Colors.GreyBackground,
            BackColorLight = Color.Black,
            ForeColor = Color.FromArgb(248, 248, 242),
            BorderColor = DarkUI.Config.Colors.DarkBorder
        }
    };

    /// <summary>
    /// Good, Warning and Alarm use fixed colors. Normal, Inactive and any value outside the enum
    /// take DarkUI's LightBackground as read at call time, so they follow the last SwitchColors
    /// call, for example (250, 250, 250) after Day and (69, 73, 74) after Night or Dracula.
    /// </summary>
    public static StatusColors StatusColor(StatusLevel level)
    {
        var color = DarkUI.Config.Colors.LightBackground;
        // Normal falls to the discard arm: its text is the Day entry's ForeColor (50, 50, 50)
        // while IsLightScheme holds and the Night entry's (220, 220, 220) otherwise, while
        // Inactive uses a dimmer grey for each case.
        return level switch
        {
            StatusLevel.Inactive => new StatusColors
            {
                Back = color,
                Text = (IsLightScheme ? Color.FromArgb(100, 100, 100) : Color.FromArgb(185, 185, 185))
            },
            StatusLevel.Good => new StatusColors
            {
                Back = Color.FromArgb(30, 120, 30),
                Text = Color.White
            },
            StatusLevel.Warning => new StatusColors
            {
                Back = Color.FromArgb(230, 120, 0),
                Text = Color.Black
            },
            StatusLevel.Alarm => new StatusColors
            {
                Back = Color.FromArgb(200, 30, 30),
                Text = Color.White
            },
            _ => new StatusColors
            {
                Back = color,
                Text = Colors[IsLightScheme ? ColorScheme.Day : ColorScheme.Night].ForeColor
            }
        };
    }

    /// <summary>
    /// These stay Color.Empty until SwitchColors assigns them; ApplyColorToControl and
    /// UpdateRichTextBoxTheme copy them onto controls.
    /// </summary>
    public Color BackColor { get; set; }
    public Color BackColorLight { get; set; }
    public Color ForeColor { get; set; }

    public Color BorderColor { get; set; }

    public ColorScheme Theme
    {
        get => _theme;
        set
        {
            // The value is stored before SwitchColors runs, and assigning the same scheme again
            // still reruns it; icons are not switched here, so callers that want them must call
            // SwitchIcons as well.
            _theme = value;
            SwitchColors(value);
        }
    }

    /// <summary>
    /// Changes process-wide state: the DarkUI.Config.Colors statics, this instance's four color
    /// properties, and the PFD on MainView._dockAHRS, which must already exist for the Day, Dracula
    /// and Night cases. Nothing is invalidated here; ApplyTheme copies the new colors onto existing
    /// controls.
    /// </summary>
    public void SwitchColors(ColorScheme scheme)
    {
        // Aliases reach these cases by value: Light, NightMode and DarkMode run the Day case, and
        // Dark, DayMode, BrightDay and LightMode run the Night case.
        switch (scheme)
        {
            case ColorScheme.Day:
                DarkUI.Config.Colors.GreyBackground = Color.FromArgb(250, 250, 250);
                DarkUI.Config.Colors.HeaderBackground = Color.FromArgb(245, 245, 245);
                DarkUI.Config.Colors.BlueBackground = Color.FromArgb(250, 250, 250);
                DarkUI.Config.Colors.DarkBlueBackground = Color.FromArgb(250, 250, 250);
                DarkUI.Config.Colors.DarkBackground = Color.FromArgb(235, 235, 235);
                DarkUI.Config.Colors.MediumBackground = Color.FromArgb(250, 250, 250);
                DarkUI.Config.Colors.LightBackground = Color.FromArgb(250, 250, 250);
                DarkUI.Config.Colors.LighterBackground = Color.FromArgb(204, 222, 233);
                DarkUI.Config.Colors.LightestBackground = Color.Black;
                DarkUI.Config.Colors.LightBorder = Color.LightGray;
                DarkUI.Config.Colors.DarkBorder = Color.LightGray;
                DarkUI.Config.Colors.LightText = Color.Black;
                DarkUI.Config.Colors.DisabledText = Color.LightGray;
                DarkUI.Config.Colors.BlueHighlight = Color.FromArgb(204, 222, 233);
                DarkUI.Config.Colors.BlueSelection = Color.FromArgb(250, 250, 250);
                DarkUI.Config.Colors.GreyHighlight = Color.FromArgb(222, 222, 222);
                DarkUI.Config.Colors.GreySelection = Color.FromArgb(204, 222, 233);
                DarkUI.Config.Colors.DarkGreySelection = Color.FromArgb(250, 250, 250);
                DarkUI.Config.Colors.DarkBlueBorder = Color.FromArgb(221, 232, 240);
                DarkUI.Config.Colors.LightBlueBorder = Color.LightGray;
                DarkUI.Config.Colors.ActiveControl = Color.FromArgb(237, 242, 246);
                // Day's instance colors equal the Day entry in Colors.
                BackColor = Color.FromArgb(250, 250, 250);
                BackColorLight = Color.White;
                BorderColor = Color.Gray; 
                ForeColor = Color.FromArgb(50, 50, 50);
                MainView._dockAHRS.PFD.SkyStartColor = Color.FromArgb(85, 142, 187);
                MainView._dockAHRS.PFD.SkyEndColor = Color.FromArgb(85, 142, 187);
                MainView._dockAHRS.PFD.GroundStartColor = Color.FromArgb(80, 55, 35);
                MainView._dockAHRS.PFD.GroundEndColor = Color.FromArgb(80, 55, 35);
                break;
            case ColorScheme.Dracula:
                DarkUI.Config.Colors.GreyBackground = Color.FromArgb(40, 42, 54);
                DarkUI.Config.Colors.HeaderBackground = Color.FromArgb(40, 42, 54);
                DarkUI.Config.Colors.BlueBackground = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.DarkBlueBackground = Color.FromArgb(52, 57, 66);
                DarkUI.Config.Colors.DarkBackground = Color.FromArgb(43, 43, 43);
                DarkUI.Config.Colors.MediumBackground = Color.FromArgb(49, 51, 53);
                DarkUI.Config.Colors.LightBackground = Color.FromArgb(69, 73, 74);
                DarkUI.Config.Colors.LighterBackground = Color.FromArgb(95, 101, 102);
                DarkUI.Config.Colors.LightestBackground = Color.FromArgb(178, 178, 178);
                DarkUI.Config.Colors.LightBorder = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.DarkBorder = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.DarkBlueBorder = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.LightBlueBorder = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.LightText = Color.FromArgb(248, 248, 242);
                DarkUI.Config.Colors.DisabledText = Color.FromArgb(153, 153, 153);
                DarkUI.Config.Colors.BlueHighlight = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.GreyHighlight = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.BlueSelection = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.GreySelection = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.DarkGreySelection = Color.FromArgb(68, 71, 90);
                DarkUI.Config.Colors.ActiveControl = Color.FromArgb(159, 178, 196);
                // Reads back the GreyBackground and DarkBorder assigned above, so these lines must
                // stay after those assignments; BackColor becomes (40, 42, 54) and BorderColor
                // (68, 71, 90).
                BackColor = DarkUI.Config.Colors.GreyBackground;
                BackColorLight = Color.Black;
                ForeColor = Color.FromArgb(248, 248, 242);
                BorderColor = DarkUI.Config.Colors.DarkBorder;
                // Dracula gives the PFD gradients whose start and end differ, unlike Day and
                // Night, whose start and end colors are equal.
                MainView._dockAHRS.PFD.SkyStartColor = Color.FromArgb(100, 100, 100);
                MainView._dockAHRS.PFD.SkyEndColor = Color.FromArgb(186, 186, 186);
                MainView._dockAHRS.PFD.GroundStartColor = Color.FromArgb(46,46,46);
                MainView._dockAHRS.PFD.GroundEndColor = Color.FromArgb(33,33,33);
                break;
            case ColorScheme.Night:
                DarkUI.Config.Colors.GreyBackground = Color.FromArgb(60, 63, 65);
                DarkUI.Config.Colors.HeaderBackground = Color.FromArgb(57, 60, 62);
                DarkUI.Config.Colors.BlueBackground = Color.FromArgb(66, 77, 95);
                DarkUI.Config.Colors.DarkBlueBackground = Color.FromArgb(52, 57, 66);
                DarkUI.Config.Colors.DarkBackground = Color.FromArgb(43, 43, 43);
                DarkUI.Config.Colors.MediumBackground = Color.FromArgb(49, 51, 53);
                DarkUI.Config.Colors.LightBackground = Color.FromArgb(69, 73, 74);
                DarkUI.Config.Colors.LighterBackground = Color.FromArgb(95, 101, 102);
                DarkUI.Config.Colors.LightestBackground = Color.FromArgb(178, 178, 178);
                DarkUI.Config.Colors.LightBorder = Color.FromArgb(81, 81, 81);
                DarkUI.Config.Colors.DarkBorder = Color.FromArgb(51, 51, 51);
                DarkUI.Config.Colors.LightText = Color.FromArgb(220, 220, 220);
                DarkUI.Config.Colors.DisabledText = Color.FromArgb(153, 153, 153);
                DarkUI.Config.Colors.BlueHighlight = Color.FromArgb(92, 92, 92);
                DarkUI.Config.Colors.BlueSelection = Color.FromArgb(75, 110, 175);
                DarkUI.Config.Colors.GreyHighlight = Color.FromArgb(122, 128, 132);
                DarkUI.Config.Colors.GreySelection = Color.FromArgb(92, 92, 92);
                DarkUI.Config.Colors.DarkGreySelection = Color.FromArgb(82, 82, 82);
                DarkUI.Config.Colors.DarkBlueBorder = Color.FromArgb(51, 61, 78);
                DarkUI.Config.Colors.LightBlueBorder = Color.FromArgb(86, 97, 114);
                DarkUI.Config.Colors.ActiveControl = Color.FromArgb(159, 178, 196);
                // Night's BackColor is the GreyBackground just written, (60, 63, 65), which can
                // differ from the Colors[Night] entry copied when the class was first used.
                BackColor = DarkUI.Config.Colors.GreyBackground;
                BackColorLight = Color.Black;
                ForeColor = Color.FromArgb(220, 220, 220);
                BorderColor = Color.DimGray;
                MainView._dockAHRS.PFD.SkyStartColor = Color.FromArgb(85, 142, 187);
                MainView._dockAHRS.PFD.SkyEndColor = Color.FromArgb(85, 142, 187);
                MainView._dockAHRS.PFD.GroundStartColor = Color.FromArgb(80, 55, 35);
                MainView._dockAHRS.PFD.GroundEndColor = Color.FromArgb(80, 55, 35);
                break;
            // Reached only for a number cast to ColorScheme other than 0, 1 or 2; it sets the
            // instance colors and leaves the DarkUI globals and the PFD as they were.
            default:
                BackColor = DarkUI.Config.Colors.GreyBackground;
                BackColorLight = Color.Black;
                ForeColor = Color.FromArgb(255, 255, 255);
                BorderColor = Color.DimGray;
                break;
        }
    }

    /// <summary>
    /// Only Day and Night change images. Day and its aliases set the _b resources and pass true to
    /// each ITB control's SwitchIcons, while Night and its aliases set the plain resources and pass
    /// false. Dracula returns at once, so the map keeps whatever icons the previous call left.
    /// MainView._dockMap and its buttons must exist.
    /// </summary>
    public void SwitchIcons(ColorScheme scheme)
    {
        if (scheme != ColorScheme.Night)
        {
            if (scheme != ColorScheme.Day)
            {
                return;
            }

            MainView._dockMap.BTN_wp_Takeoff.BackgroundImage = Resources.takeoff_b;
            MainView._dockMap.BTN_wp_Waypoint.BackgroundImage = Resources.waypoint_b;
            MainView._dockMap.BTN_wp_Loiter.BackgroundImage = Resources.loiter_b;
            MainView._dockMap.BTN_wp_Survey.BackgroundImage = Resources.survey_b;
            MainView._dockMap.BTN_wp_Land.BackgroundImage = Resources.land_b;
            MainView._dockMap.BTN_wp_Coridor.BackgroundImage = Resources.corridor_b;
            MainView._dockMap.BTN_wp_POI.BackgroundImage = Resources.poi_b;
            MainView._dockMap.BTN_wp_NoFlyRect.BackgroundImage = Resources.geoPoly_b;
            MainView._dockMap.BTN_wp_NoFlyCircle.BackgroundImage = Resources.geoCircle_b;
            MainView._dockMap.BTN_wp_RallyPoint.BackgroundImage = Resources.rally_b;
            MainView._dockMap.BTN_ZoomIn.BackgroundImage = Resources.plus_b;
            MainView._dockMap.BTN_ZoomOut.BackgroundImage = Resources.minus_b;
            MainView._dockMap.ITB_ChangeAirspeed.SwitchIcons(true);
            MainView._dockMap.ITB_ChangeAltitude.SwitchIcons(true);
            MainView._dockMap.ITB_ChangeLoiterRadius.SwitchIcons(true);
            MainView._dockMap.ITB_ChangeLoiterYaw.SwitchIcons(true);
        }
        else
        {
            MainView._dockMap.BTN_wp_Takeoff.BackgroundImage = Resources.takeoff;
            MainView._dockMap.BTN_wp_Waypoint.BackgroundImage = Resources.waypoint;
            MainView._dockMap.BTN_wp_Loiter.BackgroundImage = Resources.loiter;
            MainView._dockMap.BTN_wp_Survey.BackgroundImage = Resources.survey;
            MainView._dockMap.BTN_wp_Land.BackgroundImage = Resources.land;
            MainView._dockMap.BTN_wp_Coridor.BackgroundImage = Resources.corridor;
            MainView._dockMap.BTN_wp_POI.BackgroundImage = Resources.poi;
            MainView._dockMap.BTN_wp_NoFlyRect.BackgroundImage = Resources.geoPoly;
            MainView._dockMap.BTN_wp_NoFlyCircle.BackgroundImage = Resources.geoCircle;
            MainView._dockMap.BTN_wp_RallyPoint.BackgroundImage = Resources.rally;
            MainView._dockMap.BTN_ZoomIn.BackgroundImage = Resources.plus;
            MainView._dockMap.BTN_ZoomOut.BackgroundImage = Resources.minus;
            MainView._dockMap.ITB_ChangeAirspeed.SwitchIcons(false);
            MainView._dockMap.ITB_ChangeAltitude.SwitchIcons(false);
            MainView._dockMap.ITB_ChangeLoiterRadius.SwitchIcons(false);
            MainView._dockMap.ITB_ChangeLoiterYaw.SwitchIcons(false);
        }
    }

    /// <summary>
    /// Colors the container that owns the collection first, found through the first child's Parent,
    /// then every descendant. With an empty collection the container itself is left untouched.
    /// </summary>
    public void ApplyTheme(Control.ControlCollection controls)
    {
        if (controls.Count > 0)
        {
            var parent = controls[0].Parent;
            ApplyColorToControl(parent);
        }

        setColorTheme(controls);
    }

    /// <summary>
    /// Checks run in order and the first two return early, so a control whose name contains
    /// DockMessages, or any RichTextBox, skips every branch below.
    /// </summary>
    private void ApplyColorToControl(Control c)
    {
        // Matching is a case-sensitive substring test on Name, so any control whose name merely
        // contains DockMessages lands here.
        if (c.Name.Contains("DockMessages"))
        {
            c.ForeColor = ForeColor;
            c.BackColor = BackColor;
            c.Invalidate();
            return;
        }

        // A RichTextBox is recolored line by line so that runs carrying their own colors keep
        // them.
        if (c is RichTextBox richTextBox)
        {
            UpdateRichTextBoxTheme(richTextBox);
            richTextBox.Invalidate();
            return;
        }

        // A control whose name contains isArmed_Label keeps its BackColor and only gets white
        // text, in every scheme.
        if (!c.Name.Contains("isArmed_Label") && !c.Name.Contains("DockMessages"))
        {
            c.ForeColor = ForeColor;
            c.BackColor = BackColor;

            // ModeStatus labels get a single border only under Day, and the scheme's
            // BlueBackground, which replaces the BackColor just set.
            if ((c.Name.Contains("ModeStatus1") || c.Name.Contains("ModeStatus2")) && c is Label)
            {
                (c as Label).BorderStyle = Theme == ColorScheme.Day ? BorderStyle.FixedSingle : BorderStyle.None;
                (c as Label).BackColor = DarkUI.Config.Colors.BlueBackground;
            }
        }
        else if (!c.Name.Contains("DockMessages"))
        {
            c.ForeColor = Color.White;
        }

        // Tests the stored _theme, so this runs only after Theme was set to Dracula; the
        // TelemetryModule then takes BlueBackground, which is (68, 71, 90) under Dracula.
        if (_theme == ColorScheme.Dracula && c is TelemetryModule)
        {
            (c as TelemetryModule).BorderStyle = Theme == ColorScheme.Day ? BorderStyle.FixedSingle : BorderStyle.None;
            (c as TelemetryModule).BackColor = DarkUI.Config.Colors.BlueBackground;
        }

        // The grid background, default cell style and column-header default style all take the
        // instance colors; styles set on single cells are not touched.
        if (c is DataGridView)
        {
            (c as DataGridView).BackgroundColor = BackColor;
            (c as DataGridView).ForeColor = ForeColor;
            (c as DataGridView).DefaultCellStyle.BackColor = BackColor;
            (c as DataGridView).DefaultCellStyle.ForeColor = ForeColor;
            (c as DataGridView).ColumnHeadersDefaultCellStyle.BackColor = BackColor;
            (c as DataGridView).ColumnHeadersDefaultCellStyle.ForeColor = ForeColor;
        }

        // Only Day uses the _b images; Night and Dracula both get the plain ones here, whereas
        // SwitchIcons leaves the map icons unchanged for Dracula.
        if (c is CustomTextBox)
        {
            (c as CustomTextBox).BTN_Decrease.BackgroundImage =
                Theme == ColorScheme.Day ? Resources.minus_b : Resources.minus;
            (c as CustomTextBox).BTN_Increase.BackgroundImage =
                Theme == ColorScheme.Day ? Resources.plus_b : Resources.plus;
        }

        if (c is DarkUI.Controls.DarkListView)
        {
            // The lambda reads ForeColor when it runs, not when it is handed to
            // BeginInvokeIfRequired.
            c.BeginInvokeIfRequired(() =>
            {
                (c as DarkUI.Controls.DarkListView).ForeColor = ForeColor;
                // An exception while walking the items is swallowed, so items visited before it
                // keep the new color; the list's own ForeColor is set before the loop.
                try
                {
                    foreach (DarkUI.Controls.DarkListItem item in (c as DarkUI.Controls.DarkListView).Items)
                    {
                        if (item != null)
                        {
                            item.TextColor = ForeColor;
                        }
                    }
                }
                catch
                {
                }
            });
        }
    }

    /// <summary>
    /// Pre-order and depth-first: each control is colored, then its children recursively.
    /// </summary>
    private void setColorTheme(Control.ControlCollection childNodes)
    {
        foreach (Control control in childNodes)
        {
            ApplyColorToControl(control);
            if (control.Controls.Count > 0)
            {
                setColorTheme(control.Controls);
            }
        }
    }

    /// <summary>
    /// Recolors only text that still shows the other scheme's Colors entry, or whose fore and back
    /// colors both read as Color.Empty; text in any other colors is left alone. The other scheme is
    /// Night when Theme is Day and Day otherwise. So under Night or Dracula only lines in the Day
    /// entry's colors convert, and lines in Night's colors stay unchanged after a switch to
    /// Dracula.
    /// </summary>
    private void UpdateRichTextBoxTheme(RichTextBox rtb)
    {
        // The selection is saved because the loop moves it segment by segment; it is restored
        // after the loop.
        int selectionStart = rtb.SelectionStart;
        int selectionLength = rtb.SelectionLength;
        var theme = Theme == ColorScheme.Day ? ColorScheme.Night : ColorScheme.Day;

        rtb.SuspendLayout();

        int charIndex = 0;
        int lineLength = 0;

        // Lines.Length sets how many segments are visited, but segments are located in Text by
        // newline. Example, "ab", newline, "cd" (5 characters): the first pass selects index 0,
        // length 3. The second finds no break from index 3, so nextLineBreak is 4, length is 4 - 3
        // + 1 = 2, and "cd" is selected.
        for (int i = 0; i < rtb.Lines.Length; i++)
        {
            // Adding the previous segment's length, which includes its line break, starts each
            // segment right after the last one.
            charIndex += lineLength;
            int nextLineBreak = rtb.Text.IndexOf("\n", charIndex);
            // With no further break, the segment runs to the last character of Text.
            if (nextLineBreak == -1) nextLineBreak = rtb.Text.Length - 1;
            lineLength = nextLineBreak - charIndex + 1;

            if (lineLength > 0)
            {
                rtb.Select(charIndex, lineLength);

                // ToArgb compares colors by their components only, so a named color and an equal
                // ARGB value still match.
                if (rtb.SelectionColor.ToArgb() == Colors[theme].ForeColor.ToArgb() &&
                    rtb.SelectionBackColor.ToArgb() == Colors[theme].BackColor.ToArgb())
                {
                    rtb.SelectionColor = ForeColor;
                    rtb.SelectionBackColor = BackColor;
                }
                else if (rtb.SelectionColor.ToArgb() == Color.Empty.ToArgb() &&
                    rtb.SelectionBackColor.ToArgb() == Color.Empty.ToArgb())
                {
                    rtb.SelectionColor = ForeColor;
                    rtb.SelectionBackColor = BackColor;
                }
            }
        }

        // The saved selection is put back before the control's own colors are set.
        rtb.Select(selectionStart, selectionLength);
        rtb.ForeColor = ForeColor;
        rtb.BackColor = BackColor;

        rtb.ResumeLayout();
    }
}
