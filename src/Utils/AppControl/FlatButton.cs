using System.ComponentModel;
using System.Windows.Forms;

namespace USB2Cloud.Utils.AppControl
{
    /// <summary>
    /// A button that takes no focus cue, registered with the form's components container.
    /// </summary>
    public class FlatButton : Button
    {
        public FlatButton(IContainer container)
        {
            container.Add(this);
            SetStyle(ControlStyles.Selectable, false);
        }
    }
}
