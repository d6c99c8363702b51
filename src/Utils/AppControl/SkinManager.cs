/*
 * Gives a form the shared background picture, stretched to fill its whole client area.
 */
using System.Windows.Forms;
using USB2Cloud.AppUpdateRoutines.Properties;

namespace USB2Cloud.Utils.AppControl
{
    public static class SkinManager
    {
        public static void ApplySkinBackgroundImage(Form form)
        {
            form.BackgroundImage = Resource.background_small;
            form.BackgroundImageLayout = ImageLayout.Stretch;
        }
    }
}
