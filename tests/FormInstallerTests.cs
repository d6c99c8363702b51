/*
 * Checks the installer form's drive list and install button by swapping its USB manager for one
 * built from a dictionary of root paths and labels. Each test passes FormRunner.Run a condition on
 * the combo box items together with the assertions to make. InstallerJobTests reuses
 * FormWithDrives for a full installation.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using USB2Cloud.Installer;
using Xunit;

namespace USB2Cloud.Tests
{
    public class FormInstallerTests
    {
        internal static FormInstaller FormWithDrives(IDictionary<string, string> drives)
        {
            var form = new FormInstaller();
            // Reflection on the private _usbManager field: if the field is renamed, GetField
            // returns null and SetValue on it throws. The swap is done before the form is handed
            // to Run.
            typeof(FormInstaller).GetField("_usbManager", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(form, new FolderUSBManager(drives));
            return form;
        }

        [Fact]
        public void DriveList_WithoutDrives_ShowsPlaceholderAndDisablesInstall()
        {
            var form = FormWithDrives(new Dictionary<string, string>());
            var drives = FormRunner.Find<ComboBox>(form, "cbDrives");
            var ok = FormRunner.Find<Button>(form, "btnOk");

            // Even with no drives the list gets one item, the placeholder, which is what lets the
            // wait condition pass.
            FormRunner.Run(form, () => drives.Items.Count > 0, () =>
            {
                Assert.Equal("No USB drive found", drives.SelectedItem);
                Assert.False(drives.Enabled);
                Assert.False(ok.Enabled);
                Assert.Equal("Install", ok.Text);
                Assert.True(FormRunner.Find<Button>(form, "btnRefreshDrives").Visible);
            });
        }

        [Fact]
        public void DriveList_WithDrives_SelectsFirstAndNamesItOnInstallButton()
        {
            var form = FormWithDrives(new Dictionary<string, string> { { "Q:\\", "VERYLONGLABEL01 (Q:)" }, { "R:\\", "SHORT (R:)" } });
            var drives = FormRunner.Find<ComboBox>(form, "cbDrives");
            var ok = FormRunner.Find<Button>(form, "btnOk");

            FormRunner.Run(form, () => drives.Items.Count > 0, () =>
            {
                Assert.Equal(2, drives.Items.Count);
                Assert.Equal(0, drives.SelectedIndex);
                Assert.True(drives.Enabled);
                Assert.True(ok.Enabled);
                // The label is cut to its first 14 characters plus an ellipsis, so VERYLONGLABEL01
                // (Q:) becomes VERYLONGLABEL0…, while the 10-character SHORT (R:) appears whole.
                Assert.Equal("Install to:\nVERYLONGLABEL0…", ok.Text);

                // Changing the selection is expected to rename the button at once.
                drives.SelectedIndex = 1;
                Assert.Equal("Install to:\nSHORT (R:)", ok.Text);
            });
        }
    }
}
