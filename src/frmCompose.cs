using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO.Compression;
using Ionic.Zip;
using System.Security.Cryptography;

namespace BulkMailingSystem
{
    /// <summary>
    /// The arrays and lists filled by btnSelect_Click are parallel: the loop index in MailSendFunc
    /// picks the same recipient's entry from each of them, so their lengths and order must match
    /// the recipient list.
    /// </summary>
    public class frmCompose : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtDestEmailID;
        private System.Windows.Forms.TextBox txtSubject;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtBody;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.Button btnBrowse1;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtAttachment;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ProgressBar PrgBarStuCnt;
        private System.Windows.Forms.Label lblMailCount;
        private System.Windows.Forms.TextBox txtMailCount;
        private System.Windows.Forms.Label lblSuccess;
        private System.Windows.Forms.Label lblFail;
        private System.Windows.Forms.TextBox txtSuccess;
        private System.Windows.Forms.TextBox txtFail;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnEmailAuthentication;

        /// <summary>
        /// Attachment path for each recipient by index; an empty array means no per-recipient
        /// attachments.
        /// </summary>
        public string[] gArrAttachPth = new string[0];
        /// <summary>
        /// Body text for each recipient by index; in zip mode the matching gArrPwdType entry is
        /// appended to it.
        /// </summary>
        private string[] gArrBody = new string[0];
        private string[] gArrPwdType = new string[0];
        private string[] gArrSubject = new string[0];
        private frmlogin gObjLogin = new frmlogin();
        /// <summary>
        /// Used only for the first read of the settings file in MailSendFunc; replaced on each
        /// send.
        /// </summary>
        private FileStream mObjFS;
        private StreamReader mObjSR;
        /// <summary>
        /// Incremented once per loop pass and never reset in the code shown, so it keeps growing
        /// across repeated sends.
        /// </summary>
        private int Count;
        /// <summary>
        /// Indexed as [attachment position, recipient index]; entry [a1, i] supplies attachment a1
        /// for recipient i when mbZipBtnClk is true.
        /// </summary>
        private MemoryStream[,] mObjZipFileMSArr;
        /// <summary>
        /// When true, attachments come from mObjZipFileMSArr instead of file paths, and bodies get
        /// the password-type text appended.
        /// </summary>
        private bool mbZipBtnClk;
        /// <summary>
        /// Folder that holds BMSysEmailSettings.txt and both log files; the path of each file is
        /// built by appending "\\" and the file name.
        /// </summary>
        private string gsPath = "";

        private HomePage mObjMainPage;
        /// <summary>
        /// Each string array is one extra attachment column indexed by recipient; SetAttachment
        /// joins element [n][i] over all columns.
        /// </summary>
        private List<string[]> mArrMoreAttCmbData;

