/*
 * Clips a borderless form to a rounded rectangle, rebuilding the clip region on every size change
 * so the corners follow the new bounds.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace USB2Cloud.Utils.AppControl
{
    /// <summary>
    /// A borderless form whose corners are cut round each time its size changes.
    /// </summary>
    public class RoundedFormBase : Form
    {
        protected const int CornerRadius = 10;

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            // Skips bordered forms and any form whose width or height is at most 20 pixels, where
            // opposite corner arcs would meet or overlap.
            if (FormBorderStyle != FormBorderStyle.None || Width <= 2 * CornerRadius || Height <= 2 * CornerRadius)
                return;
            int d = 2 * CornerRadius;
            using (var path = new GraphicsPath())
            {
                // With a radius of 10, each arc fills a 20 by 20 square in one corner, taken
                // clockwise from the top left, and the straight edges join them.
                path.AddArc(0, 0, d, d, 180, 90);
                path.AddArc(Width - d, 0, d, d, 270, 90);
                path.AddArc(Width - d, Height - d, d, d, 0, 90);
                path.AddArc(0, Height - d, d, d, 90, 90);
                path.CloseFigure();
                Region = new Region(path);
            }
        }
    }
}
