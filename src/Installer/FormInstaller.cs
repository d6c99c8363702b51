/*
 * Runs a borderless installer window that either lets the user pick a drive found by a background
 * scan or, when a drive letter is preset, installs at once. RunInstall passes the drive root path
 * and a mode taken from LaunchingAction to the update manager. The manager reports back through
 * the AppUpdate* callbacks, which drive the progress bar, labels and buttons. AppUpdateCompleted
 * sets InstallIsCompleted, which turns the Ok button from install into launch, and RunNetApp then
 * starts the app from the drive with arguments for the same mode. In preset mode a failure exits
 * the process and a success launches the app directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Threading;
using System.Resources;
using USB2Cloud.AppUpdate;
using USB2Cloud.AppUpdateRoutines;
using USB2Cloud.Removable;
using USB2Cloud.Utils;
using USB2Cloud.Utils.AppControl;

namespace USB2Cloud.Installer
{
    public class FormInstaller : RoundedFormBase, IAppUpdateCallingForm
    {
        protected readonly USBManager _usbManager = new WinUSBManager(_logger);
        /// <summary>
        /// Maps each drive's name (the Key, which btnOk_Click passes to RunInstall) to its display
        /// label (the Value, shown in the combo box and on the Ok button); each scan replaces it
        /// wholesale.
        /// </summary>
        protected IDictionary<string, string> _supportedDrives = new Dictionary<string, string>();
        /// <summary>
        /// Set by RunInstall before the update call, so AppUpdateStarted can close a copy of the
        /// app running from that drive.
        /// </summary>
        private string _driveRootPath = null;
        public const string RunFromSecureDriveParameter = "/SecureDrive";
        /// <summary>
        /// Once AppUpdateCompleted sets this, btnOk_Click launches instead of installing and
        /// selection changes stop relabelling the button.
        /// </summary>
        protected bool InstallIsCompleted = false;

        /// <summary>
        /// Logs to a text file in the temp folder whose name carries a timestamp down to seconds;
        /// _tempPath is static, so it is ready before this instance initializer runs. Init replaces
        /// this whole manager.
        /// </summary>
        protected IAppUpdateManager _appUpdateManager = new AppUpdateManager(Environment.GetCommandLineArgs()[0], AppUpdateManager.ActionAfterDriveUpdated_.NoAction, new AppExitImplementation(), new MultiLogger(new TextFileLogger(_tempPath + string.Format("U2CInstaller{0}.log", DateTimeOffset.Now.ToString(@"yyyy_MM_dd_HH_mm_ss")))), null);
        protected static readonly ILog _logger = new NoLoggingLogger();

        public FormInstaller()
        {
            InitializeComponent();
            SkinManager.ApplySkinBackgroundImage(this);
        }

        /// <summary>
        /// '\0' means no preset; any letter makes IsDriveLetterPreset true, so the form hides the
        /// Ok button and installs as soon as it is shown.
        /// </summary>
        public char PresetDriveLetter = '\0';
        /// <summary>
        /// Read at every step to pick the removal rule, the silent action and all status texts, so
        /// it should be set before the form is shown.
        /// </summary>
        public InstallerLaunchingAction LaunchingAction = InstallerLaunchingAction.FirstTimeInstall;

        public void Init(ILog log)
        {
            _appUpdateManager = new AppUpdateManager(Environment.GetCommandLineArgs()[0],
                                                     AppUpdateManager.ActionAfterDriveUpdated_.NoAction,
                                                     new AppExitImplementation(), log, null);
        }

        /// <summary>
        /// Locks the picker and the Ok button so the drive cannot change mid-update; the combo box
        /// stays disabled afterwards, so btnOk_Click later reuses the installed drive.
        /// </summary>
        public void AppUpdateStarted()
        {
            btnOk.Enabled = false;
            btnOk.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.button_restore_hover;
            btnRefreshDrives.Enabled = false;
            btnRefreshDrives.Visible = false;
            cbDrives.Enabled = false;
            cbDrives.Visible = false;
            lbSelectDriveAndUpdateStatus.Text = LaunchingAction == InstallerLaunchingAction.AppUpdate ? "Updating..." :
                                                LaunchingAction == InstallerLaunchingAction.DriveReset ? "Performing Drive Reset..." :
                                                "Installing...";
            lbSelectDriveAndUpdateStatus.Visible = true;
            progressInstalling.Value = 0;
            progressInstalling.Visible = true;

            //close running process
            var thread = new Thread(() => AppRunningControl.CloseUSB2CloudAppIfRunning(_driveRootPath));
            // The thread is started but never joined, so the UI keeps running while the app is
            // closed.
            thread.Start();
        }

        public void AppUpdateStatusMessage(string statusMessage)
        {
            lbSelectDriveAndUpdateStatus.Text = LaunchingAction == InstallerLaunchingAction.AppUpdate ? "Please wait, Updating USB-to-Cloud..." :
                                                LaunchingAction == InstallerLaunchingAction.DriveReset ? "Please wait, Performing Drive Reset..." :
                                                "Please wait, Installing USB-to-Cloud...";
        }

        /// <summary>
        /// Assigned directly, so values must stay within the bar's default 0 to 100 range, or
        /// ProgressBar throws.
        /// </summary>
        public void AppUpdateProgress(int progress)
        {
            progressInstalling.Value = progress;
        }

        public void AppUpdateNotCompleted(string message)
        {
            progressInstalling.Value = 0;
            progressInstalling.Visible = false;
            btnOk.Enabled = true;
            btnOk.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.button_restore_1;
            btnRefreshDrives.Enabled = true;
            cbDrives.Enabled = true;

            lblInstallationComplete.Text = LaunchingAction == InstallerLaunchingAction.AppUpdate ? "Could not update" :
                                           LaunchingAction == InstallerLaunchingAction.DriveReset ? "Could not complete drive reset" :
                                           "Could not install";
            lblInstallationComplete.Visible = true;

            // In preset mode the Ok button was hidden in Load, so no retry is possible and the
            // process exits with code 0.
            if (IsDriveLetterPreset)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Switches the form to launch mode: the Ok button becomes the run button, and through
        /// InstallIsCompleted its next click calls RunNetApp.
        /// </summary>
        public void AppUpdateCompleted()
        {
            InstallIsCompleted = true;
            progressInstalling.Value = 100;
            progressInstalling.Visible = true;
            lbSelectDriveAndUpdateStatus.Text = "";
            lbSelectDriveAndUpdateStatus.Visible = false;

            btnOk.Enabled = true;
            btnOk.Text = "Run USB-to-Cloud";
            btnOk.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.button_restore_1;

            lblInstallationComplete.Text = LaunchingAction == InstallerLaunchingAction.AppUpdate ? "Update Complete" :
                                           LaunchingAction == InstallerLaunchingAction.DriveReset ? "Drive Reset Complete" :
                                           "Install Complete";
            lblInstallationComplete.Visible = true;

            if (IsDriveLetterPreset)
            {
                RunNetApp(PresetDriveName);
            }
        }

        public CultureInfo LanguageCultureInfo => System.Globalization.CultureInfo.CurrentCulture;

        //App constants
        protected const string LauncherSecureDriveArg = "/SecureDrive";

        public bool _bRunFromSecureDrive = false;
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll")]
        private static extern bool ReleaseCapture();

        //temp folder where to put log files
        protected static string _tempPath = AppendDirectorySeparator(Path.GetTempPath() ?? "");

        /// <summary>
        /// Ensures a trailing separator so file names can be appended directly: "C:\Temp" becomes
        /// "C:\Temp\", a path that already ends in one is returned unchanged, and an empty string
        /// becomes just the separator.
        /// </summary>
        private static string AppendDirectorySeparator(string path)
        {
            return path.Length > 0 && path[path.Length - 1] == Path.DirectorySeparatorChar ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Runs on the worker thread and only stores the result; all control updates wait for
        /// FillDrivesListToUI.
        /// </summary>
        private void GetDrivesList()
        {
            _supportedDrives = _usbManager.GetSupportedDrives();
        }

        /// <summary>
        /// The refresh button is hidden while the worker runs, which keeps RunWorkerAsync from
        /// being called again while it is busy.
        /// </summary>
        private void RefreshDrivesList()
        {
            btnRefreshDrives.Visible = false;
            btnOk.Enabled = false;
            btnOk.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.button_restore_hover;
            cbDrives.Visible = false;
            lbLoading.Visible = true;
            cbDrives.Items.Clear();

            bwGetSupportedDrives.RunWorkerAsync();
        }

        /// <summary>
        /// Items are the dictionary's KeyValuePair entries, displayed through DisplayMember
        /// "Value". With no drives, a single placeholder string is added and both the combo box and
        /// the Ok button are disabled, which keeps btnOk_Click's KeyValuePair cast away from that
        /// item.
        /// </summary>
        private void FillDrivesListToUI()
        {
            foreach (var drive in _supportedDrives.ToList())
            {
                cbDrives.Items.Add(drive);
            }
            var driveFound = _supportedDrives.Count > 0;
            if (driveFound)
            {
                // Setting the index raises SelectedIndexChanged, which already relabels the Ok
                // button.
                cbDrives.SelectedIndex = 0;
                cbDrives.Enabled = true;
            }
            else
            {
                cbDrives.Items.Add("No USB drive found");
                cbDrives.SelectedIndex = 0;
                cbDrives.Enabled = false;
            }
            lbLoading.Visible = false;
            cbDrives.Visible = true;
            btnRefreshDrives.Visible = true;

            if (driveFound)
            {
                btnOk.Enabled = true;
                UpdateInstallAppText(((KeyValuePair<string, string>)cbDrives.SelectedItem).Value);
                btnOk.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.button_restore_1;
            }
            else
            {
                btnOk.Enabled = false;
                UpdateInstallAppText("");
                btnOk.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.button_restore_hover;
            }
        }

        /// <summary>
        /// Cuts labels longer than 15 characters to 14 plus an ellipsis: "ABCDEFGHIJKLMNOP" shows
        /// as "ABCDEFGHIJKLMN…". A blank name gives plain "Install".
        /// </summary>
        private void UpdateInstallAppText(string driveName)
        {
            btnOk.Text = !string.IsNullOrWhiteSpace(driveName) ? "Install to:\n" + (driveName.Length > 15 ? driveName.Substring(0, 14) + "…" : driveName) : "Install";
        }

        public bool IsDriveLetterPreset => char.IsLetter(PresetDriveLetter);

        /// <summary>
        /// A letter plus the volume separator, e.g. 'E' gives "E:".
        /// </summary>
        public string PresetDriveName => IsDriveLetterPreset ? PresetDriveLetter + "" + Path.VolumeSeparatorChar : "";

        #region Form events

        /// <summary>
        /// Lets the borderless form be dragged: after mouse capture is released, WM_NCLBUTTONDOWN
        /// with HT_CAPTION makes Windows treat the press as a click on a title bar.
        /// </summary>
        private void FormInstaller_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            ReleaseCapture();
            SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
        }

        private void FormInstaller_Load(object sender, EventArgs e)
        {
            if (IsDriveLetterPreset)
            {
                //hide install button, show install progress instantly
                btnOk.Visible = false;
                // Moves the status label and progress bar down by 20% of their Top into the hidden
                // button's space, e.g. the bar's Top 97 becomes 116.
                lbSelectDriveAndUpdateStatus.Top = (int)(1.2 * lbSelectDriveAndUpdateStatus.Top);
                progressInstalling.Top = (int)(1.2 * progressInstalling.Top);
            }
        }

        private void FormInstaller_Shown(object sender, EventArgs e)
        {
            if (IsDriveLetterPreset)
            {
                lblInstallationComplete.Text = "";
                RunInstall(PresetDriveName);
            }
            else
            {
                RefreshDrivesList();
            }
        }

        /// <summary>
        /// AppUpdate removes only the app's own files (BIN\BIN and the launcher), keeping the rest,
        /// and has the app notify that it was updated. DriveReset formats the drive and has the app
        /// notify that the reset is complete. Any other action removes the whole BIN folder, with
        /// the default notification. The form passes itself to receive the callbacks.
        /// </summary>
        private void RunInstall(string driveName)
        {
            _driveRootPath = IOUtils.FromDriveNameToDriveRootPath(driveName);
            _appUpdateManager
                .CallUpdateAsync(_driveRootPath, true, AppUpdateManager.InstallationType.FullWoDotNet,
                                 LaunchingAction == InstallerLaunchingAction.AppUpdate ?
                                    AppUpdateManager.RemoveBeforeUpdating.OnlyNetAppFiles :
                                    LaunchingAction == InstallerLaunchingAction.DriveReset ?
                                        AppUpdateManager.RemoveBeforeUpdating.FormatDrive :
                                        AppUpdateManager.RemoveBeforeUpdating.EntireBINFolder
                                 , LaunchingAction == InstallerLaunchingAction.AppUpdate ?
                                    AppUpdateManager.SilentNetAppUpdateType.NotifyAppUpdated :
                                    LaunchingAction == InstallerLaunchingAction.DriveReset ?
                                        AppUpdateManager.SilentNetAppUpdateType.NotifyDriveResetCompleted :
                                        AppUpdateManager.SilentNetAppUpdateType.DefaultNotification
                                , this);
        }

        /// <summary>
        /// Builds arguments for the same silent action that RunInstall used, and adds
        /// RunFromSecureDriveParameter when _bRunFromSecureDrive is set.
        /// </summary>
        private void RunNetApp(string driveName)
        {
            var drivePath = IOUtils.FromDriveNameToDriveRootPath(driveName);
            List<string> installerArgsToPass = new List<string>();
            installerArgsToPass
                .AddRange(USB2CloudFromDriveHelper.GetU2CFromDriveCommandLineArgsForAction(
                        LaunchingAction == InstallerLaunchingAction.AppUpdate ? AppUpdateManager.SilentNetAppUpdateType.NotifyAppUpdated :
                                    LaunchingAction == InstallerLaunchingAction.DriveReset ?
                                        AppUpdateManager.SilentNetAppUpdateType.NotifyDriveResetCompleted :
                                        AppUpdateManager.SilentNetAppUpdateType.DefaultNotification));
            if (_bRunFromSecureDrive)
            {
                installerArgsToPass.Add(RunFromSecureDriveParameter);
            }
            _appUpdateManager.StartU2CFromDriveAndExit(drivePath, installerArgsToPass.ToArray());
        }

        /// <summary>
        /// Installs to the selected drive, or launches from it once the install is done; the
        /// selection still names the drive that was just installed.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            lblInstallationComplete.Text = "";
            if (cbDrives.Items.Count < 1) return;
            var selectedDrive = (KeyValuePair<string, string>)cbDrives.SelectedItem;
            var driveName = selectedDrive.Key; //e.g. D:\
            if (!InstallIsCompleted)
            {
                RunInstall(driveName);
            }
            else
            {
                RunNetApp(driveName);
            }
        }

        private void btnRefreshDrives_Click(object sender, EventArgs e)
        {
            RefreshDrivesList();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            UIFormProvider.OpenHelpPage();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Environment.Exit(0);
            Close();
        }

        private void btnHelp_MouseEnter(object sender, EventArgs e)
        {
            btnHelp.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.help_btn_topright_hover;
        }

        private void btnHelp_MouseLeave(object sender, EventArgs e)
        {
            btnHelp.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.help_btn_topright;
        }

        private void btnClose_MouseEnter(object sender, EventArgs e)
        {
            btnClose.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.close_btn_topright_hover;
        }

        private void btnClose_MouseLeave(object sender, EventArgs e)
        {
            btnClose.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.close_btn_topright;
        }

        #endregion

        /// <summary>
        /// The type check skips the placeholder string and a cleared list; once the install is
        /// complete, the run button's text is left alone.
        /// </summary>
        private void cbDrives_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!InstallIsCompleted)
            {
                UpdateInstallAppText(cbDrives.SelectedIndex >= 0 && cbDrives.SelectedItem is KeyValuePair<string, string> ? ((KeyValuePair<string, string>)cbDrives.SelectedItem).Value : "");
            }
        }

        private void bwGetSupportedDrives_DoWork(object sender, DoWorkEventArgs e)
        {
            GetDrivesList();
        }

        /// <summary>
        /// BackgroundWorker raises this on the UI thread that started it, so the controls can be
        /// updated here directly.
        /// </summary>
        private void bwGetSupportedDrives_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            FillDrivesListToUI();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private FlatButton btnClose;
        private FlatButton btnHelp;
        private System.Windows.Forms.ProgressBar progressInstalling;
        private System.Windows.Forms.Label lblInstallationComplete;
        private System.Windows.Forms.Label lbLoading;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.ComboBox cbDrives;
        private System.Windows.Forms.Label lbSelectDriveAndUpdateStatus;
        private FlatButton btnRefreshDrives;
        private BackgroundWorker bwGetSupportedDrives;

        /// <summary>
        /// Builds the fixed 278×172 layout and wires every handler. The Ok button and combo box
        /// start disabled, and the refresh button and progress bar start hidden, until the scan or
        /// an update changes them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInstaller));
            this.btnClose = new FlatButton(this.components);
            this.btnHelp = new FlatButton(this.components);
            this.progressInstalling = new System.Windows.Forms.ProgressBar();
            this.lblInstallationComplete = new System.Windows.Forms.Label();
            this.lbLoading = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.cbDrives = new System.Windows.Forms.ComboBox();
            this.lbSelectDriveAndUpdateStatus = new System.Windows.Forms.Label();
            this.btnRefreshDrives = new FlatButton(this.components);
            this.bwGetSupportedDrives = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.close_btn_topright;
            this.btnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnClose.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Location = new System.Drawing.Point(254, 6);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(16, 16);
            this.btnClose.TabIndex = 20;
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            this.btnClose.MouseEnter += new System.EventHandler(this.btnClose_MouseEnter);
            this.btnClose.MouseLeave += new System.EventHandler(this.btnClose_MouseLeave);
            // 
            // btnHelp
            // 
            this.btnHelp.BackColor = System.Drawing.Color.Transparent;
            this.btnHelp.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.help_btn_topright;
            this.btnHelp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnHelp.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnHelp.FlatAppearance.BorderSize = 0;
            this.btnHelp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnHelp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnHelp.Location = new System.Drawing.Point(235, 6);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(16, 16);
            this.btnHelp.TabIndex = 19;
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            this.btnHelp.MouseEnter += new System.EventHandler(this.btnHelp_MouseEnter);
            this.btnHelp.MouseLeave += new System.EventHandler(this.btnHelp_MouseLeave);
            // 
            // progressInstalling
            // 
            this.progressInstalling.Location = new System.Drawing.Point(12, 97);
            this.progressInstalling.Name = "progressInstalling";
            this.progressInstalling.Size = new System.Drawing.Size(254, 23);
            this.progressInstalling.Step = 1;
            this.progressInstalling.TabIndex = 27;
            this.progressInstalling.Visible = false;
            // 
            // lblInstallationComplete
            // 
            this.lblInstallationComplete.BackColor = System.Drawing.Color.Transparent;
            this.lblInstallationComplete.Font = new System.Drawing.Font("Arial", 9.25F, System.Drawing.FontStyle.Bold);
            this.lblInstallationComplete.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(63)))), ((int)(((byte)(162)))), ((int)(((byte)(36)))));
            this.lblInstallationComplete.Location = new System.Drawing.Point(12, 134);
            this.lblInstallationComplete.Margin = new System.Windows.Forms.Padding(0);
            this.lblInstallationComplete.Name = "lblInstallationComplete";
            this.lblInstallationComplete.Size = new System.Drawing.Size(125, 23);
            this.lblInstallationComplete.TabIndex = 28;
            this.lblInstallationComplete.Text = "Install Complete";
            this.lblInstallationComplete.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblInstallationComplete.Visible = false;
            // 
            // lbLoading
            // 
            this.lbLoading.BackColor = System.Drawing.Color.Transparent;
            this.lbLoading.Image = USB2Cloud.AppUpdateRoutines.Properties.Resource.loading;
            this.lbLoading.Location = new System.Drawing.Point(131, 106);
            this.lbLoading.Name = "lbLoading";
            this.lbLoading.Size = new System.Drawing.Size(16, 14);
            this.lbLoading.TabIndex = 29;
            this.lbLoading.Visible = false;
            // 
            // btnOk
            // 
            this.btnOk.BackColor = System.Drawing.Color.Transparent;
            this.btnOk.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.button_restore_hover;
            this.btnOk.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnOk.Enabled = false;
            this.btnOk.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnOk.FlatAppearance.BorderSize = 0;
            this.btnOk.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnOk.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Bold);
            this.btnOk.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
            this.btnOk.Location = new System.Drawing.Point(144, 130);
            this.btnOk.Name = "btnOk";
            this.btnOk.Padding = new System.Windows.Forms.Padding(23, 0, 0, 0);
            this.btnOk.Size = new System.Drawing.Size(122, 30);
            this.btnOk.TabIndex = 30;
            this.btnOk.Text = "Install";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // cbDrives
            // 
            this.cbDrives.DisplayMember = "Value";
            this.cbDrives.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDrives.Enabled = false;
            this.cbDrives.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.cbDrives.FormattingEnabled = true;
            this.cbDrives.Location = new System.Drawing.Point(37, 97);
            this.cbDrives.Name = "cbDrives";
            this.cbDrives.Size = new System.Drawing.Size(228, 23);
            this.cbDrives.TabIndex = 31;
            this.cbDrives.ValueMember = "Key";
            this.cbDrives.SelectedIndexChanged += new System.EventHandler(this.cbDrives_SelectedIndexChanged);
            // 
            // lbSelectDriveAndUpdateStatus
            // 
            this.lbSelectDriveAndUpdateStatus.AutoSize = true;
            this.lbSelectDriveAndUpdateStatus.BackColor = System.Drawing.Color.Transparent;
            this.lbSelectDriveAndUpdateStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.lbSelectDriveAndUpdateStatus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(95)))), ((int)(((byte)(169)))));
            this.lbSelectDriveAndUpdateStatus.Location = new System.Drawing.Point(9, 77);
            this.lbSelectDriveAndUpdateStatus.Name = "lbSelectDriveAndUpdateStatus";
            this.lbSelectDriveAndUpdateStatus.Size = new System.Drawing.Size(197, 17);
            this.lbSelectDriveAndUpdateStatus.TabIndex = 32;
            this.lbSelectDriveAndUpdateStatus.Text = "Pick Your Drive for Installation";
            // 
            // btnRefreshDrives
            // 
            this.btnRefreshDrives.BackColor = System.Drawing.Color.Transparent;
            this.btnRefreshDrives.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.restore;
            this.btnRefreshDrives.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnRefreshDrives.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnRefreshDrives.FlatAppearance.BorderSize = 0;
            this.btnRefreshDrives.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnRefreshDrives.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnRefreshDrives.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRefreshDrives.Location = new System.Drawing.Point(12, 99);
            this.btnRefreshDrives.Name = "btnRefreshDrives";
            this.btnRefreshDrives.Size = new System.Drawing.Size(16, 16);
            this.btnRefreshDrives.TabIndex = 33;
            this.btnRefreshDrives.UseVisualStyleBackColor = true;
            this.btnRefreshDrives.Visible = false;
            this.btnRefreshDrives.Click += new System.EventHandler(this.btnRefreshDrives_Click);
            // 
            // bwGetSupportedDrives
            // 
            this.bwGetSupportedDrives.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwGetSupportedDrives_DoWork);
            this.bwGetSupportedDrives.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwGetSupportedDrives_RunWorkerCompleted);
            // 
            // FormInstaller
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = USB2Cloud.AppUpdateRoutines.Properties.Resource.background_small;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(278, 172);
            this.Controls.Add(this.btnRefreshDrives);
            this.Controls.Add(this.lbSelectDriveAndUpdateStatus);
            this.Controls.Add(this.cbDrives);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lbLoading);
            this.Controls.Add(this.lblInstallationComplete);
            this.Controls.Add(this.progressInstalling);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnHelp);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormInstaller";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "USB-to-Cloud";
            this.Load += new System.EventHandler(this.FormInstaller_Load);
            this.Shown += new System.EventHandler(this.FormInstaller_Shown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormInstaller_MouseDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