        /// <summary>
        /// The path must be captured here, because every file path used while sending is built from
        /// gsPath.
        /// </summary>
        public frmCompose(HomePage iObjMainPage)
        {
            InitializeComponent();
            gsPath = frmlogin.gsInitPath;
            this.mObjMainPage = iObjMainPage;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent
        /// <summary>
        /// Designer layout. It also wires the event handlers: btnBrowse1 goes to btnBrowse_Click,
        /// and the form's Load event goes to frmCompose_Load.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCompose));
            this.label1 = new System.Windows.Forms.Label();
            this.txtDestEmailID = new System.Windows.Forms.TextBox();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtBody = new System.Windows.Forms.TextBox();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnBrowse1 = new System.Windows.Forms.Button();
            this.btnSend = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.txtAttachment = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.PrgBarStuCnt = new System.Windows.Forms.ProgressBar();
            this.lblMailCount = new System.Windows.Forms.Label();
            this.txtMailCount = new System.Windows.Forms.TextBox();
            this.lblSuccess = new System.Windows.Forms.Label();
            this.lblFail = new System.Windows.Forms.Label();
            this.txtSuccess = new System.Windows.Forms.TextBox();
            this.txtFail = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnEmailAuthentication = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label1.Location = new Point(5, 20);
            this.label1.Name = "label1";
            this.label1.Size = new Size(23, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "To";
            // 
            // txtDestEmailID
            // 
            this.txtDestEmailID.BackColor = Color.White;
            this.txtDestEmailID.Location = new Point(94, 14);
            this.txtDestEmailID.MaxLength = 100;
            this.txtDestEmailID.Multiline = true;
            this.txtDestEmailID.Name = "txtDestEmailID";
            this.txtDestEmailID.ScrollBars = ScrollBars.Vertical;
            this.txtDestEmailID.Size = new Size(437, 64);
            this.txtDestEmailID.TabIndex = 3;
            // 
            // txtSubject
            // 
            this.txtSubject.BackColor = Color.White;
            this.txtSubject.Location = new Point(94, 116);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new Size(437, 20);
            this.txtSubject.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = Color.Transparent;
            this.label5.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label5.Location = new Point(6, 163);
            this.label5.Name = "label5";
            this.label5.Size = new Size(40, 16);
            this.label5.TabIndex = 8;
            this.label5.Text = "Body";
            // 
            // txtBody
            // 
            this.txtBody.BackColor = Color.White;
            this.txtBody.Location = new Point(94, 147);
            this.txtBody.Multiline = true;
            this.txtBody.Name = "txtBody";
            this.txtBody.ScrollBars = ScrollBars.Vertical;
            this.txtBody.Size = new Size(437, 114);
            this.txtBody.TabIndex = 8;
            this.txtBody.TextChanged += new EventHandler(this.txtBody_TextChanged);
            // 
            // btnSelect
            // 
            this.btnSelect.BackColor = Color.WhiteSmoke;
            this.btnSelect.BackgroundImage = (Image)resources.GetObject("btnSelect.BackgroundImage");
            this.btnSelect.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnSelect.Cursor = Cursors.Hand;
            this.btnSelect.FlatAppearance.BorderSize = 0;
            this.btnSelect.FlatStyle = FlatStyle.Flat;
            this.btnSelect.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnSelect.ForeColor = SystemColors.ControlText;
            this.btnSelect.Location = new Point(563, 25);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new Size(47, 30);
            this.btnSelect.TabIndex = 4;
            this.btnSelect.UseVisualStyleBackColor = false;
            this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
            this.btnSelect.MouseHover += new EventHandler(this.btnSelect_MouseHover);
            // 
            // btnBrowse1
            // 
            this.btnBrowse1.BackColor = Color.Transparent;
            this.btnBrowse1.BackgroundImage = (Image)resources.GetObject("btnBrowse1.BackgroundImage");
            this.btnBrowse1.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnBrowse1.Cursor = Cursors.Hand;
            this.btnBrowse1.FlatAppearance.BorderSize = 0;
            this.btnBrowse1.FlatStyle = FlatStyle.Flat;
            this.btnBrowse1.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnBrowse1.Location = new Point(560, 83);
            this.btnBrowse1.Name = "btnBrowse1";
            this.btnBrowse1.Size = new Size(47, 30);
            this.btnBrowse1.TabIndex = 6;
            this.btnBrowse1.UseVisualStyleBackColor = false;
            this.btnBrowse1.Click += new EventHandler(this.btnBrowse_Click);
            // 
            // btnSend
            // 
            this.btnSend.BackColor = Color.Transparent;
            this.btnSend.BackgroundImage = (Image)resources.GetObject("btnSend.BackgroundImage");
            this.btnSend.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnSend.Cursor = Cursors.Hand;
            this.btnSend.FlatAppearance.BorderSize = 0;
            this.btnSend.FlatStyle = FlatStyle.Flat;
            this.btnSend.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnSend.ForeColor = Color.White;
            this.btnSend.Location = new Point(387, 274);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new Size(74, 30);
            this.btnSend.TabIndex = 9;
            this.btnSend.UseVisualStyleBackColor = false;
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.Transparent;
            this.label3.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label3.Location = new Point(6, 87);
            this.label3.Name = "label3";
            this.label3.Size = new Size(79, 16);
            this.label3.TabIndex = 4;
            this.label3.Text = "Attachment";
            // 
            // txtAttachment
            // 
            this.txtAttachment.BackColor = Color.White;
            this.txtAttachment.Location = new Point(94, 87);
            this.txtAttachment.Name = "txtAttachment";
            this.txtAttachment.Size = new Size(437, 20);
            this.txtAttachment.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = Color.Transparent;
            this.label4.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label4.Location = new Point(5, 118);
            this.label4.Name = "label4";
            this.label4.Size = new Size(55, 16);
            this.label4.TabIndex = 6;
            this.label4.Text = "Subject";
            // 
            // PrgBarStuCnt
            // 
            this.PrgBarStuCnt.BackColor = Color.OldLace;
            this.PrgBarStuCnt.Location = new Point(162, 279);
            this.PrgBarStuCnt.Name = "PrgBarStuCnt";
            this.PrgBarStuCnt.Size = new Size(144, 16);
            this.PrgBarStuCnt.Step = 1;
            this.PrgBarStuCnt.TabIndex = 11;
            this.PrgBarStuCnt.Visible = false;
            // 
            // lblMailCount
            // 
            this.lblMailCount.AutoSize = true;
            this.lblMailCount.BackColor = Color.Transparent;
            this.lblMailCount.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblMailCount.ForeColor = Color.Black;
            this.lblMailCount.Location = new Point(563, 130);
            this.lblMailCount.Name = "lblMailCount";
            this.lblMailCount.Size = new Size(75, 16);
            this.lblMailCount.TabIndex = 12;
            this.lblMailCount.Text = "Mail Count";
            // 
            // txtMailCount
            // 
            this.txtMailCount.Font = new Font("Arial Black", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtMailCount.Location = new Point(566, 153);
            this.txtMailCount.Name = "txtMailCount";
            this.txtMailCount.Size = new Size(62, 23);
            this.txtMailCount.TabIndex = 13;
            // 
            // lblSuccess
            // 
            this.lblSuccess.AutoSize = true;
            this.lblSuccess.BackColor = Color.Transparent;
            this.lblSuccess.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblSuccess.ForeColor = Color.Black;
            this.lblSuccess.Location = new Point(566, 183);
            this.lblSuccess.Name = "lblSuccess";
            this.lblSuccess.Size = new Size(61, 16);
            this.lblSuccess.TabIndex = 14;
            this.lblSuccess.Text = "Success";
            // 
            // lblFail
            // 
            this.lblFail.AutoSize = true;
            this.lblFail.BackColor = Color.Transparent;
            this.lblFail.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblFail.ForeColor = Color.Black;
            this.lblFail.Location = new Point(566, 233);
            this.lblFail.Name = "lblFail";
            this.lblFail.Size = new Size(31, 16);
            this.lblFail.TabIndex = 15;
            this.lblFail.Text = "Fail";
            // 
            // txtSuccess
            // 
            this.txtSuccess.Font = new Font("Arial", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtSuccess.Location = new Point(567, 204);
            this.txtSuccess.Name = "txtSuccess";
            this.txtSuccess.Size = new Size(62, 20);
            this.txtSuccess.TabIndex = 16;
            // 
            // txtFail
            // 
            this.txtFail.Font = new Font("Arial", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtFail.Location = new Point(567, 252);
            this.txtFail.Name = "txtFail";
            this.txtFail.Size = new Size(62, 20);
            this.txtFail.TabIndex = 17;
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = Color.Transparent;
            this.btnCancel.BackgroundImage = (Image)resources.GetObject("btnCancel.BackgroundImage");
            this.btnCancel.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatStyle = FlatStyle.Flat;
            this.btnCancel.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnCancel.ForeColor = SystemColors.ControlText;
            this.btnCancel.Location = new Point(476, 274);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(74, 30);
            this.btnCancel.TabIndex = 18;
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnEmailAuthentication
            // 
            this.btnEmailAuthentication.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnEmailAuthentication.Location = new Point(11, 276);
            this.btnEmailAuthentication.Name = "btnEmailAuthentication";
            this.btnEmailAuthentication.Size = new Size(110, 26);
            this.btnEmailAuthentication.TabIndex = 20;
            this.btnEmailAuthentication.Text = "Email Settings";
            this.btnEmailAuthentication.Click += new EventHandler(this.btnEmailAuthentication_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = Color.Transparent;
            this.groupBox1.Controls.Add(this.txtBody);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.txtSubject);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.txtAttachment);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.txtDestEmailID);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new Point(11, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(541, 267);
            this.groupBox1.TabIndex = 19;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Compose";
            // 
            // frmCompose
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(641, 307);
            this.Controls.Add(this.txtFail);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.txtSuccess);
            this.Controls.Add(this.btnBrowse1);
            this.Controls.Add(this.lblFail);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblSuccess);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.txtMailCount);
            this.Controls.Add(this.lblMailCount);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.PrgBarStuCnt);
            this.Controls.Add(this.btnEmailAuthentication);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "frmCompose";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BMS-Compose Mail";
            this.Load += new EventHandler(this.frmCompose_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion //InitializeComponent

        /// <summary>
        /// Minimizes the main window that was passed to the constructor.
        /// </summary>
        private void frmCompose_Resize(object sender, EventArgs e)
        {
            mObjMainPage.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Appends the chosen file to the attachment box with a comma separator, so picking "a.pdf"
        /// and then "b.doc" gives "a.pdf,b.doc". A cancelled dialog leaves the box unchanged.
        /// </summary>
        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog fDialog = new OpenFileDialog();
            if (fDialog.ShowDialog() == DialogResult.OK)
            {
                if (!txtAttachment.Text.Equals(""))
                {
                    txtAttachment.Text = txtAttachment.Text + "," + fDialog.FileName;
                }
                else
                {
                    txtAttachment.Text = fDialog.FileName;
                }
            }
        }

        /// <summary>
        /// ShowDialog blocks until the selection form closes, so every getter below reads that
        /// form's final state. All of these fields are replaced together, so a second selection
        /// fully overrides the first.
        /// </summary>
        private void btnSelect_Click(object sender, System.EventArgs e)
        {
            frmselSheet lObjSelSheet = new frmselSheet();
            lObjSelSheet.ShowDialog();
            txtDestEmailID.Text = lObjSelSheet.SendBulkIDMeth();
            gArrAttachPth = lObjSelSheet.SendAtchPthMeth();
            gArrBody = lObjSelSheet.SendBodyMeth();
            gArrPwdType = lObjSelSheet.SendPwdTypMeth();
            gArrSubject = lObjSelSheet.sendSubjectMeth();
            mObjZipFileMSArr = lObjSelSheet.getZipFileMSArr();
            mbZipBtnClk = lObjSelSheet.getZipBtnClk();
            mArrMoreAttCmbData = lObjSelSheet.SendMoreAttchData();
        }

        /// <summary>
        /// Sending runs on a separate thread so the window keeps repainting. Start returns at once,
        /// so the cursor is set back to default almost immediately.
        /// </summary>
        private void btnSend_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            Thread thrMailSend = new Thread(new ThreadStart(MailSendFunc));
            thrMailSend.Start();

            Cursor.Current = Cursors.Default;
        }


