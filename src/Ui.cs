/*
 * Rounds a control's corners by giving it a rounded-rectangle Region, renewed on every resize so
 * that controls rounded before layout has sized them get the right shape.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal static class Ui
{
    public static void MakeRounded(Control c, int radius)
    {
        void Apply()
        {
            if (c.Width <= 0 || c.Height <= 0) return;

            int d = radius * 2;
            using var path = new GraphicsPath();
            path.AddArc(0, 0, d, d, 180, 90);
            path.AddArc(c.Width - d, 0, d, d, 270, 90);
            path.AddArc(c.Width - d, c.Height - d, d, d, 0, 90);
            path.AddArc(0, c.Height - d, d, d, 90, 90);
            path.CloseFigure();

            c.Region = new Region(path);
        }

        Apply();
        c.Resize += (_, __) => Apply();
    }
}
