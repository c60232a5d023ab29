/*
 * Runs a Windows Forms setup tool for networked units that it finds through Bonjour and then
 * drives over Telnet sessions. At startup a named mutex allows only one instance, the Bonjour
 * service is restarted, and the first IP-enabled adapter is given a random 169.254.x.y link-local
 * address. Its earlier settings are saved in fields and put back when the form closes. Search
 * fills the grid from ServiceFound callbacks. Every other button acts on the checked rows, either
 * by logging in to "<host>.local" and sending shell commands or by opening the host in Internet
 * Explorer. Reboot and group changes lock the buttons until tmReboot fires.
 */
using System;
using Bonjour;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.ServiceProcess;
using System.Threading;

namespace SettingTool
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.DataGridView DeviceInfo;
        private System.Windows.Forms.Button btnSearchDevice;
        private System.Windows.Forms.Button btnUpgradeFW;
        private System.Windows.Forms.Button btnResetDefault;
        private System.Windows.Forms.Button btnReboot;
        private System.Windows.Forms.Button btnTVwall;
        private System.Windows.Forms.Button btnLinktoDevice;

        //Mutex
        Mutex m;

        /// <summary>
        /// Five parallel lists rebuilt by btnLinktoDevice_Click: each unit that answers adds
        /// exactly one entry to each list, so index i in every list describes the same unit and
        /// becomes row i of Inf.GrInformation.
        /// </summary>
        private System.Collections.ArrayList DeviceMacaddr = new System.Collections.ArrayList();
        private System.Collections.ArrayList DeviceIPaddr = new System.Collections.ArrayList();
        private System.Collections.ArrayList DeviceName = new System.Collections.ArrayList();
        private System.Collections.ArrayList DeviceRate = new System.Collections.ArrayList();
        private System.Collections.ArrayList DeviceGroup = new System.Collections.ArrayList();

        /// <summary>
        /// Created once in Form1_Load and passed to every Browse call, so ServiceFound is wired up
        /// before any browse can report results.
        /// </summary>
        private Bonjour.DNSSDEventManager eventManager;
        private Bonjour.DNSSDService service;
        /// <summary>
        /// Handle of the running browse; every action stops it first so that no ServiceFound rows
        /// arrive while the grid is being read.
        /// </summary>
        private Bonjour.DNSSDService browser;

        /// <summary>
        /// Next grid row index for ServiceFound to fill; it is reset to 0 together with Rows.Clear
        /// so that it always equals the number of rows found.
        /// </summary>
        private int DeviceCount;
        private System.Windows.Forms.GroupBox grSetup;
        private System.Windows.Forms.GroupBox grGroupID;
        private System.Windows.Forms.GroupBox grRS232;
        private System.Windows.Forms.Label lbSetRS232;
        private System.Windows.Forms.Label lbcrRate;
        private System.Windows.Forms.Label lbcrRS232;
        private System.Windows.Forms.ComboBox cbBaudrate;
        private System.Windows.Forms.Button btnApplyRate;
        private System.Windows.Forms.Button btnApplyID;
        private System.Windows.Forms.TextBox txGroupID;
        private System.Windows.Forms.Label lbSetID;
        private System.Windows.Forms.Label lbcrGroupID;
        private System.Windows.Forms.Label lbCurID;

        /// <summary>
        /// Host name of the unit currently being changed in btnApplyID_Click; it decides between
        /// the gateway and client command sequences.
        /// </summary>
        private string ConnectNowDevice;
        private System.Windows.Forms.Button btnDisconnect;

        /// <summary>
        /// Deviceconnect is used only for queries in btnLinktoDevice_Click, and Multiconnect for
        /// commands that change settings; each is replaced by a new session for every checked row.
        /// </summary>
        private scottp.Net.Comm.Telnet Deviceconnect;
        private scottp.Net.Comm.Telnet Multiconnect;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colSelect;
        private System.Windows.Forms.DataGridViewTextBoxColumn colMacAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn colHostName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colIPAddress;
        private System.Windows.Forms.Timer tmReboot;
        private System.ComponentModel.IContainer components;

        //For tmp Network adapter
        private bool isDHCP;
        /// <summary>
        /// Static settings read from the adapter before it is switched to link-local, used by
        /// SetDefaultNetworkAdapter together with isDHCP; they stay null when the adapter was on
        /// DHCP.
        /// </summary>
        private string[] addresses;
        private string[] subnets;
        private string[] defaultgateways;
        private string[] dnsserver;
        /// <summary>
        /// Set when a client unit's group could not be read, so that Inf.lbError is shown for the
        /// whole listing.
        /// </summary>
        public bool isError = false;
        /// <summary>
        /// Information window, created on the first use and again if showing the old one throws.
        /// </summary>
        private InformationForm Inf;
        #region Code for the browse data.

        /// <summary>
        /// Holds one Bonjour browse result; two instances are equal when their Name values match,
        /// and the hash comes from Name, so Name must be set before the object is hashed.
        /// </summary>
        public class BrowseData
        {
            public uint InterfaceIndex;
            public string Name;
            public string Type;
            public string Domain;

            public override string ToString()
            {
                // Returning Name makes a BrowseData show as its service name wherever it is
                // displayed as text.
                return this.Name;
            }

            public override bool Equals(object other)
            {
                bool equals = false;
                if (other != null)
                {
                    if (this == other)
                    {
                        equals = true;
                    }
                    else if (other is BrowseData)
                    {
                        BrowseData otherData = (BrowseData)other;
                        equals = this.Name == otherData.Name;
                    }
                }

                return equals;
            }

            public override int GetHashCode()
            {
                return this.Name.GetHashCode();
            }
        }
        #endregion

        /// <summary>
        /// Releases the designer components container, which owns tmReboot, before the base form
        /// disposes its controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
				{
					components.Dispose();
				}
            }
            base.Dispose( disposing );
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the layout: only Search Device starts enabled, the IP column is hidden, the grid
        /// allows no user-added placeholder row (so Rows.Count is the device count), txGroupID
        /// holds at most 4 characters for the 4-digit group check, and tmReboot has an interval of
        /// 30000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.DeviceInfo = new System.Windows.Forms.DataGridView();
            this.colSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colMacAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colHostName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colIPAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnSearchDevice = new System.Windows.Forms.Button();
            this.btnUpgradeFW = new System.Windows.Forms.Button();
            this.btnResetDefault = new System.Windows.Forms.Button();
            this.btnReboot = new System.Windows.Forms.Button();
            this.btnTVwall = new System.Windows.Forms.Button();
            this.btnLinktoDevice = new System.Windows.Forms.Button();
            this.grSetup = new System.Windows.Forms.GroupBox();
            this.grGroupID = new System.Windows.Forms.GroupBox();
            this.btnApplyID = new System.Windows.Forms.Button();
            this.txGroupID = new System.Windows.Forms.TextBox();
            this.lbSetID = new System.Windows.Forms.Label();
            this.lbcrGroupID = new System.Windows.Forms.Label();
            this.lbCurID = new System.Windows.Forms.Label();
            this.grRS232 = new System.Windows.Forms.GroupBox();
            this.btnApplyRate = new System.Windows.Forms.Button();
            this.cbBaudrate = new System.Windows.Forms.ComboBox();
            this.lbSetRS232 = new System.Windows.Forms.Label();
            this.lbcrRate = new System.Windows.Forms.Label();
            this.lbcrRS232 = new System.Windows.Forms.Label();
            this.btnDisconnect = new System.Windows.Forms.Button();
            this.tmReboot = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DeviceInfo)).BeginInit();
            this.grSetup.SuspendLayout();
            this.grGroupID.SuspendLayout();
            this.grRS232.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(576, 76);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // DeviceInfo
            // 
            this.DeviceInfo.AllowUserToAddRows = false;
            this.DeviceInfo.AllowUserToDeleteRows = false;
            this.DeviceInfo.AllowUserToResizeColumns = false;
            this.DeviceInfo.AllowUserToResizeRows = false;
            this.DeviceInfo.BackgroundColor = System.Drawing.Color.White;
            this.DeviceInfo.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.DeviceInfo.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.DeviceInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.DeviceInfo.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSelect,
            this.colMacAddress,
            this.colHostName,
            this.colIPAddress});
            this.DeviceInfo.Location = new System.Drawing.Point(125, 80);
            this.DeviceInfo.Name = "DeviceInfo";
            this.DeviceInfo.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.DeviceInfo.RowHeadersVisible = false;
            this.DeviceInfo.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.DeviceInfo.RowTemplate.Height = 24;
            this.DeviceInfo.ShowCellErrors = false;
            this.DeviceInfo.ShowCellToolTips = false;
            this.DeviceInfo.ShowEditingIcon = false;
            this.DeviceInfo.ShowRowErrors = false;
            this.DeviceInfo.Size = new System.Drawing.Size(438, 217);
            this.DeviceInfo.TabIndex = 1;
            // 
            // colSelect
            // 
            this.colSelect.FillWeight = 20F;
            this.colSelect.HeaderText = "";
            this.colSelect.Name = "colSelect";
            this.colSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colSelect.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.colSelect.Width = 20;
            // 
            // colMacAddress
            // 
            this.colMacAddress.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colMacAddress.FillWeight = 80F;
            this.colMacAddress.HeaderText = "Mac Address";
            this.colMacAddress.Name = "colMacAddress";
            this.colMacAddress.ReadOnly = true;
            this.colMacAddress.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // colHostName
            // 
            this.colHostName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colHostName.FillWeight = 120F;
            this.colHostName.HeaderText = "Host Name";
            this.colHostName.Name = "colHostName";
            this.colHostName.ReadOnly = true;
            this.colHostName.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // colIPAddress
            // 
            this.colIPAddress.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colIPAddress.FillWeight = 80F;
            this.colIPAddress.HeaderText = "IP Address";
            this.colIPAddress.Name = "colIPAddress";
            this.colIPAddress.ReadOnly = true;
            this.colIPAddress.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colIPAddress.Visible = false;
            // 
            // btnSearchDevice
            // 
            this.btnSearchDevice.Location = new System.Drawing.Point(10, 105);
            this.btnSearchDevice.Name = "btnSearchDevice";
            this.btnSearchDevice.Size = new System.Drawing.Size(98, 23);
            this.btnSearchDevice.TabIndex = 2;
            this.btnSearchDevice.Text = "Search Device";
            this.btnSearchDevice.UseVisualStyleBackColor = true;
            this.btnSearchDevice.Click += new System.EventHandler(this.btnSearchDevice_Click);
            // 
            // btnUpgradeFW
            // 
            this.btnUpgradeFW.Enabled = false;
            this.btnUpgradeFW.Location = new System.Drawing.Point(10, 145);
            this.btnUpgradeFW.Name = "btnUpgradeFW";
            this.btnUpgradeFW.Size = new System.Drawing.Size(98, 23);
            this.btnUpgradeFW.TabIndex = 3;
            this.btnUpgradeFW.Text = "F/W Upgrade";
            this.btnUpgradeFW.UseVisualStyleBackColor = true;
            this.btnUpgradeFW.Click += new System.EventHandler(this.btnUpgradeFW_Click);
            // 
            // btnResetDefault
            // 
            this.btnResetDefault.Enabled = false;
            this.btnResetDefault.Location = new System.Drawing.Point(10, 185);
            this.btnResetDefault.Name = "btnResetDefault";
            this.btnResetDefault.Size = new System.Drawing.Size(98, 23);
            this.btnResetDefault.TabIndex = 4;
            this.btnResetDefault.Text = "Reset Default";
            this.btnResetDefault.UseVisualStyleBackColor = true;
            this.btnResetDefault.Click += new System.EventHandler(this.btnResetDefault_Click);
            // 
            // btnReboot
            // 
            this.btnReboot.Enabled = false;
            this.btnReboot.Location = new System.Drawing.Point(10, 225);
            this.btnReboot.Name = "btnReboot";
            this.btnReboot.Size = new System.Drawing.Size(98, 23);
            this.btnReboot.TabIndex = 5;
            this.btnReboot.Text = "Reboot";
            this.btnReboot.UseVisualStyleBackColor = true;
            this.btnReboot.Click += new System.EventHandler(this.btnReboot_Click);
            // 
            // btnTVwall
            // 
            this.btnTVwall.Enabled = false;
            this.btnTVwall.Location = new System.Drawing.Point(10, 265);
            this.btnTVwall.Name = "btnTVwall";
            this.btnTVwall.Size = new System.Drawing.Size(98, 23);
            this.btnTVwall.TabIndex = 6;
            this.btnTVwall.Text = "TV Wall";
            this.btnTVwall.UseVisualStyleBackColor = true;
            this.btnTVwall.Click += new System.EventHandler(this.btnTVwall_Click);
            // 
            // btnLinktoDevice
            // 
            this.btnLinktoDevice.Enabled = false;
            this.btnLinktoDevice.Location = new System.Drawing.Point(186, 426);
            this.btnLinktoDevice.Name = "btnLinktoDevice";
            this.btnLinktoDevice.Size = new System.Drawing.Size(212, 23);
            this.btnLinktoDevice.TabIndex = 7;
            this.btnLinktoDevice.Text = "Get Information";
            this.btnLinktoDevice.UseVisualStyleBackColor = true;
            this.btnLinktoDevice.Click += new System.EventHandler(this.btnLinktoDevice_Click);
            // 
            // grSetup
            // 
            this.grSetup.BackColor = System.Drawing.SystemColors.Control;
            this.grSetup.Controls.Add(this.grGroupID);
            this.grSetup.Controls.Add(this.grRS232);
            this.grSetup.Cursor = System.Windows.Forms.Cursors.Default;
            this.grSetup.Font = new System.Drawing.Font("新細明體", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.grSetup.Location = new System.Drawing.Point(12, 303);
            this.grSetup.Name = "grSetup";
            this.grSetup.Size = new System.Drawing.Size(550, 117);
            this.grSetup.TabIndex = 9;
            this.grSetup.TabStop = false;
            this.grSetup.Text = "Setup";
            // 
            // grGroupID
            // 
            this.grGroupID.Controls.Add(this.btnApplyID);
            this.grGroupID.Controls.Add(this.txGroupID);
            this.grGroupID.Controls.Add(this.lbSetID);
            this.grGroupID.Controls.Add(this.lbcrGroupID);
            this.grGroupID.Controls.Add(this.lbCurID);
            this.grGroupID.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.grGroupID.Location = new System.Drawing.Point(289, 29);
            this.grGroupID.Name = "grGroupID";
            this.grGroupID.Size = new System.Drawing.Size(244, 81);
            this.grGroupID.TabIndex = 1;
            this.grGroupID.TabStop = false;
            this.grGroupID.Text = "Multicast ID Setting";
            // 
            // btnApplyID
            // 
            this.btnApplyID.Enabled = false;
            this.btnApplyID.Location = new System.Drawing.Point(127, 45);
            this.btnApplyID.Name = "btnApplyID";
            this.btnApplyID.Size = new System.Drawing.Size(90, 23);
            this.btnApplyID.TabIndex = 4;
            this.btnApplyID.Text = "Apply";
            this.btnApplyID.UseVisualStyleBackColor = true;
            this.btnApplyID.Click += new System.EventHandler(this.btnApplyID_Click);
            // 
            // txGroupID
            // 
            this.txGroupID.Location = new System.Drawing.Point(21, 45);
            this.txGroupID.MaxLength = 4;
            this.txGroupID.Name = "txGroupID";
            this.txGroupID.Size = new System.Drawing.Size(65, 23);
            this.txGroupID.TabIndex = 3;
            // 
            // lbSetID
            // 
            this.lbSetID.AutoSize = true;
            this.lbSetID.Location = new System.Drawing.Point(8, 21);
            this.lbSetID.Name = "lbSetID";
            this.lbSetID.Size = new System.Drawing.Size(78, 13);
            this.lbSetID.TabIndex = 2;
            this.lbSetID.Text = "Set Group ID :";
            // 
            // lbcrGroupID
            // 
            this.lbcrGroupID.AutoSize = true;
            this.lbcrGroupID.Location = new System.Drawing.Point(87, 30);
            this.lbcrGroupID.Name = "lbcrGroupID";
            this.lbcrGroupID.Size = new System.Drawing.Size(0, 13);
            this.lbcrGroupID.TabIndex = 1;
            this.lbcrGroupID.Visible = false;
            // 
            // lbCurID
            // 
            this.lbCurID.AutoSize = true;
            this.lbCurID.Location = new System.Drawing.Point(6, 30);
            this.lbCurID.Name = "lbCurID";
            this.lbCurID.Size = new System.Drawing.Size(65, 13);
            this.lbCurID.TabIndex = 0;
            this.lbCurID.Text = "Current ID :";
            this.lbCurID.Visible = false;
            // 
            // grRS232
            // 
            this.grRS232.Controls.Add(this.btnApplyRate);
            this.grRS232.Controls.Add(this.cbBaudrate);
            this.grRS232.Controls.Add(this.lbSetRS232);
            this.grRS232.Controls.Add(this.lbcrRate);
            this.grRS232.Controls.Add(this.lbcrRS232);
            this.grRS232.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.grRS232.Location = new System.Drawing.Point(15, 29);
            this.grRS232.Name = "grRS232";
            this.grRS232.Size = new System.Drawing.Size(244, 81);
            this.grRS232.TabIndex = 0;
            this.grRS232.TabStop = false;
            this.grRS232.Text = "RS232 over IP Baudrate Setting";
            // 
            // btnApplyRate
            // 
            this.btnApplyRate.Enabled = false;
            this.btnApplyRate.Location = new System.Drawing.Point(128, 47);
            this.btnApplyRate.Name = "btnApplyRate";
            this.btnApplyRate.Size = new System.Drawing.Size(90, 23);
            this.btnApplyRate.TabIndex = 4;
            this.btnApplyRate.Text = "Apply";
            this.btnApplyRate.UseVisualStyleBackColor = true;
            this.btnApplyRate.Click += new System.EventHandler(this.btnApplyRate_Click);
            // 
            // cbBaudrate
            // 
            this.cbBaudrate.FormattingEnabled = true;
            this.cbBaudrate.Items.AddRange(new object[] {
            "2400",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "230400"});
            this.cbBaudrate.Location = new System.Drawing.Point(17, 47);
            this.cbBaudrate.Name = "cbBaudrate";
            this.cbBaudrate.Size = new System.Drawing.Size(86, 21);
            this.cbBaudrate.TabIndex = 3;
            // 
            // lbSetRS232
            // 
            this.lbSetRS232.AutoSize = true;
            this.lbSetRS232.Location = new System.Drawing.Point(6, 23);
            this.lbSetRS232.Name = "lbSetRS232";
            this.lbSetRS232.Size = new System.Drawing.Size(109, 13);
            this.lbSetRS232.TabIndex = 2;
            this.lbSetRS232.Text = "Set RS232 Baudrate :";
            // 
            // lbcrRate
            // 
            this.lbcrRate.AutoSize = true;
            this.lbcrRate.Location = new System.Drawing.Point(102, 19);
            this.lbcrRate.Name = "lbcrRate";
            this.lbcrRate.Size = new System.Drawing.Size(0, 13);
            this.lbcrRate.TabIndex = 1;
            this.lbcrRate.Visible = false;
            // 
            // lbcrRS232
            // 
            this.lbcrRS232.AutoSize = true;
            this.lbcrRS232.Location = new System.Drawing.Point(14, 19);
            this.lbcrRS232.Name = "lbcrRS232";
            this.lbcrRS232.Size = new System.Drawing.Size(73, 13);
            this.lbcrRS232.TabIndex = 0;
            this.lbcrRS232.Text = "Current Rate :";
            this.lbcrRS232.Visible = false;
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Enabled = false;
            this.btnDisconnect.Location = new System.Drawing.Point(10, 426);
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(111, 23);
            this.btnDisconnect.TabIndex = 10;
            this.btnDisconnect.Text = "Disconnect";
            this.btnDisconnect.UseVisualStyleBackColor = true;
            this.btnDisconnect.Visible = false;
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // tmReboot
            // 
            this.tmReboot.Interval = 30000;
            this.tmReboot.Tick += new System.EventHandler(this.tmReboot_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(574, 455);
            this.Controls.Add(this.btnDisconnect);
            this.Controls.Add(this.grSetup);
            this.Controls.Add(this.btnLinktoDevice);
            this.Controls.Add(this.btnTVwall);
            this.Controls.Add(this.btnReboot);
            this.Controls.Add(this.btnResetDefault);
            this.Controls.Add(this.btnUpgradeFW);
            this.Controls.Add(this.btnSearchDevice);
            this.Controls.Add(this.DeviceInfo);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Link Utility v.1.0.0";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DeviceInfo)).EndInit();
            this.grSetup.ResumeLayout(false);
            this.grGroupID.ResumeLayout(false);
            this.grGroupID.PerformLayout();
            this.grRS232.ResumeLayout(false);
            this.grRS232.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Initialize

        public Form1()
        {
            //限定本程式只開一支
            //=============================================================
            //[Mutex]

            bool result = false;
            // OpenExisting succeeds only when another instance already holds the named mutex, and
            // in that case the process exits below.
            try
            {
                m = Mutex.OpenExisting("SettingTool_MUX");

            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // The mutex does not exist yet, so this is the first instance; the mutex is
                // created next and owned by this instance.
                result = true;
            }
            catch
            {
                // Any other failure to open the mutex is treated like a running instance and ends
                // the process.
                System.Environment.Exit(0);
            }

            //如果不存在
            if (result == true)
            {
                //產生一個新的 Mutex
                m = new Mutex(true, "SettingTool_MUX");
            }
            else
            {
                // The mutex is kept in field m so that it stays referenced while the form exists,
                // which keeps other instances out.
                System.Environment.Exit(0);
            }
            //============================================================
            RestartService();
            // Required for Windows Form Designer support
            InitializeComponent();



        }

        /// <summary>
        /// Handlers must be attached before a search is made; the adapter change happens here, once
        /// the form loads, and is undone in Form1_FormClosed.
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {
            eventManager = new DNSSDEventManager();
            eventManager.ServiceFound += new _IDNSSDEvents_ServiceFoundEventHandler(this.ServiceFound);
            SetNetworkAdapter();
        }
        #endregion

        #region Controller

        /// <summary>
        /// Starts a fresh browse. The grid and DeviceCount are cleared together because
        /// ServiceFound writes by row index, and the old browser is stopped so that it cannot add
        /// rows as well.
        /// </summary>
        private void btnSearchDevice_Click(object sender, System.EventArgs e)
        {
            DeviceCount = 0;
            DeviceInfo.Rows.Clear();
            if (browser != null)
            {
                browser.Stop();
            }
            try
            {
                // Bonjour is restarted before each browse, which gives a new browse after the
                // adapter change made in Form1_Load.
                RestartService();

                service    = new DNSSDServiceClass();
                // Browsing uses this service type on all interfaces; each answer calls
                // ServiceFound through eventManager.
                browser    = service.Browse(0, 0, "_workstation._tcp", null, eventManager);


                // The action buttons are enabled only after a successful browse call, and
                // btnReboot_Click and btnApplyID_Click disable them again.
                btnDisconnect.Enabled = true;
                btnApplyRate.Enabled = true;
                btnApplyID.Enabled = true;
                btnUpgradeFW.Enabled = true;
                btnTVwall.Enabled = true;
                btnResetDefault.Enabled = true;
                btnReboot.Enabled = true;
                btnLinktoDevice.Enabled = true;
            }
            catch
            {
                // A failed browse ends the application instead of leaving the form without search.
                MessageBox.Show("Browse Failed", "Error");
                Application.Exit();
            }
        }

        /// <summary>
        /// Only the first IP-enabled adapter is changed, because both branches break. A static
        /// adapter first has its address, mask, gateway and DNS lists saved; a DHCP adapter only
        /// sets isDHCP. Either way the adapter gets a random 169.254.a.b address with mask
        /// 255.255.0.0.
        /// </summary>
        private void SetNetworkAdapter()
        {
            ManagementBaseObject newIP = null;
            ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection objMOC = objMC.GetInstances();
            Random ran = new Random();
            foreach (ManagementObject objMO in objMOC)
            {
                if ((bool)objMO["IPEnabled"])
                {

                    if (!(bool)objMO["DHCPEnabled"])
                    {
                        isDHCP = false;
                        addresses = (string[])objMO["IPAddress"];
                        subnets = (string[])objMO["IPSubnet"];
                        defaultgateways = (string[])objMO["DefaultIPGateway"];
                        dnsserver = (string[])objMO["DNSServerSearchOrder"];
                        newIP = objMO.GetMethodParameters("EnableStatic");
                        // Next(0, 254) gives 0 to 253 and Next(1, 253) gives 1 to 252, so an
                        // example result is 169.254.17.200.
                        newIP["IPAddress"] = new string[] { "169.254." + ran.Next(0, 254) + "." + ran.Next(1, 253) };
                        newIP["SubnetMask"] = new string[] { "255.255.0.0" };
                        objMO.InvokeMethod("EnableStatic", newIP, null);
                        break;
                    }
                    else
                    {
                        isDHCP = true;
                        newIP = objMO.GetMethodParameters("EnableStatic");
                        newIP["IPAddress"] = new string[] { "169.254." + ran.Next(0, 254) + "." + ran.Next(1, 253) };
                        newIP["SubnetMask"] = new string[] { "255.255.0.0" };
                        objMO.InvokeMethod("EnableStatic", newIP, null);
                        break;
                    }
                }
            }



        }

        /// <summary>
        /// Undoes SetNetworkAdapter on the first IP-enabled adapter found: a DHCP adapter goes back
        /// to DHCP, and a static one gets back only the first saved address, mask, gateway and DNS
        /// server. Each of these is skipped when its saved array is null.
        /// </summary>
        private void SetDefaultNetworkAdapter()
        {
            ManagementBaseObject newIP = null;
            ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection objMOC = objMC.GetInstances();

            foreach (ManagementObject objMO in objMOC)
            {
                if ((bool)objMO["IPEnabled"])
                {
                    if (isDHCP)
                    {
                        newIP = objMO.GetMethodParameters("EnableDHCP");
                        objMO.InvokeMethod("EnableDHCP", newIP, null);
                        break;
                    }
                    else
                    {
                        newIP = objMO.GetMethodParameters("EnableStatic");
                        if (addresses != null)
                        {
                            newIP["IPAddress"] = new string[] { addresses[0] };
                            if (subnets != null)
                                newIP["SubnetMask"] = new string[] { subnets[0] };
                            objMO.InvokeMethod("EnableStatic", newIP, null);
                        }
                        newIP = objMO.GetMethodParameters("SetGateways");
                        if (defaultgateways != null)
                        {
                            newIP["DefaultIPGateway"] = new string[] { defaultgateways[0] };
                            objMO.InvokeMethod("SetGateways", newIP, null);
                        }
                        newIP = objMO.GetMethodParameters("SetDNSServerSearchOrder");
                        if (dnsserver != null)
                        {
                            newIP["DNSServerSearchOrder"] = new string[] { dnsserver[0] };
                            objMO.InvokeMethod("SetDNSServerSearchOrder", newIP, null);
                        }
                        break;
                    }
                }

            }
        }
        #endregion

        #region DevicesResolve


        /// <summary>
        /// Called by Bonjour once for each service found while the browser runs; it appends one row
        /// and fills the host and MAC cells at index DeviceCount, which matches the new row because
        /// rows are only added here after a clear.
        /// </summary>
        public void ServiceFound(DNSSDService sref, DNSSDFlags flags, uint ifIndex, String serviceName, String regType, String domain)
        {
            BrowseData data = new BrowseData();
            data.InterfaceIndex = ifIndex;
            data.Name = serviceName;
            data.Type = regType;
            data.Domain = domain;

            //input
            //===================================
            // The service name is expected to be "<host> <mac...>": the part before the first
            // space is the host name and the next part is the MAC address. A name with no space
            // makes tmpSplit[1] throw.
            string[] tmpSplit = serviceName.Split(' ');
            DeviceInfo.Rows.Add();
            DeviceInfo["colHostName", DeviceCount].Value = tmpSplit[0];
            DeviceInfo["colMacAddress", DeviceCount].Value = tmpSplit[1];
            DeviceCount++;
        }
        #endregion

        /// <summary>
        /// Opens the web page of the one checked unit in Internet Explorer. Unchecked cells hold
        /// null, which Convert.ToBoolean reads as false, so with no row checked nothing opens.
        /// </summary>
        private void btnUpgradeFW_Click(object sender, System.EventArgs e)
        {
            if (browser != null)
            {
                browser.Stop();
            }

            int SelectCount = 0;
            for (int i = 0; i < DeviceInfo.Rows.Count; i++)
            {
                if (Convert.ToBoolean(DeviceInfo["colSelect", i].Value))
                {
                    SelectCount = SelectCount + 1;
                }
            }

            if (SelectCount > 1)
            {
                MessageBox.Show("Just can upgrade one device at once time");
            }
            else
            {
                for (int i = 0; i < DeviceInfo.Rows.Count; i++)
                {
                    if (Convert.ToBoolean(DeviceInfo["colSelect", i].Value))
                    {
                        // The Bonjour host name plus ".local" is the address used for every unit
                        // in this form, for example "unit1" becomes "unit1.local".
                        string tmp = DeviceInfo["colHostName", i].Value.ToString() + ".local";

                        System.Diagnostics.Process.Start("iexplore.exe", tmp);
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Logs in to each checked unit, reads its baud rate, group ID and IP address, and lists
        /// the units that answered in Inf. Units that fail to connect are reported and left out,
        /// but they still count as selected.
        /// </summary>
        private void btnLinktoDevice_Click(object sender, System.EventArgs e)
        {
            if (browser != null)
            {
                browser.Stop();
            }

            try
            {
                // When Inf is null, or the earlier window can no longer be shown, the call throws
                // and the catch makes a new InformationForm.
                Inf.Show();
                Inf.Focus();
            }
            catch
            {
                Inf = new InformationForm();
            }

            bool IsAnySelected = false;
            int connectCount = 0;
            // The lists and the result grid are emptied together so that their indexes line up
            // again for this run.
            DeviceRate.Clear();
            DeviceGroup.Clear();
            DeviceIPaddr.Clear();
            DeviceMacaddr.Clear();
            DeviceName.Clear();
            Inf.GrInformation.Rows.Clear();
            isError = false;
            //Get 
            //=====================================
            for (int i = 0; i < DeviceInfo.Rows.Count; i++)
            {
                if (Convert.ToBoolean(DeviceInfo["colSelect", i].Value))
                {
                    string tmp = DeviceInfo["colHostName", i].Value.ToString() + ".local";
                    Deviceconnect = new scottp.Net.Comm.Telnet(tmp, 24, 5);
                    if (!Deviceconnect.Connect())
                    {
                        MessageBox.Show("Connect " + DeviceInfo["colHostName", i].Value.ToString() + "Fail");
                    }
                    else
                    {
                        // Every session follows the same order: wait for the login prompt, send
                        // "root", wait for the "#" prompt, then change to /usr/local/bin and wait
                        // for its prompt before sending commands.
                        Deviceconnect.WaitFor("login:");		//等到login提示出現
                        Deviceconnect.SendMessage("root");		//送出字串
                        Deviceconnect.WaitFor("#");
                        //----------------------------------------
                        Deviceconnect.SendMessage("cd /usr/local/bin");
                        Deviceconnect.WaitFor("/usr/local/bin #");
                        //----------------------------------------
                        //Rs232 query
                        //----------------------------------------
                        Deviceconnect.SendMessage("astparam g s0_baudrate");
                        Deviceconnect.WaitFor("/usr/local/bin #");
                        string result = Deviceconnect.FindStringBetween("astparam g s0_baudrate", "/usr/local/bin #", "not found");
                        int pos = result.IndexOf("astparam");
                        // Skips 24 characters after the echoed command and drops the last 4; for
                        // example, with pos 0 and a 34-character result, the value starts at index
                        // 24 and is 6 characters long.
                        string rsresult = result.Substring(pos + 24, result.Length - (pos + 28));
                        try
                        {

                            // The parse only checks that the value is a number; if it is not, the
                            // rate is taken from the "astparam dump ro" listing between
                            // "s0_baudrate=" and "-8n1", and "not found" is stored when that also
                            // fails.
                            Convert.ToInt32(rsresult);
                            lbcrRate.Text = rsresult;
                            DeviceRate.Add(rsresult);
                        }
                        catch
                        {
                            Deviceconnect.SendMessage("astparam dump ro");
                            Deviceconnect.WaitFor("/usr/local/bin #");
                            result = Deviceconnect.FindStringBetween("s0_baudrate=", "-8n1", "not found");
                            if (result != "not found")
                            {
                                lbcrRate.Text = result;
                            }
                            DeviceRate.Add(result);
                        }
                        //----------------------------------------
                        //Group query
                        //----------------------------------------
                        Deviceconnect.SendMessage("astparam g multicast_ip");
                        Deviceconnect.WaitFor("/usr/local/bin #");
                        result = Deviceconnect.FindStringBetween("225.0.", "/usr/local/bin #", "not found");
                        if (result != "not found")
                        {
                            // Joins the two parts after "225.0."; for example, if the text found
                            // is "1.101", the split gives "1" and "101", which join to the group
                            // ID "1101".
                            string[] tmpSplit = result.Split('.');
                            string resulttmp = tmpSplit[0] + tmpSplit[1];
                            lbcrGroupID.Text = resulttmp;
                            DeviceGroup.Add(resulttmp);
                            Inf.lbError.Visible = isError;
                        }
                        else 
                        {
                            // With no multicast_ip value, a client's group is read from the
                            // arguments of its running astclient process. If that fails, a
                            // placeholder is stored and isError shows the warning label.
                            if (DeviceInfo["colHostName", i].Value.ToString().Contains("client"))
                            {
                                try
                                {
                                    Deviceconnect.SendMessage("ps -aux | grep astclient");
                                    Deviceconnect.WaitFor("/usr/local/bin #");
                                    result = Deviceconnect.FindStringBetween("225.0.", " -d", "not found");
                                    if (result != "not found")
                                    {
                                        string[] tmpSplit = result.Split('.');
                                        string resulttmp = tmpSplit[0] + tmpSplit[1];
                                        DeviceGroup.Add(resulttmp);
                                        if (isError)
                                        {
                                            Inf.lbError.Visible = true;
                                        }
                                        else
                                        {
                                            Inf.lbError.Visible = false;
                                        }
                                    }
                                    else
                                    {
                                        isError = true;
                                        string resulttmp = "Searching Gateway Please visit ※";
                                        DeviceGroup.Add(resulttmp);
                                        Inf.lbError.Visible = true;
                                    }
                                }
                                catch
                                {
                                    isError = true;
                                    string resulttmp = "Searching Gateway Please visit ※";
                                    DeviceGroup.Add(resulttmp);
                                    Inf.lbError.Visible = true;
                                }
                            }
                            else
                            {
                                int posGateway = DeviceInfo["colHostName", i].Value.ToString().IndexOf("gateway");
                                // A unit without "client" in its name takes the four characters
                                // after "gateway" (7 characters long) in its host name as its
                                // group.
                                string resulttmp = DeviceInfo["colHostName", i].Value.ToString().Substring(posGateway + 7, 4);
                                DeviceGroup.Add(resulttmp);
                                Inf.lbError.Visible = isError;
                            }
                        }

                        //----------------------------------------
                        //IP query
                        //----------------------------------------
                        Deviceconnect.SendMessage("ifconfig");
                        Deviceconnect.WaitFor("/usr/local/bin #");
                        result = Deviceconnect.FindStringBetween("eth0:avah", "Bcast", "not found");
                        pos = result.IndexOf("addr:");
                        string resultIP = result.Substring(pos + 5, result.Length - (pos + 5));
                        DeviceIPaddr.Add(resultIP);
                        DeviceName.Add(DeviceInfo["colHostName", i].Value);
                        DeviceMacaddr.Add(DeviceInfo["colMacAddress", i].Value);

                        Deviceconnect.SendMessage("exit");
                        // Counted only for the units that answered.
                        connectCount = connectCount + 1;
                    }

                    IsAnySelected = true;
                }
            }

            // Only connectCount rows are filled, one for each unit that answered, which matches
            // the number of entries in each list.
            for (int i = 0; i < connectCount; i++)
            {
                Inf.GrInformation.Rows.Add();
                Inf.GrInformation["MACaddr", i].Value = DeviceMacaddr[i].ToString();
                Inf.GrInformation["IPaddr", i].Value = DeviceIPaddr[i].ToString();
                Inf.GrInformation["HostName", i].Value = DeviceName[i].ToString();
                Inf.GrInformation["RS232rate", i].Value = DeviceRate[i].ToString();
                Inf.GrInformation["GroupID", i].Value = DeviceGroup[i].ToString();
            }
            if (IsAnySelected)
            {
                // The window grows 25 pixels for each unit; for example, 3 units give a grid
                // height of 100 and a form height of 195, with the error label at y 135.
                Inf.GrInformation.Height = (((connectCount + 1) * 25));
                Inf.Height = 120 + (connectCount * 25);
                Inf.lbError.Location = new Point(Inf.lbError.Location.X, Inf.Height - 60);
                Inf.Show();
            }
            else
            {
                MessageBox.Show("Please select device");
            }
        }

        /// <summary>
        /// Runs the reset script on every checked unit that connects, waits for "done", then saves
        /// the parameters. Units that fail to connect are skipped without a message, and "OK" is
        /// always shown.
        /// </summary>
        private void btnResetDefault_Click(object sender, System.EventArgs e)
        {
            if (browser != null)
            {
                browser.Stop();
            }
            for (int i = 0; i < DeviceInfo.Rows.Count; i++)
            {
                if (Convert.ToBoolean(DeviceInfo["colSelect", i].Value))
                {
                    string tmp = DeviceInfo["colHostName", i].Value.ToString() + ".local";
                    Multiconnect = new scottp.Net.Comm.Telnet(tmp, 24, 5);
                    if (Multiconnect.Connect())
                    {
                        Multiconnect.WaitFor("login:");		//等到login提示出現
                        Multiconnect.SendMessage("root");		//送出字串
                        Multiconnect.WaitFor("#");
                        Multiconnect.SendMessage("cd /usr/local/bin");
                        Multiconnect.WaitFor("/usr/local/bin #");
                        Multiconnect.SendMessage("reset_to_default.sh");
                        Multiconnect.WaitFor("done");
                        Multiconnect.SendMessage("astparam save");
                        Multiconnect.WaitFor("/usr/local/bin #");
                        Multiconnect.SendMessage("exit");
                    }
                }
            }
            MessageBox.Show("OK");
        }

        /// <summary>
        /// Sends "reboot" to every checked unit that connects and does not wait for a reply. It
        /// then locks all buttons, and tmReboot re-enables only Search, so the units must be found
        /// again before any other action.
        /// </summary>
        private void btnReboot_Click(object sender, System.EventArgs e)
        {
            if (browser != null)
            {
                browser.Stop();
            }
            for (int i = 0; i < DeviceInfo.Rows.Count; i++)
            {
                if (Convert.ToBoolean(DeviceInfo["colSelect", i].Value))
                {
                    string tmp = DeviceInfo["colHostName", i].Value.ToString() + ".local";
                    Multiconnect = new scottp.Net.Comm.Telnet(tmp, 24, 5);
                    if (Multiconnect.Connect())
                    {
                        Multiconnect.WaitFor("login:");		//等到login提示出現
                        Multiconnect.SendMessage("root");		//送出字串
                        Multiconnect.WaitFor("#");
                        Multiconnect.SendMessage("cd /usr/local/bin");
                        Multiconnect.WaitFor("/usr/local/bin #");
                        Multiconnect.SendMessage("reboot");
                    }
                }
            }
            btnSearchDevice.Enabled = false;
            btnLinktoDevice.Enabled = false;
            btnDisconnect.Enabled = false;
            btnApplyRate.Enabled = false;
            btnApplyID.Enabled = false;
            btnUpgradeFW.Enabled = false;
            btnTVwall.Enabled = false;
            btnResetDefault.Enabled = false;
            btnReboot.Enabled = false;
            tmReboot.Enabled = true;

        }

        /// <summary>
        /// Sets the serial rate on every checked unit. A typed value that is not in the list leaves
        /// SelectedIndex at -1 and is rejected, so only the listed rates are sent, for example as
        /// "astparam s s0_baudrate 115200-8n1".
        /// </summary>
        private void btnApplyRate_Click(object sender, System.EventArgs e)
        {
            if (browser != null)
            {
                browser.Stop();
            }
            if (cbBaudrate.SelectedIndex < 0)
            {
                MessageBox.Show("Please select baudrate");
                return;
            }
            for (int i = 0; i < DeviceInfo.Rows.Count; i++)
            {
                if (Convert.ToBoolean(DeviceInfo["colSelect", i].Value))
                {
                    string tmp = DeviceInfo["colHostName", i].Value.ToString() + ".local";
                    Multiconnect = new scottp.Net.Comm.Telnet(tmp, 24, 5);
                    if (Multiconnect.Connect())
                    {
                        Multiconnect.WaitFor("login:");		//等到login提示出現
                        Multiconnect.SendMessage("root");		//送出字串
                        Multiconnect.WaitFor("#");
                        //------------
                        Multiconnect.SendMessage("cd /usr/local/bin");
                        Multiconnect.WaitFor("/usr/local/bin #");
                        //------------
                        Multiconnect.SendMessage("astparam s s0_baudrate " + cbBaudrate.Items[cbBaudrate.SelectedIndex].ToString() + "-8n1");
                        Multiconnect.WaitFor("/usr/local/bin #");
                        Multiconnect.SendMessage("astparam save");
                        Multiconnect.WaitFor("/usr/local/bin #");
                        //------------
                        
                        lbcrRate.Text = cbBaudrate.Items[cbBaudrate.SelectedIndex].ToString();
                        //------------
                        Multiconnect.SendMessage("exit");
                    }
                }
            }
            MessageBox.Show("OK");
        }

        /// <summary>
        /// Accepts exactly four characters, each 0 or 1, then writes the new group to every checked
        /// unit and reboots it.
        /// </summary>
        private void btnApplyID_Click(object sender, System.EventArgs e)
        {
            if (browser != null)
            {
                browser.Stop();
            }
            bool IsRestart = true;
            if(txGroupID.Text.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    int tmp;
                    // A character that is not a digit, or a digit other than 0 or 1, stops the
                    // check; "1021" passes and "1201" fails at the second character.
                    if (!int.TryParse(txGroupID.Text.Substring(i, 1), out tmp) || (tmp != 0 && tmp != 1))
                    {
                        MessageBox.Show("Wrong Group ID Please set again: 0000~1111");
                        IsRestart = false;
                        break;
                    }
                }
            }
            else
            {
                IsRestart = false;
                MessageBox.Show("Wrong Group ID Please set again: 0000~1111");
            }
            if (IsRestart)
            {

                // The buttons are locked and the timer started after the loop, because every unit
                // that took the change is rebooting.
                for (int i = 0; i < DeviceInfo.Rows.Count; i++)
                {
                    if (Convert.ToBoolean(DeviceInfo["colSelect", i].Value))
                    {
                        string tmp = DeviceInfo["colHostName", i].Value.ToString() + ".local";
                        ConnectNowDevice = DeviceInfo["colHostName", i].Value.ToString();
                        Multiconnect = new scottp.Net.Comm.Telnet(tmp, 24, 5);
                        if (Multiconnect.Connect())
                        {
                            Multiconnect.WaitFor("login:");		//等到login提示出現
                            Multiconnect.SendMessage("root");		//送出字串
                            Multiconnect.WaitFor("#");
                            //------------
                            Multiconnect.SendMessage("cd /usr/local/bin");
                            Multiconnect.WaitFor("/usr/local/bin #");
                            //------------
                            //------------
                            //是gw  不需重置 Client
                            //------------
                            if(ConnectNowDevice.Contains("gateway"))
                            {
                                Multiconnect.SendMessage("ast_send_event -1 e_stop_link");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam s multicast_ip 225.0." + txGroupID.Text.Substring(0, 1) + "." + txGroupID.Text.Substring(1, 3));
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam s hostname_id " + txGroupID.Text);
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("ast_send_event -1 e_chg_hostname");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam s reset_ch_on_boot n");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam save");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("ast_send_event -1 e_reconnect");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam save");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                lbcrGroupID.Text = txGroupID.Text;
                                Multiconnect.SendMessage("reboot");
                            }//------------
                            //是client 需重置  不需重置 HostName
                            //------------
                            else 
                            {
                                // A client is stopped, gets the same multicast address, and also
                                // gets ch_select set to the 4-digit ID; it saves, reconnects,
                                // saves again and then reboots.
                                Multiconnect.SendMessage("ast_send_event -1 e_stop_link");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam s multicast_ip 225.0." + txGroupID.Text.Substring(0, 1) + "." + txGroupID.Text.Substring(1, 3));
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam s reset_ch_on_boot n");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam s ch_select " + txGroupID.Text);
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam save");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("ast_send_event -1 e_reconnect");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                Multiconnect.SendMessage("astparam save");
                                Multiconnect.WaitFor("/usr/local/bin #");
                                lbcrGroupID.Text = txGroupID.Text;
                                Multiconnect.SendMessage("reboot");
                            }
                        }
                    }
                }
                btnSearchDevice.Enabled = false;
                btnLinktoDevice.Enabled = false;
                btnDisconnect.Enabled = false;
                btnApplyRate.Enabled = false;
                btnApplyID.Enabled = false;
                btnUpgradeFW.Enabled = false;
                btnTVwall.Enabled = false;
                btnResetDefault.Enabled = false;
                btnReboot.Enabled = false;
                tmReboot.Enabled = true;
                
                MessageBox.Show("Set OK. Reboot Please wait!!");
            }
        }

        private void btnDisconnect_Click(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Opens the "/vw" page of the single checked unit, but only when its host name contains
        /// "HVE-6601". Other units get a message, and with no row checked nothing happens.
        /// </summary>
        private void btnTVwall_Click(object sender, System.EventArgs e)
        {
            if (browser != null)
            {
                browser.Stop();
            }
            int SelectCount = 0;
            for (int i = 0; i < DeviceInfo.Rows.Count; i++)
            {
                if (Convert.ToBoolean(DeviceInfo["colSelect", i].Value))
                {
                    SelectCount = SelectCount + 1;
                }
            }

            if (SelectCount > 1)
            {
                MessageBox.Show("TV Wall just need to change one device");
            }
            else
            {
                for (int i = 0; i < DeviceInfo.Rows.Count; i++)
                {
                    if (Convert.ToBoolean(DeviceInfo["colSelect", i].Value))
                    {
                        if (DeviceInfo["colHostName", i].Value.ToString().Contains("HVE-6601"))
                        {
                            string tmp = DeviceInfo["colHostName", i].Value.ToString() + ".local/vw";

                            System.Diagnostics.Process.Start("iexplore.exe", tmp);
                        }
                        else
                        {
                            MessageBox.Show("This device don't support TV Wall");
                        }
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Restores the adapter settings that were changed in Form1_Load.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            SetDefaultNetworkAdapter();
        }

        /// <summary>
        /// Acts once: it re-enables Search and then stops itself, so the 30-second wait set by a
        /// reboot or group change is not repeated.
        /// </summary>
        private void tmReboot_Tick(object sender, EventArgs e)
        {
            btnSearchDevice.Enabled = true;
            tmReboot.Enabled = false;
        }
        /// <summary>
        /// Stops Bonjour if it is running or starting and waits up to 60 s for it to stop, or only
        /// waits if it is already stopping, then starts it and waits up to 60 s for it to run. The
        /// 1 s pauses give the service time to settle. Any failure, including the service not
        /// being installed, only shows a message.
        /// </summary>
        private void RestartService()
        {
            try
            {
                //ServiceController
                //創造服務器
                string name = "Bonjour Service";
                ServiceController controller = new ServiceController(name);
                //60 秒
                TimeSpan timeout = TimeSpan.FromMilliseconds(60000);
                // A service that is already stopped or stopping is not sent Stop again, since Stop
                // would throw in that state. One that is stopping is waited for, since Start would
                // throw before it has stopped.
                if (controller.Status != ServiceControllerStatus.Stopped
                    && controller.Status != ServiceControllerStatus.StopPending)
                {
                    // Stop and Start both throw if the service is in the wrong state, which the
                    // branches above and the state checks avoid; WaitForStatus throws after the 60
                    // s timeout, and that also leads to the message below.
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    Thread.Sleep(1000);
                }
                else if (controller.Status == ServiceControllerStatus.StopPending)
                {
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
                // 重啟並啟動服務
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                Thread.Sleep(1000);
            }
            catch (Exception)
            {
                MessageBox.Show("Please install Bonjour service!!!");
            }
        }
    }
}
