/*
 * SHOWS A FIXED DIALOG FOR THE SENDER ADDRESS, PASSWORD AND SMTP HOST, AND ON SAVE WRITES THEM AS
 * ONE LINE OF A TEXT FILE IN THE FOLDER HELD BY frmlogin.gsInitPath. THE SAVE HANDLER CHECKS THE
 * FIELDS, SHIFTS EACH CHARACTER, JOINS THE FIELDS, WRITES THE LINE AND THEN CLOSES THE FORM. ON AN
 * IO ERROR IT SHOWS THE ERROR AND THE FORM STAYS OPEN.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BulkMailingSystem
{
    public class Email_Setting : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblEmailID;
        private System.Windows.Forms.TextBox txtEmailID;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblSmtpHost;
        private System.Windows.Forms.TextBox txtSmtpHost;
        private System.Windows.Forms.Button btnSave;

        //inEmailID: -1 FOR NEW SETTINGS
        public Email_Setting(int inEmailID)
        {
            InitializeComponent();
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.lblEmailID = new System.Windows.Forms.Label();
            this.txtEmailID = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblSmtpHost = new System.Windows.Forms.Label();
            this.txtSmtpHost = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblEmailID
            // 
            this.lblEmailID.AutoSize = true;
            this.lblEmailID.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblEmailID.Location = new Point(12, 18);
            this.lblEmailID.Name = "lblEmailID";
            this.lblEmailID.Text = "E-mail Id";
            // 
            // txtEmailID
            // 
            this.txtEmailID.Location = new Point(110, 15);
            this.txtEmailID.Name = "txtEmailID";
            this.txtEmailID.Size = new Size(220, 20);
            this.txtEmailID.TabIndex = 0;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblPassword.Location = new Point(12, 50);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(110, 47);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(220, 20);
            this.txtPassword.TabIndex = 1;
            // 
            // lblSmtpHost
            // 
            this.lblSmtpHost.AutoSize = true;
            this.lblSmtpHost.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblSmtpHost.Location = new Point(12, 82);
            this.lblSmtpHost.Name = "lblSmtpHost";
            this.lblSmtpHost.Text = "SMTP Host";
            // 
            // txtSmtpHost
            // 
            this.txtSmtpHost.Location = new Point(110, 79);
            this.txtSmtpHost.Name = "txtSmtpHost";
            this.txtSmtpHost.Size = new Size(220, 20);
            this.txtSmtpHost.TabIndex = 2;
            // 
            // btnSave
            // 
            this.btnSave.Location = new Point(255, 112);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(75, 26);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // Email_Setting
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(345, 150);
            this.Controls.Add(this.lblEmailID);
            this.Controls.Add(this.txtEmailID);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblSmtpHost);
            this.Controls.Add(this.txtSmtpHost);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Email_Setting";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BMS-Email Settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion //InitializeComponent

        #region btnSave_Click
        //WRITES "EMAIL,PASSWORD,HOST", EACH CHARACTER SHIFTED BY +5, AS MailSendFunc OF frmCompose READS IT
        private void btnSave_Click(object sender, System.EventArgs e)
        {
            string[] lArrCredentialsInfo = new string[3] { txtEmailID.Text, txtPassword.Text, txtSmtpHost.Text };
            // ONLY A FIELD THAT IS EXACTLY EMPTY STOPS THE SAVE, AND THEN NOTHING IS WRITTEN AND
            // THE DIALOG STAYS OPEN.
            if (Array.IndexOf(lArrCredentialsInfo, "") >= 0)
            {
                MessageBox.Show("Please enter Email Id, Password and SMTP Host", "Email Settings");
                return;
            }
            // THE SHIFT RUNS BEFORE THE JOIN, SO THE SEPARATING COMMAS ARE WRITTEN UNSHIFTED. E.G.
            // "a@b" BECOMES "fEg".
            for (int n = 0; n < lArrCredentialsInfo.Length; n++)
            {
                char[] lArrCharData = lArrCredentialsInfo[n].ToCharArray();
                for (int c = 0; c < lArrCharData.Length; c++)
                {
                    lArrCharData[c] = (char)(lArrCharData[c] + 5);
                }
                lArrCredentialsInfo[n] = new string(lArrCharData);
            }
            try
            {
                // FileMode.Create REPLACES ANY EARLIER FILE, SO THE FILE HOLDS ONLY THE LAST SAVE.
                FileStream lObjFS = new FileStream(frmlogin.gsInitPath + "\\BMSysEmailSettings.txt", FileMode.Create, FileAccess.Write);
                StreamWriter lObjSW = new StreamWriter(lObjFS);
                lObjSW.WriteLine(string.Join(",", lArrCredentialsInfo));
                lObjSW.Close();
                lObjFS.Close();
            }
            catch (IOException lObjIoEx)
            {
                MessageBox.Show(lObjIoEx.ToString());
                return;
            }
            Close();
        }
        #endregion //btnSave_Click
    }
}
