using System;
using System.Windows.Forms;
using System.Net;

namespace Install
{
    /// <summary>
    /// Summary description for setServerForm.
    /// </summary>
    public class setServerForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label Instructions_Label;
        private System.Windows.Forms.TextBox servernameTextBox;
        private System.Windows.Forms.Label Text_Label;
        private System.Windows.Forms.Label ORLabel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button selectServerOKButton;
        private System.Windows.Forms.TextBox IPBox1;
        private System.Windows.Forms.Label P1;
        private System.Windows.Forms.TextBox IPBox2;
        private System.Windows.Forms.Label P2;
        private System.Windows.Forms.TextBox IPBox4;
        private System.Windows.Forms.Label P3;
        private System.Windows.Forms.TextBox IPBox3;

        public setServerForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Resets the boxes to the all-"0" state that means "no address". The main form calls this
        /// before each ShowDialog, so values from an earlier visit are not kept.
        /// </summary>
        public void clearData()
        {
            IPBox1.Text = "0";
            IPBox2.Text = "0";
            IPBox3.Text = "0";
            IPBox4.Text = "0";
            servernameTextBox.Text = "";
        }

        private void selectServerOKButton_Click(object sender, System.EventArgs e)
        {
            if(Validate_Text())
            {
                  
                // The address is built from the numbers that Validate_Text accepted, so a box such
                // as "010", "+0" or " 7" is read as the decimal number it holds.
                byte[] octets = { byte.Parse(IPBox1.Text), byte.Parse(IPBox2.Text), byte.Parse(IPBox3.Text), byte.Parse(IPBox4.Text) };
                if (octets[0] != 0 || octets[1] != 0 || octets[2] != 0 || octets[3] != 0)
                {
                    Installer.setIPAddress(new IPAddress(octets));
                }
                else
                {
                    // A null address tells the main form to show the server name, or to fall back
                    // to reading the saved server file.
                    Installer.setIPAddress(null);
                }

                if (!servernameTextBox.Text.Equals(""))
                {
                    Installer.setServerName(servernameTextBox.Text);
                }
                else
                {
                    // An empty name means no name was given. The main form shows the IP address
                    // ahead of the name when both are set.
                    Installer.setServerName("");
                }

                // The dialog closes only after validation passes. On a bad octet it stays open,
                // with the bad box reset.
                this.Close();
            }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(setServerForm));
            this.Instructions_Label = new System.Windows.Forms.Label();
            this.servernameTextBox = new System.Windows.Forms.TextBox();
            this.Text_Label = new System.Windows.Forms.Label();
            this.ORLabel = new System.Windows.Forms.Label();
            this.selectServerOKButton = new System.Windows.Forms.Button();
            this.IPBox1 = new System.Windows.Forms.TextBox();
            this.P1 = new System.Windows.Forms.Label();
            this.IPBox2 = new System.Windows.Forms.TextBox();
            this.P2 = new System.Windows.Forms.Label();
            this.IPBox4 = new System.Windows.Forms.TextBox();
            this.P3 = new System.Windows.Forms.Label();
            this.IPBox3 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // Instructions_Label
            // 
            this.Instructions_Label.AutoSize = true;
            this.Instructions_Label.Location = new System.Drawing.Point(12, 22);
            this.Instructions_Label.Name = "Instructions_Label";
            this.Instructions_Label.Size = new System.Drawing.Size(352, 91);
            this.Instructions_Label.TabIndex = 0;
            this.Instructions_Label.Text = resources.GetString("Instructions_Label.Text");
            // 
            // servernameTextBox
            // 
            this.servernameTextBox.Location = new System.Drawing.Point(14, 148);
            this.servernameTextBox.Name = "servernameTextBox";
            this.servernameTextBox.Size = new System.Drawing.Size(122, 20);
            this.servernameTextBox.TabIndex = 3;
            // 
            // Text_Label
            // 
            this.Text_Label.AutoSize = true;
            this.Text_Label.Location = new System.Drawing.Point(11, 129);
            this.Text_Label.Name = "Text_Label";
            this.Text_Label.Size = new System.Drawing.Size(237, 13);
            this.Text_Label.TabIndex = 4;
            this.Text_Label.Text = "Manual server selection by Name OR IP Address";
            // 
            // ORLabel
            // 
            this.ORLabel.AutoSize = true;
            this.ORLabel.Location = new System.Drawing.Point(162, 151);
            this.ORLabel.Name = "ORLabel";
            this.ORLabel.Size = new System.Drawing.Size(23, 13);
            this.ORLabel.TabIndex = 5;
            this.ORLabel.Text = "OR";
            // 
            // selectServerOKButton
            // 
            this.selectServerOKButton.Location = new System.Drawing.Point(277, 186);
            this.selectServerOKButton.Name = "selectServerOKButton";
            this.selectServerOKButton.Size = new System.Drawing.Size(75, 23);
            this.selectServerOKButton.TabIndex = 6;
            this.selectServerOKButton.Text = "OK";
            this.selectServerOKButton.UseVisualStyleBackColor = true;
            this.selectServerOKButton.Click += new System.EventHandler(this.selectServerOKButton_Click);
            // 
            // IPBox1
            // 
            this.IPBox1.BackColor = System.Drawing.SystemColors.Window;
            this.IPBox1.Location = new System.Drawing.Point(213, 148);
            this.IPBox1.Name = "IPBox1";
            this.IPBox1.Size = new System.Drawing.Size(28, 20);
            this.IPBox1.TabIndex = 7;
            this.IPBox1.Text = "0";

