/*
 * The window's dark palette. Apply sets the colours of the form itself only, since MainForm sets its
 * children's colours and calls Apply again on every refresh. White text stands on Accent.
 */
using System.Drawing;
using System.Windows.Forms;

internal static class Theme
{
    public static readonly Color Panel = Color.FromArgb(32, 32, 36);
    public static readonly Color PanelAlt = Color.FromArgb(44, 44, 50);
    public static readonly Color Text = Color.FromArgb(236, 236, 236);
    public static readonly Color Muted = Color.FromArgb(150, 150, 158);
    public static readonly Color Accent = Color.FromArgb(168, 28, 28);

    public static void Apply(Form form)
    {
        form.BackColor = Color.FromArgb(18, 18, 20);
        form.ForeColor = Text;
    }
}
