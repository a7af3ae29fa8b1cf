using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Install
{
	/// <summary>
	/// Summary description for mainForm.
	/// </summary>
	public class mainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// One dialog object serves every Set Server click; it is cleared before each showing
        /// rather than built again.
        /// </summary>
        private setServerForm serverForm;

        #region Designer
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #region Controls
        private Button Install;
        private Button ExitButton;
        private GroupBox groupBox1;
        private RadioButton driver;
        private RadioButton driverless;
        private Label label1;
        private PictureBox pictureBox1;
        private GroupBox groupBox2;
        private Button Help;
        private RadioButton server;
        private RadioButton client;
        private RadioButton standalone;
        private CheckBox uninstallCheck;
        private Button button1;
        private Button SetServerButton;
        private Label ip_label;

        #endregion

        	public mainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            serverForm = new setServerForm();
		}


        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mainForm));
            this.Install = new System.Windows.Forms.Button();
            this.ExitButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.driver = new System.Windows.Forms.RadioButton();
            this.driverless = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.ip_label = new System.Windows.Forms.Label();
            this.SetServerButton = new System.Windows.Forms.Button();
            this.server = new System.Windows.Forms.RadioButton();
            this.client = new System.Windows.Forms.RadioButton();
            this.standalone = new System.Windows.Forms.RadioButton();
            this.Help = new System.Windows.Forms.Button();
            this.uninstallCheck = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Install
            // 
            this.Install.Location = new System.Drawing.Point(300, 306);
            this.Install.Name = "Install";
            this.Install.Size = new System.Drawing.Size(75, 23);
            this.Install.TabIndex = 0;
            this.Install.Text = "Begin Install";
            this.Install.UseVisualStyleBackColor = true;
            this.Install.Click += new System.EventHandler(this.Install_Click);
            // 
            // ExitButton
            // 
            this.ExitButton.Location = new System.Drawing.Point(300, 335);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(75, 23);
            this.ExitButton.TabIndex = 1;
            this.ExitButton.Text = "Exit";
            this.ExitButton.UseVisualStyleBackColor = true;
            this.ExitButton.Click += new System.EventHandler(this.Exit_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Controls.Add(this.driver);
            this.groupBox1.Controls.Add(this.driverless);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(20, 25);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(355, 117);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Dongle Type";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(253, 26);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(74, 73);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // driver
            // 
            this.driver.AutoSize = true;
            this.driver.Location = new System.Drawing.Point(15, 82);
            this.driver.Name = "driver";
            this.driver.Size = new System.Drawing.Size(151, 17);
            this.driver.TabIndex = 2;
            this.driver.TabStop = true;
            this.driver.Text = "DALRORO 2 (USB w/Driver)";
            this.driver.UseVisualStyleBackColor = true;
            // 
            // driverless
            // 
            this.driverless.AutoSize = true;
            this.driverless.Location = new System.Drawing.Point(15, 52);
            this.driverless.Name = "driverless";
            this.driverless.Size = new System.Drawing.Size(208, 17);
            this.driverless.TabIndex = 1;
            this.driverless.TabStop = true;
            this.driverless.Text = "DALRORO 3 or Fortress (USB Driverless)";
            this.driverless.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(28, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select a dongle type";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ip_label);
            this.groupBox2.Controls.Add(this.SetServerButton);
            this.groupBox2.Controls.Add(this.server);
            this.groupBox2.Controls.Add(this.client);
            this.groupBox2.Controls.Add(this.standalone);
            this.groupBox2.Controls.Add(this.Help);
            this.groupBox2.Location = new System.Drawing.Point(20, 160);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(355, 129);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Installation Type";
            // 
            // ip_label
            // 
            this.ip_label.AutoSize = true;
            this.ip_label.Location = new System.Drawing.Point(151, 88);
            this.ip_label.Name = "ip_label";
            this.ip_label.Size = new System.Drawing.Size(126, 13);
            this.ip_label.TabIndex = 5;
            this.ip_label.Text = "Currently selected server:";
            this.ip_label.Visible = false;
            // 
            // SetServerButton
            // 
            this.SetServerButton.Location = new System.Drawing.Point(217, 62);
            this.SetServerButton.Name = "SetServerButton";
            this.SetServerButton.Size = new System.Drawing.Size(131, 23);
            this.SetServerButton.TabIndex = 4;
            this.SetServerButton.Text = "Set Server IP (Optional)";
            this.SetServerButton.UseVisualStyleBackColor = true;
            this.SetServerButton.Visible = false;
            this.SetServerButton.Click += new System.EventHandler(this.SetServerButton_Clicked);
            // 
            // server
            // 
            this.server.AutoSize = true;
            this.server.Location = new System.Drawing.Point(15, 94);
            this.server.Name = "server";
            this.server.Size = new System.Drawing.Size(56, 17);
            this.server.TabIndex = 3;
            this.server.TabStop = true;
            this.server.Text = "Server";
            this.server.UseVisualStyleBackColor = true;
            // 
            // client
            // 
            this.client.AutoSize = true;
            this.client.Location = new System.Drawing.Point(15, 62);
            this.client.Name = "client";
            this.client.Size = new System.Drawing.Size(51, 17);
            this.client.TabIndex = 2;
            this.client.TabStop = true;
            this.client.Text = "Client";
            this.client.UseVisualStyleBackColor = true;
            this.client.CheckedChanged += new System.EventHandler(this.client_CheckedChanged);
            // 
            // standalone
            // 
            this.standalone.AutoSize = true;
            this.standalone.Location = new System.Drawing.Point(15, 30);
            this.standalone.Name = "standalone";
            this.standalone.Size = new System.Drawing.Size(79, 17);
            this.standalone.TabIndex = 1;
            this.standalone.TabStop = true;
            this.standalone.Text = "Standalone";
            this.standalone.UseVisualStyleBackColor = true;
            // 
            // Help
            // 
            this.Help.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Help.Location = new System.Drawing.Point(326, 10);
            this.Help.Name = "Help";
            this.Help.Size = new System.Drawing.Size(23, 23);
            this.Help.TabIndex = 0;
            this.Help.Text = "?";
            this.Help.UseVisualStyleBackColor = true;
            this.Help.Click += new System.EventHandler(this.Help_Click);
            // 
            // uninstallCheck
            // 
            this.uninstallCheck.AutoSize = true;
            this.uninstallCheck.Location = new System.Drawing.Point(20, 311);
            this.uninstallCheck.Name = "uninstallCheck";
            this.uninstallCheck.Size = new System.Drawing.Size(66, 17);
            this.uninstallCheck.TabIndex = 4;
            this.uninstallCheck.Text = "Uninstall";
            this.uninstallCheck.UseVisualStyleBackColor = true;
            this.uninstallCheck.CheckedChanged += new System.EventHandler(this.uninstall_CheckChanged);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(20, 334);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(132, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "Command Line Options";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.CommandLineOptions_Click);
            // 
            // mainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 383);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.uninstallCheck);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.ExitButton);
            this.Controls.Add(this.Install);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "mainForm";
            this.Text = "DALRORO Security Key Installation";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion


        /// <summary>
        /// Copies the window's choices into Installer's static settings, checks them, then runs the
        /// install or uninstall and closes the window. On a refused choice the window stays open
        /// and the exit code is left as it was.
        /// </summary>
        private void Install_Click(object sender, EventArgs e)
        {
            if (uninstallCheck.Checked)
            {
                // Uninstall only sets the flag. The dongle and install types are neither read nor
                // checked.
                Installer.setUninstall(true);
            }
            else
            {
                // An unticked group writes nothing, so the setting keeps whatever value Installer
                // already held. A dongle ticked before Client stays ticked while disabled, and it
                // is still passed on.
                if (driverless.Checked)
                {
                    Installer.setDongleType((int)Installer.dongleTypeSelected.DALRORO_3);
                }
                else if (driver.Checked)
                {
                    Installer.setDongleType((int)Installer.dongleTypeSelected.DALRORO_2);
                }

                if (standalone.Checked)
                {
                    Installer.setInstallType((int)Installer.installTypeSelected.INSTALL_LOCAL);
                }
                else if (client.Checked)
                {
                    Installer.setInstallType((int)Installer.installTypeSelected.INSTALL_CLIENT);
                }
                else if (server.Checked)
                {
                    Installer.setInstallType((int)Installer.installTypeSelected.INSTALL_SERVER);
                }
            }


            if (!Installer.getUninstall())
            {
                // Client installs may go without a dongle type. The dongle check comes first, so
                // with nothing ticked the dongle error is the one shown.
                if (Installer.getDongleType() == (int)Installer.dongleTypeSelected.NONE && Installer.getInstallType() != (int)Installer.installTypeSelected.INSTALL_CLIENT)   //no dongle selected, sysadmin not doing 'client' install
                {
                    MessageBox.Show("No Dongle Type selected. Please make a selection.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (Installer.getInstallType() == (int)Installer.installTypeSelected.NONE)   //no install type selected
                {
                    MessageBox.Show("No Installation Type selected. Please make a selection", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // Runs for both install and uninstall. The window closes afterwards whatever DoInstall
            // does.
            Installer.DoInstall();
            this.Close();
        }

        private void Help_Click(object sender, EventArgs e)
        {
            MessageBox.Show("STANDALONE\n\nThe security key (dongle) and the applications are both installed on the same computer.\n\nSERVER\n\nSecurity key is installed on one computer, allowing the application installed on other computer(s) on a network (clients) to share the device. (Note: A client may also be installed on the server.)\n\nCLIENT\n\nApplication installed on a computer communicating with a security device on a different computer on a network (server).", "Help Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void CommandLineOptions_Click(object sender, EventArgs e)
        {
            MessageBox.Show("DONGLE INSTALLATION UTILITY\n\nCOMMAND LINE OPTIONS\n\nThis utility can be launched with one or more optional command line \nparameters, space separated. An installation type and dongle type must be selected.\n\nAn example of proper syntax for mutliple options is as follows:\n    INSTALL /Q /A /D \n\nValid Command Line Installation Options:\n\n/A - Perform 'standalone' installation\n/S - Perform 'server' installation\n/C - Perform 'client' installation\n/D - DALRORO 2 installation (w/driver)\n/F - DALRORO 3 or Fortress installation (driverless)\n/Q - Quiet mode - Only FATAL error messages are displayed.\n/U - Uninstall - delete previously installed files.\n\nNo Arguments - Display GUI\n\nArguments from previous install versions still avaiable. Please update to the new parameters at your convenience.", "Help Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void SetServerButton_Clicked(object sender, EventArgs e)
        {
            serverForm.clearData();
            serverForm.ShowDialog();
            // ShowDialog blocks until the dialog closes, so the label picks up whatever the dialog
            // left in Installer.
            update_ip_label();
        }

        /// <summary>
        /// Fires both when Client is ticked and when another install type replaces it. Client
        /// installs need no dongle type, so the dongle choices are disabled while Client is ticked.
        /// </summary>
        private void client_CheckedChanged(object sender, EventArgs e)
        {
            if (client.Checked)
            {
                SetServerButton.Visible = true;
                ip_label.Visible = true;
                update_ip_label();
                driver.Enabled = false;
                driverless.Enabled = false;
            }
            else
            {
                SetServerButton.Visible = false;
                ip_label.Visible = false;
                driver.Enabled = true;
                driverless.Enabled = true;
            }
        }

        /// <summary>
        /// Uninstall ignores every type choice, so all five choices are disabled while it is
        /// ticked.
        /// </summary>
        private void uninstall_CheckChanged(object sender, EventArgs e)
        {
            if (uninstallCheck.Checked)
            {
                driver.Enabled = false;
                driverless.Enabled = false;
                server.Enabled = false;
                standalone.Enabled = false;
                client.Enabled = false;
            }
            else
            {
                driver.Enabled = true;
                driverless.Enabled = true;
                server.Enabled = true;
                standalone.Enabled = true;
                client.Enabled = true;
            }
        }

        /// <summary>
        /// Shows Installer's IP address if set, else its server name, else the server saved in
        /// tcpipsvr.dat.
        /// </summary>
        private void update_ip_label()
        {
            String server = "";
            if (Installer.getIPAddress() == null && Installer.getServerName().Equals(""))
            {
                FileStream fs;
                byte[] bytes;
                int bytesRead;
                try
                {
                    fs = File.OpenRead("C:\\Windows\\System32\\tcpipsvr.dat");
                    bytes = new byte[1024];
                    UTF8Encoding temp = new UTF8Encoding(true);
                    // Reads at most the first 1024 bytes, so a longer file is cut there. An empty
                    // file shows an empty name and does not fall back to SysWOW64.
                    bytesRead = fs.Read(bytes, 0, bytes.Length);
                    server = temp.GetString(bytes, 0, bytesRead);
                    fs.Close();
                }
                catch
                {
                    try
                    {
                        // SysWOW64 is tried only when the System32 file cannot be opened or read,
                        // and only on a 64-bit machine. Otherwise the label reads Not specified.
                        if (Installer.getIs64_bit() && server.Equals(""))
                        {
                            fs = File.OpenRead("C:\\Windows\\SYSWOW64\\tcpipsvr.dat");
                            bytes = new byte[1024];
                            UTF8Encoding temp = new UTF8Encoding(true);
                            bytesRead = fs.Read(bytes, 0, bytes.Length);
                            server = temp.GetString(bytes, 0, bytesRead);
                            fs.Close();
                        }
                        else
                        {
                            server = "Not specified";
                        }
                    }
                    catch
                    {
                        server = "Not specified";
                    }
                }
            }
            else if (Installer.getIPAddress() == null)
            {
                server = Installer.getServerName();
            }
            else
            {
                server = Installer.getIPAddress().ToString();
            }
            ip_label.Text = "Currently selected server: " + server;
        }

        private void Exit_Click(object sender, EventArgs e)
        {
            // The program ends with exit code 1 when left through Exit.
            Installer.setExitCode(1);
            this.Close();
        }
    }
}