        #region MailSendFunc
        /// <summary>
        /// Runs on the worker thread. Every text box read and write therefore goes through
        /// GetCtlText or a Set* helper; direct access would cross threads.
        /// </summary>
        private void MailSendFunc()
        {
            Cursor.Current = Cursors.WaitCursor;
            int lnFailCnt = 0; //TO DISPLAY NO OF MAILS FAILED TO SEND
            int lnSuccessCnt = 0; //TO DISPLAY NO OF MAILS SUCCESSFULLY SEND
            // An empty recipient box stops the send before any file is opened or any counter
            // changes.
            if (GetCtlText(txtDestEmailID).Equals(""))
            {
                MessageBox.Show("Please enter Destination Email Id", "Email-Id");
                return;
            }
            string strCredentialsInfo = "";
            try
            {
                // Only the first line of the settings file is used. If the read fails, the
                // exception text is shown and strCredentialsInfo stays "", which later makes the
                // From address fail.
                mObjFS = new FileStream(gsPath + "\\BMSysEmailSettings.txt", FileMode.Open, FileAccess.Read);
                mObjSR = new StreamReader(mObjFS);
                strCredentialsInfo = mObjSR.ReadLine();
                mObjSR.Close();
                mObjFS.Close();
            }
            catch (IOException e)
            {
                MessageBox.Show(e.ToString());
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            // Appending ",," guarantees at least three elements, so indexes 0 to 2 are always
            // valid: "" becomes ["","",""], and "a,b" becomes ["a","b","",""].
            string[] lArrCredentialsInfo = (strCredentialsInfo + ",,").Split(',');
            char[] lArrCharData01 = lArrCredentialsInfo[0].ToCharArray();
            char[] lArrCharData02 = lArrCredentialsInfo[1].ToCharArray();
            char[] lArrCharData03 = lArrCredentialsInfo[2].ToCharArray();
            // Each stored character is shifted down by 5 (for example 'f', code 102, becomes 'a',
            // code 97). Field 0 is then used as the sender address and user name, field 1 as the
            // password and field 2 as the SMTP host.
            for (int n = 0; n < lArrCharData01.Length; n++)
            {
                lArrCharData01[n] = (char)(lArrCharData01[n] - 5);
            }
            for (int n = 0; n < lArrCharData02.Length; n++)
            {
                lArrCharData02[n] = (char)(lArrCharData02[n] - 5);
            }
            for (int n = 0; n < lArrCharData03.Length; n++)
            {
                lArrCharData03[n] = (char)(lArrCharData03[n] - 5);
            }
            lArrCredentialsInfo[0] = new string(lArrCharData01);
            lArrCredentialsInfo[1] = new string(lArrCharData02);
            lArrCredentialsInfo[2] = new string(lArrCharData03);
            int lbFlgAttchValid = 0;
            int lbFlgBodyValid = 0;
            int lbFlgSubjValid = 0;
            // The success log is opened in append mode once and stays open for the whole loop. It
            // is closed only after the loop ends.
            FileStream fp = new FileStream(gsPath + "\\BMSysSuccessLog.txt", FileMode.Append, FileAccess.Write);
            StreamWriter wp = new StreamWriter(fp);
            wp.WriteLine("Started On:" + System.DateTime.Now.ToString());
            string lsMultiMailID = GetCtlText(txtDestEmailID);
            char[] trmArr = new char[1] { ',' };
            string[] lArrMultiMailID = lsMultiMailID.Split(trmArr);
            // One client is reused for every recipient; its host and credentials are reassigned
            // before each Send.
            SmtpClient lObjSmtpCli = new SmtpClient();
            int lnDataCnt = lArrMultiMailID.Length;
            // The progress bar runs from 0 to the recipient count in steps of 1, and advances once
            // at the top of each loop pass.
            SetMailCntAttr(lnDataCnt.ToString());
            SetProgressVisbProp(true);
            SetProgressMin(0);
            SetProgressMax(lArrMultiMailID.Length);
            SetProgressStep(1);
            if (gArrAttachPth.Length > 0)
            {
                lbFlgAttchValid = 1;
            }
            if (gArrBody.Length > 0)
            {
                lbFlgBodyValid = 1;
            }
            if (gArrSubject.Length > 0)
            {
                lbFlgSubjValid = 1;
            }
            try
            {
                FileStream lObjSettingsFS = new FileStream(gsPath + "\\BMSysEmailSettings.txt", FileMode.Open, FileAccess.Read);
                StreamReader lObjSettingsSR = new StreamReader(lObjSettingsFS);
                lObjSettingsSR.ReadLine().Split(trmArr);
                lObjSettingsSR.Close();
                lObjSettingsFS.Close();
            }
            catch (IOException e)
            {
                MessageBox.Show(e.ToString());
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            int i = 0;
            // Split always returns at least one element, and an empty box returned earlier, so
            // running the body before the first test is valid.
            do
            {
                // The bar advances before the attempt, so it reflects recipients attempted,
                // including failures.
                SetProgressPerfStep(true);
                Count = Count + 1;


                SetFrmRefresh(true);
                MailMessage mail = new MailMessage();
                if (lbFlgAttchValid == 1)
                {
                    mail.Subject = gArrSubject[i];
                }
                mail.BodyEncoding = Encoding.GetEncoding("Windows-1254");
                try
                {
                    // A missing or invalid sender stops the whole loop with break, not just this
                    // recipient. Cleanup and the final "All mails processed." message still run.
                    mail.From = new MailAddress(lArrCredentialsInfo[0]);
                }
                catch
                {
                    MessageBox.Show("You haven't created your e-mail settings");
                    break;
                }
                try
                {
                    // Each catch below counts a failure, advances i itself and uses continue. In a
                    // do-while, continue jumps to the condition, so the success log line and the
                    // i++ at the end of the loop are skipped.
                    mail.To.Add(new MailAddress(lArrMultiMailID[i]));
                }
                catch (ArgumentNullException lObjArgEx01)
                {
                    MessageBox.Show("You have entered incorrect email-id.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    try
                    {
                        lnFailCnt++;
                        SetFailCnt(lnFailCnt.ToString());
                        i++;
                        FileStream gfp = new FileStream(gsPath + "\\BMSysErrorLog.txt", FileMode.Append, FileAccess.Write);
                        StreamWriter gwp = new StreamWriter(gfp);
                        gwp.WriteLine("Null Exception " + lObjArgEx01.ToString());
                        gwp.WriteLine("Email Id  " + lArrMultiMailID[i] + " is faulty");
                        gwp.Close();
                        gfp.Close();
                    }
                    catch (IOException lObjIoEx)
                    {
                        MessageBox.Show(lObjIoEx.ToString());
                    }
                    continue;
                }
                catch (ArgumentException lObjArgEx02)
                {
                    MessageBox.Show("You have entered incorrect email-id.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    try
                    {
                        lnFailCnt++;
                        SetFailCnt(lnFailCnt.ToString());
                        i++;
                        FileStream gfp = new FileStream(gsPath + "\\BMSysErrorLog.txt", FileMode.Append, FileAccess.Write);
                        StreamWriter gwp = new StreamWriter(gfp);
                        gwp.WriteLine("Null Exception " + lObjArgEx02.ToString());
                        gwp.WriteLine("Email Id  " + lArrMultiMailID[i - 1] + " is faulty");
                        gwp.Close();
                        gfp.Close();
                    }
                    catch (IOException lObjIoEx)
                    {
                        MessageBox.Show(lObjIoEx.ToString());
                    }
                    continue;
                }
                catch (FormatException lObjFormExc)
                {
                    MessageBox.Show("You have entered incorrect email-id.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    try
                    {
                        lnFailCnt++;
                        SetFailCnt(lnFailCnt.ToString());
                        i++;
                        FileStream gfp = new FileStream(gsPath + "\\BMSysErrorLog.txt", FileMode.Append, FileAccess.Write);
                        StreamWriter gwp = new StreamWriter(gfp);
                        gwp.WriteLine("Null Exception " + lObjFormExc.ToString());
                        gwp.WriteLine("Email Id  " + lArrMultiMailID[i - 1] + " is faulty");
                        gwp.Close();
                        gfp.Close();
                    }
                    catch (IOException lObjIoEx)
                    {
                        MessageBox.Show(lObjIoEx.ToString());
                    }
                    continue;
                }
                catch (Exception)
                {
                    MessageBox.Show("You have entered incorrect email-id.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    try
                    {
                        lnFailCnt++;
                        SetFailCnt(lnFailCnt.ToString());
                        i++;
                        FileStream gfp = new FileStream(gsPath + "\\BMSysErrorLog.txt", FileMode.Append, FileAccess.Write);
                        StreamWriter gwp = new StreamWriter(gfp);
                        gwp.WriteLine("Emai lId  " + lArrMultiMailID[i - 1] + " is faulty");
                        gwp.Close();
                        gfp.Close();
                    }
                    catch (IOException lObjIoEx)
                    {
                        MessageBox.Show(lObjIoEx.ToString());
                    }
                    continue;
                }
                // SetAttachment rewrites the attachment box for this recipient. The box is read
                // back further down, so this call must come before that read.
                if (lbFlgAttchValid == 1 && gArrAttachPth[i]!= null)
                {
                    List<object> llstData = new List<object>();
                    llstData.Add(gArrAttachPth[i]);
                    llstData.Add(mArrMoreAttCmbData);
                    llstData.Add(i);
                    SetAttachment(llstData);
                }
                if (lbFlgSubjValid == 1 && gArrSubject[i] != null)
                {
                    SetSubject(gArrSubject[i]);
                }
                // The subject is taken from the box after SetSubject may have replaced it, so a
                // per-recipient subject wins. Without one, the typed subject is sent to everyone.
                mail.Subject = GetCtlText(txtSubject);
                // In zip mode the body sent is the body followed by the password-type text, for
                // example "See attached." + "PIN".
                if (lbFlgBodyValid == 1 && gArrBody[i] != null && mbZipBtnClk )
                {
                    SetBody(gArrBody[i] + gArrPwdType[i]);
                }
                else if (lbFlgBodyValid == 1 && gArrBody[i] != null)
                {
                    SetBody(gArrBody[i]);
                }

                // Any exception while attaching or sending marks only this recipient as failed,
                // and the loop moves on to the next one.
                try
                {
                    if (!GetCtlText(txtAttachment).Equals("") && mbZipBtnClk)
                    {
                        // The trailing comma that SetAttachment adds is trimmed first. Name a1 is
                        // then paired with stream [a1, i], so the name count must not exceed the
                        // array's first dimension.
                        string[] strAttachmentSplitLst = GetCtlText(txtAttachment).TrimEnd(',').Split(',');
                        for (int a1 =0; a1<strAttachmentSplitLst.Length; a1++)
                        {
                            // The name is used as a format string: "{0}" in it is replaced with
                            // the current time as yyyy-MMM-dd-HHmmss, and a name without
                            // placeholders is kept as is. Stray braces throw FormatException,
                            // which the general catch counts as a failure.
                            string attName = System.String.Format(strAttachmentSplitLst[a1], System.DateTime.Now.ToString("yyyy-MMM-dd-HHmmss"));
                            Attachment attFromZip = new Attachment(mObjZipFileMSArr[a1, i], attName);

                            mail.Attachments.Add(attFromZip);
                        }

                    }
                    else if (!GetCtlText(txtAttachment).Equals(""))
                    {
                        // These entries are not trimmed, so a trailing comma leaves an empty
                        // entry, which the check below skips.
                        string[] strAttachmentSplitLst = GetCtlText(txtAttachment).Split(',');
                        for (int a1=0; a1<strAttachmentSplitLst.Length; a1++)
                        {
                            if (!strAttachmentSplitLst[a1].Equals(""))
                            {
                                mail.Attachments.Add(new Attachment(strAttachmentSplitLst[a1]));
                            } 
                        }
                    }
                    // An empty body box leaves mail.Body unset rather than assigning "".
                    if (!GetCtlText(txtBody).Equals(""))
                    {
                        mail.Body = GetCtlText(txtBody);
                    }
                    // SSL is always on. The login uses the decoded sender address and password,
                    // and the host is field 2 from the settings line.
                    lObjSmtpCli.Host = lArrCredentialsInfo[2];
                    lObjSmtpCli.EnableSsl = true;
                    lObjSmtpCli.Credentials = new NetworkCredential(lArrCredentialsInfo[0], lArrCredentialsInfo[1]);
                    lObjSmtpCli.Send(mail);

                    // The success count rises only after Send returns without an exception.
                    lnSuccessCnt++;
                    SetSucessCnt(lnSuccessCnt.ToString());
                }
                catch (ArgumentNullException lObjArgNullEx)
                {
                    try
                    {
                        lnFailCnt++;
                        SetFailCnt(lnFailCnt.ToString());
                        i++;
                        FileStream gfp = new FileStream(gsPath + "\\BMSysErrorLog.txt", FileMode.Append, FileAccess.Write);
                        StreamWriter gwp = new StreamWriter(gfp);
                        gwp.WriteLine("Error is at  :" + lObjArgNullEx.ToString());
                        gwp.Close();
                        gfp.Close();
                    }
                    catch (IOException e)
                    {
                        MessageBox.Show(e.ToString());
                    }
                    continue;
                }
                catch (ArgumentOutOfRangeException lObjArgRangeEx)
                {
                    try
                    {
                        lnFailCnt++;
                        SetFailCnt(lnFailCnt.ToString());
                        i++;
                        FileStream gfp = new FileStream(gsPath + "\\BMSysErrorLog.txt", FileMode.Append, FileAccess.Write);
                        StreamWriter gwp = new StreamWriter(gfp);
                        gwp.WriteLine("Error is at  :" + lObjArgRangeEx.ToString());
                        gwp.Close();
                        gfp.Close();
                    }
                    catch (IOException e)
                    {
                        MessageBox.Show(e.ToString());
                    }
                    continue;
                }
                catch (InvalidOperationException lObjInvOpEx)
                {
                    try
                    {
                        lnFailCnt++;
                        SetFailCnt(lnFailCnt.ToString());
                        i++;
                        FileStream gfp = new FileStream(gsPath + "\\BMSysErrorLog.txt", FileMode.Append, FileAccess.Write);
                        StreamWriter gwp = new StreamWriter(gfp);
                        gwp.WriteLine("Error is at  :" + lObjInvOpEx.ToString());
                        gwp.Close();
                        gfp.Close();
                    }
                    catch (IOException e)
                    {
                        MessageBox.Show(e.ToString());
                    }
                    continue;
                }
                catch (SmtpException lObjSmtpEx)
                {
                    try
                    {
                        lnFailCnt++;
                        SetFailCnt(lnFailCnt.ToString());
                        i++;
                        FileStream gfp = new FileStream(gsPath + "\\BMSysErrorLog.txt", FileMode.Append, FileAccess.Write);
                        StreamWriter gwp = new StreamWriter(gfp);
                        gwp.WriteLine("Error is at  :" + lObjSmtpEx.ToString());
                        gwp.Close();
                        gfp.Close();
                    }
                    catch (IOException e)
                    {
                        MessageBox.Show(e.ToString());
                    }
                    continue;
                }
                catch (Exception lObjEx)
                {
                    try
                    {
                        lnFailCnt++;
                        SetFailCnt(lnFailCnt.ToString());
                        i++;
                        FileStream gfp = new FileStream(gsPath + "\\BMSysErrorLog.txt", FileMode.Append, FileAccess.Write);
                        StreamWriter gwp = new StreamWriter(gfp);
                        gwp.WriteLine("Error is at  :" + lObjEx.ToString());
                        gwp.Close();
                        gfp.Close();
                    }
                    catch (IOException e)
                    {
                        MessageBox.Show(e.ToString());
                    }

                    continue;
                }
                finally
                {
                    mail.Dispose();
                }
                // Reached only for a successful send, so the success log lists just the delivered
                // addresses.
                wp.WriteLine("Mail sent successfully at :" + System.DateTime.Now.ToString() + " to the E-Mail ID - " + lArrMultiMailID[i]);
                i++;
            }
            while (i < lArrMultiMailID.Length);
            // The argument is ignored; the bar value goes back to its minimum.
            SetProgressReset(false);
            wp.Dispose();
            fp.Dispose();
            wp.Close();
            fp.Close();
            SetProgressVisbProp(false);
            SetProgressMin(0);
            SetProgressMax(1);
            Cursor.Current = Cursors.Default;
            // Shown from the worker thread after the loop ends, whether it finished or stopped on
            // break.
            MessageBox.Show("All mails processed.", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        #endregion //MailSendFunc
        #region SetFailCnt

        /// <summary>
        /// Invoke blocks the worker until the UI thread has set the text, so the counters update in
        /// order. When called on the UI thread, the text is set directly.
        /// </summary>
        private void SetFailCnt(string isFailCnt)
        {
            if (txtFail.InvokeRequired)
            {
                txtFail.Invoke(new MethodInvoker(delegate { txtFail.Text = isFailCnt; }));
            }
            else
                txtFail.Text = isFailCnt;
        }

        #endregion //SetFailCnt

        #region SetSucessCnt

        private void SetSucessCnt(string isSuccessCnt)
        {
            if (txtSuccess.InvokeRequired)
            {
                txtSuccess.Invoke(new MethodInvoker(delegate { txtSuccess.Text = isSuccessCnt; }));
            }
            else
                txtSuccess.Text = isSuccessCnt;
        }

        #endregion //SetSucessCnt

        #region SetMailCntAttr
        private void SetMailCntAttr(string iStr)
        {
            if (txtMailCount.InvokeRequired)
            {
                txtMailCount.Invoke(new MethodInvoker(delegate { txtMailCount.Text = iStr; }));
            }
            else
                txtMailCount.Text = iStr;
        }
        #endregion //SetMailCntAttr

        #region SetProgressVisbProp

        /// <summary>
        /// Checks the form rather than the progress bar, which is equivalent because both were
        /// created on the same UI thread.
        /// </summary>
        private void SetProgressVisbProp(bool ibPrgsVisb)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { PrgBarStuCnt.Visible = ibPrgsVisb; }));
            }
            else
                PrgBarStuCnt.Visible = ibPrgsVisb;
        }
        #endregion //SetProgressVisbProp

        #region SetProgressMin

        /// <summary>
        /// Same marshalling pattern as SetFailCnt, applied to the bar minimum.
        /// </summary>
        private void SetProgressMin(int inPrgMin)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { PrgBarStuCnt.Minimum = inPrgMin; }));
            }
            else
                PrgBarStuCnt.Minimum = inPrgMin;
        }