            // 
            // P1
            // 
            this.P1.AutoSize = true;
            this.P1.BackColor = System.Drawing.Color.Transparent;
            this.P1.Location = new System.Drawing.Point(241, 153);
            this.P1.Name = "P1";
            this.P1.Size = new System.Drawing.Size(10, 13);
            this.P1.TabIndex = 8;
            this.P1.Text = ".";
            // 
            // IPBox2
            // 
            this.IPBox2.BackColor = System.Drawing.SystemColors.Window;
            this.IPBox2.Location = new System.Drawing.Point(249, 148);
            this.IPBox2.Name = "IPBox2";
            this.IPBox2.Size = new System.Drawing.Size(28, 20);
            this.IPBox2.TabIndex = 9;
            this.IPBox2.Text = "0";

            // 
            // P2
            // 
            this.P2.AutoSize = true;
            this.P2.BackColor = System.Drawing.Color.Transparent;
            this.P2.Location = new System.Drawing.Point(277, 153);
            this.P2.Name = "P2";
            this.P2.Size = new System.Drawing.Size(10, 13);
            this.P2.TabIndex = 10;
            this.P2.Text = ".";
            // 
            // IPBox4
            // 
            this.IPBox4.BackColor = System.Drawing.SystemColors.Window;
            this.IPBox4.Location = new System.Drawing.Point(321, 148);
            this.IPBox4.Name = "IPBox4";
            this.IPBox4.Size = new System.Drawing.Size(28, 20);
            this.IPBox4.TabIndex = 13;
            this.IPBox4.Text = "0";

            // 
            // P3
            // 
            this.P3.AutoSize = true;
            this.P3.BackColor = System.Drawing.Color.Transparent;
            this.P3.Location = new System.Drawing.Point(313, 153);
            this.P3.Name = "P3";
            this.P3.Size = new System.Drawing.Size(10, 13);
            this.P3.TabIndex = 12;
            this.P3.Text = ".";
            // 
            // IPBox3
            // 
            this.IPBox3.BackColor = System.Drawing.SystemColors.Window;
            this.IPBox3.Location = new System.Drawing.Point(285, 148);
            this.IPBox3.Name = "IPBox3";
            this.IPBox3.Size = new System.Drawing.Size(28, 20);
            this.IPBox3.TabIndex = 11;
            this.IPBox3.Text = "0";

            // 
            // setServerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(364, 222);
            this.Controls.Add(this.IPBox4);
            this.Controls.Add(this.P3);
            this.Controls.Add(this.IPBox3);
            this.Controls.Add(this.P2);
            this.Controls.Add(this.IPBox2);
            this.Controls.Add(this.P1);
            this.Controls.Add(this.IPBox1);
            this.Controls.Add(this.selectServerOKButton);
            this.Controls.Add(this.ORLabel);
            this.Controls.Add(this.Text_Label);
            this.Controls.Add(this.servernameTextBox);
            this.Controls.Add(this.Instructions_Label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "setServerForm";
            this.ShowInTaskbar = false;
            this.Text = "Server Selection (Optional)";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Checks the boxes in order 1 to 4 and stops at the first bad one. That box is reset to
        /// "0" and an error is shown. An empty box fails to parse.
        /// </summary>
        private bool Validate_Text()
        {
            int val;

            //IP BOX 1
            if (Int32.TryParse(IPBox1.Text, out val))
            {
                if (val < 0 || val > 255)
                {
                    System.Windows.Forms.MessageBox.Show("IP address values must be between 0 and 255", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    IPBox1.Text = "0";
                    return false;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Unable to parse number for IP Address.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                IPBox1.Text = "0";
                return false;
            }

            //IP BOX 2
            if (Int32.TryParse(IPBox2.Text, out val))
            {
                if (val < 0 || val > 255)
                {
                    System.Windows.Forms.MessageBox.Show("IP address values must be between 0 and 255", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    IPBox2.Text = "0";
                    return false;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Unable to parse number for IP Address.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                IPBox2.Text = "0";
                return false;
            }

            //IP BOX 3
            if (Int32.TryParse(IPBox3.Text, out val))
            {
                if (val < 0 || val > 255)
                {
                    System.Windows.Forms.MessageBox.Show("IP address values must be between 0 and 255", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    IPBox3.Text = "0";
                    return false;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Unable to parse number for IP Address.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                IPBox3.Text = "0";
                return false;
            }

            //IP BOX 4
            if (Int32.TryParse(IPBox4.Text, out val))
            {
                if (val < 0 || val > 255)
                {
                    System.Windows.Forms.MessageBox.Show("IP address values must be between 0 and 255", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    IPBox4.Text = "0";
                    return false;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Unable to parse number for IP Address.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                IPBox4.Text = "0";
                return false;
            }

            return true;
        }
    }
}