        #endregion //SetProgressMin

        #region SetProgressMax

        /// <summary>
        /// When called, the current value must still fit in the new range; ProgressBar throws if
        /// Maximum drops below Value.
        /// </summary>
        private void SetProgressMax(int inPrgMax)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { PrgBarStuCnt.Maximum = inPrgMax; }));
            }
            else
                PrgBarStuCnt.Maximum = inPrgMax;
        }

        #endregion //SetProgressMax

        #region SetProgressStep

        private void SetProgressStep(int inPrgStep)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { PrgBarStuCnt.Step = inPrgStep; }));
            }
            else
                PrgBarStuCnt.Step = inPrgStep;
        }

        #endregion //SetProgressStep

        #region SetFrmRefresh

        /// <summary>
        /// The argument is ignored. A forced repaint lets the UI thread show the updated counters
        /// while sending.
        /// </summary>
        private void SetFrmRefresh(bool ibFrmRfrs)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { this.Refresh(); }));
            }
            else
                this.Refresh();
        }

        #endregion //SetFrmRefresh

        #region SetProgressReset

        /// <summary>
        /// The boolean argument plays no part in the result.
        /// </summary>
        private void SetProgressReset(bool ibPrgsReset)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { PrgBarStuCnt.Value = PrgBarStuCnt.Minimum; }));
            }
            else
                PrgBarStuCnt.Value = PrgBarStuCnt.Minimum;
        }
        #endregion //SetProgressReset

        #region SetProgressPerfStep

        /// <summary>
        /// Adds Step (1) to the bar value; PerformStep stops at Maximum rather than throwing.
        /// </summary>
        private void SetProgressPerfStep(bool ibPrgsPerpStep)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { PrgBarStuCnt.PerformStep(); }));
            }
            else
                PrgBarStuCnt.PerformStep();
        }

        #endregion //SetProgressPerfStep

        #region SetAttachment

        /// <summary>
        /// Expects a three-item list: the attachment path, the extra-attachment columns, and the
        /// recipient index as a boxed int. The column list and index are unpacked before
        /// marshalling, and the method then calls itself again on the UI thread.
        /// </summary>
        private void SetAttachment(List<object> iObjData)
        {
            List<String[]> llstTemp = (List<String[]>)iObjData[1];
            int lnIndex = (int)iObjData[2];
            int n;
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { SetAttachment(iObjData); }));
            }
            else
            {
                // With extra columns, the box becomes every column's entry for this recipient,
                // each followed by a comma. Two columns at index 1 give "x.pdf,y.pdf,".
                if (llstTemp.Count != 0)
                {
                    txtAttachment.Text = "";
                    for (n = 0; n < llstTemp.Count; n++)
                    {
                        txtAttachment.Text = txtAttachment.Text + llstTemp[n][lnIndex] + ",";
                    }
                }
                else
                {
                    // Without extra columns, only the single per-recipient path is used.
                    txtAttachment.Text = "";
                    txtAttachment.Text = gArrAttachPth[lnIndex];
                }
            }
        }

        #endregion //SetAttachment

        #region SetSubject

        private void SetSubject(string isSubject)
        {
            if (txtSubject.InvokeRequired)
            {
                txtSubject.Invoke(new MethodInvoker(delegate { txtSubject.Text = isSubject; }));
            }
            else
                txtSubject.Text = isSubject;
        }

        #endregion //SetSubject

        #region SetBody

        /// <summary>
        /// Writing the body box here is how a per-recipient body reaches mail.Body, which is read
        /// back from the box.
        /// </summary>
        private void SetBody(string isBody)
        {
            if (txtBody.InvokeRequired)
            {
                txtBody.Invoke(new MethodInvoker(delegate { txtBody.Text = isBody; }));
            }
            else
                txtBody.Text = isBody;
        }

        #endregion //SetBody

        #region GetCtlText

        /// <summary>
        /// Invoke returns the delegate's result as object, hence the cast. The worker waits until
        /// the UI thread has read the text.
        /// </summary>
        private string GetCtlText(TextBox iObjTxt)
        {
            if (iObjTxt.InvokeRequired)
            {
                return (string)iObjTxt.Invoke(new Func<string>(delegate { return iObjTxt.Text; }));
            }
            else
                return iObjTxt.Text;
        }

        #endregion //GetCtlText

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// Any change to BMSysEmailSettings.txt is picked up by the next send, because MailSendFunc
        /// reads the file again at the start of every send.
        /// </summary>
        private void btnEmailAuthentication_Click(object sender, System.EventArgs e)
        {
            int lnEmailID = -1;
            Email_Setting lObjEmailSetting = new Email_Setting(lnEmailID);
            lObjEmailSetting.ShowDialog();
        }

        private void txtBody_TextChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Disposes and closes only this form; a send thread that is already running is not stopped
        /// here.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            base.Dispose();
            Close();
        }

        /// <summary>
        /// ShowAlways keeps the tooltips working even when the form is not the active window.
        /// </summary>
        private void frmCompose_Load(object sender, System.EventArgs e)
        {
            ToolTip ToolTip = new ToolTip();

            ToolTip.ShowAlways = true;
            ToolTip.SetToolTip(this.btnSend, "Send");
            ToolTip.SetToolTip(this.btnCancel, "Cancel");
            ToolTip.SetToolTip(this.btnSelect, "Select an excel file from here that has bulk email data.");
            ToolTip.SetToolTip(this.btnBrowse1, "Select an attachment file for the current mail from here.");
        }

        private void btnSelect_MouseHover(object sender, EventArgs e)
        {
        }
    }
}
