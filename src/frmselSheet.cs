/*
 * LETS THE USER PICK AN EXCEL WORKBOOK, ONE OF ITS SHEETS AND THE HEADER COLUMNS THAT HOLD EACH
 * RECIPIENT'S ADDRESS, SUBJECT, BODY, ATTACHMENTS, ZIP PASSWORD AND PASSWORD TYPE. LoadWorkbook
 * READS EVERY SHEET INTO MEMORY AS ROWS OF STRINGS, AND CHOOSING A SHEET FILLS THE PICKERS FROM
 * ITS FIRST ROW. FillData KEEPS THE ROWS THAT HAVE AN ADDRESS AND CUTS THE CHOSEN COLUMNS INTO
 * PER-RECIPIENT ARRAYS OF EQUAL LENGTH, WHICH THE GETTERS AT THE END RETURN. THE ZIP BUTTON RUNS
 * FillData ITSELF, SWAPS THE ATTACHMENT PATHS FOR ZIP NAMES AND KEEPS THE ZIPS, AND OK THEN DOES
 * NOT RUN FillData AGAIN.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ExcelDataReader;
using Ionic.Zip;

namespace BulkMailingSystem
{
    public class frmselSheet : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblFilePath;
        private System.Windows.Forms.TextBox txtFilePath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label lblSheet;
        private System.Windows.Forms.ComboBox cmbSheet;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.ComboBox cmbEmail;
        private System.Windows.Forms.Label lblSubject;
        private System.Windows.Forms.ComboBox cmbSubject;
        private System.Windows.Forms.Label lblBody;
        private System.Windows.Forms.ComboBox cmbBody;
        private System.Windows.Forms.Label lblAttachment;
        private System.Windows.Forms.ComboBox cmbAttachment;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.ComboBox cmbPassword;
        private System.Windows.Forms.Label lblPwdType;
        private System.Windows.Forms.ComboBox cmbPwdType;
        private System.Windows.Forms.Label lblMoreAtt;
        private System.Windows.Forms.CheckedListBox chkLstMoreAtt;
        private System.Windows.Forms.Button btnZip;
        private System.Windows.Forms.Button btnOK;

        private List<List<string[]>> mLstSheets = new List<List<string[]>>(); //ROWS OF EACH SHEET, FIRST ROW = HEADERS
        /// <summary>
        /// ROWS OF THE CHOSEN SHEET WITH A NON-BLANK ADDRESS, IN SHEET ORDER. INDEX r HERE IS INDEX
        /// r IN EVERY PER-RECIPIENT ARRAY.
        /// </summary>
        private List<string[]> mLstRecipientRows = new List<string[]>();
        private string gsBulkIDs = "";
        private string[] gArrAttachPth = new string[0];
        private string[] gArrBody = new string[0];
        private string[] gArrPwdType = new string[0];
        private string[] gArrSubject = new string[0];
        /// <summary>
        /// ONE ARRAY PER ATTACHMENT COLUMN: THE MAIN COLUMN FIRST WHEN IT IS CHOSEN, THEN EACH
        /// CHECKED COLUMN. AFTER A ZIP THESE ARRAYS HOLD ZIP NAMES, NOT PATHS.
        /// </summary>
        private List<string[]> mArrMoreAttCmbData = new List<string[]>();
        private MemoryStream[,] mObjZipFileMSArr;
        private bool mbZipBtnClk;

        public frmselSheet()
        {
            InitializeComponent();
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.lblFilePath = new System.Windows.Forms.Label();
            this.txtFilePath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblSheet = new System.Windows.Forms.Label();
            this.cmbSheet = new System.Windows.Forms.ComboBox();
            this.lblEmail = new System.Windows.Forms.Label();
            this.cmbEmail = new System.Windows.Forms.ComboBox();
            this.lblSubject = new System.Windows.Forms.Label();
            this.cmbSubject = new System.Windows.Forms.ComboBox();
            this.lblBody = new System.Windows.Forms.Label();
            this.cmbBody = new System.Windows.Forms.ComboBox();
            this.lblAttachment = new System.Windows.Forms.Label();
            this.cmbAttachment = new System.Windows.Forms.ComboBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.cmbPassword = new System.Windows.Forms.ComboBox();
            this.lblPwdType = new System.Windows.Forms.Label();
            this.cmbPwdType = new System.Windows.Forms.ComboBox();
            this.lblMoreAtt = new System.Windows.Forms.Label();
            this.chkLstMoreAtt = new System.Windows.Forms.CheckedListBox();
            this.btnZip = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblFilePath, txtFilePath, btnBrowse
            // 
            this.lblFilePath.AutoSize = true;
            this.lblFilePath.Location = new Point(12, 15);
            this.lblFilePath.Name = "lblFilePath";
            this.lblFilePath.Text = "Excel File";
            this.txtFilePath.Location = new Point(120, 12);
            this.txtFilePath.Name = "txtFilePath";
            this.txtFilePath.ReadOnly = true;
            this.txtFilePath.Size = new Size(220, 20);
            this.btnBrowse.Location = new Point(350, 10);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(75, 24);
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            // 
            // lblSheet, cmbSheet
            // 
            this.lblSheet.AutoSize = true;
            this.lblSheet.Location = new Point(12, 45);
            this.lblSheet.Name = "lblSheet";
            this.lblSheet.Text = "Sheet";
            this.cmbSheet.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSheet.Location = new Point(120, 42);
            this.cmbSheet.Name = "cmbSheet";
            this.cmbSheet.Size = new Size(220, 21);
            this.cmbSheet.SelectedIndexChanged += new EventHandler(this.cmbSheet_SelectedIndexChanged);
            // 
            // column labels and combos
            // 
            SetColumnCtl(this.lblEmail, "lblEmail", "E-mail", this.cmbEmail, "cmbEmail", 75);
            SetColumnCtl(this.lblSubject, "lblSubject", "Subject", this.cmbSubject, "cmbSubject", 105);
            SetColumnCtl(this.lblBody, "lblBody", "Body", this.cmbBody, "cmbBody", 135);
            SetColumnCtl(this.lblAttachment, "lblAttachment", "Attachment", this.cmbAttachment, "cmbAttachment", 165);
            SetColumnCtl(this.lblPassword, "lblPassword", "Password", this.cmbPassword, "cmbPassword", 195);
            SetColumnCtl(this.lblPwdType, "lblPwdType", "Password Type", this.cmbPwdType, "cmbPwdType", 225);
            // 
            // lblMoreAtt, chkLstMoreAtt
            // 
            this.lblMoreAtt.AutoSize = true;
            this.lblMoreAtt.Location = new Point(12, 258);
            this.lblMoreAtt.Name = "lblMoreAtt";
            this.lblMoreAtt.Text = "More Attachments";
            this.chkLstMoreAtt.CheckOnClick = true;
            this.chkLstMoreAtt.Location = new Point(120, 255);
            this.chkLstMoreAtt.Name = "chkLstMoreAtt";
            this.chkLstMoreAtt.Size = new Size(220, 64);
            // 
            // btnZip, btnOK
            // 
            this.btnZip.Location = new Point(269, 330);
            this.btnZip.Name = "btnZip";
            this.btnZip.Size = new Size(75, 26);
            this.btnZip.Text = "Zip";
            this.btnZip.Click += new EventHandler(this.btnZip_Click);
            this.btnOK.Location = new Point(350, 330);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 26);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // frmselSheet
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(440, 368);
            this.Controls.AddRange(new Control[] { this.lblFilePath, this.txtFilePath, this.btnBrowse, this.lblSheet, this.cmbSheet,
                this.lblMoreAtt, this.chkLstMoreAtt, this.btnZip, this.btnOK });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "frmselSheet";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BMS-Select Sheet";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// THE LABEL SITS 3 PIXELS BELOW ITS COMBO SO THE TEXTS LINE UP. BOTH CONTROLS ARE ADDED TO
        /// Controls HERE, WHICH IS WHY THE AddRange CALL LEAVES THEM OUT.
        /// </summary>
        private void SetColumnCtl(Label iLbl, string isLblName, string isText, ComboBox iCmb, string isCmbName, int inTop)
        {
            iLbl.AutoSize = true;
            iLbl.Location = new Point(12, inTop + 3);
            iLbl.Name = isLblName;
            iLbl.Text = isText;
            iCmb.DropDownStyle = ComboBoxStyle.DropDownList;
            iCmb.Location = new Point(120, inTop);
            iCmb.Name = isCmbName;
            iCmb.Size = new Size(220, 21);
            this.Controls.Add(iLbl);
            this.Controls.Add(iCmb);
        }
        #endregion //InitializeComponent

        #region Workbook
        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog fDialog = new OpenFileDialog();
            fDialog.Filter = "Excel Files|*.xls;*.xlsx";
            if (fDialog.ShowDialog() == DialogResult.OK)
            {
                LoadWorkbook(fDialog.FileName);
            }
        }

        private void LoadWorkbook(string isFilePath)
        {
            txtFilePath.Text = isFilePath;
            mLstSheets.Clear();
            cmbSheet.Items.Clear();
            using (FileStream lObjFS = File.Open(isFilePath, FileMode.Open, FileAccess.Read))
            using (IExcelDataReader lObjReader = ExcelReaderFactory.CreateReader(lObjFS))
            {
                // do...while READS THE FIRST SHEET BEFORE NextResult MOVES ON, SO mLstSheets[i]
                // AND cmbSheet ITEM i ARE THE SAME SHEET. Convert.ToString TURNS AN EMPTY CELL
                // INTO "", SO LATER CODE CAN TRIM CELLS WITHOUT NULL CHECKS.
                do
                {
                    List<string[]> llstRows = new List<string[]>();
                    while (lObjReader.Read())
                    {
                        string[] lArrRow = new string[lObjReader.FieldCount];
                        for (int c = 0; c < lArrRow.Length; c++)
                        {
                            lArrRow[c] = Convert.ToString(lObjReader.GetValue(c));
                        }
                        llstRows.Add(lArrRow);
                    }
                    mLstSheets.Add(llstRows);
                    cmbSheet.Items.Add(lObjReader.Name);
                }
                while (lObjReader.NextResult());
            }
        }

        /// <summary>
        /// FILLS THE PICKERS FROM THE SHEET'S FIRST ROW, OR LEAVES THEM WITH NO HEADERS FOR AN
        /// EMPTY SHEET. IN cmbEmail AND THE CHECKED LIST THE INDEX IS THE COLUMN. THE OTHER FIVE
        /// COMBOS START WITH A BLANK ITEM, SO THEIR COLUMN IS SelectedIndex - 1, AND THE BLANK ITEM
        /// GIVES -1, AN ALL-NULL ARRAY. E.G. WITH HEADERS Email,Subject, ITEM 2 OF cmbSubject IS
        /// COLUMN 1.
        /// </summary>
        private void cmbSheet_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            List<string[]> llstRows = mLstSheets[cmbSheet.SelectedIndex];
            string[] lArrHeaders = llstRows.Count > 0 ? llstRows[0] : new string[0];
            cmbEmail.Items.Clear();
            cmbEmail.Items.AddRange(lArrHeaders);
            chkLstMoreAtt.Items.Clear();
            chkLstMoreAtt.Items.AddRange(lArrHeaders);
            foreach (ComboBox lCmb in new ComboBox[] { cmbSubject, cmbBody, cmbAttachment, cmbPassword, cmbPwdType })
            {
                lCmb.Items.Clear();
                lCmb.Items.Add(""); //NOT CHOSEN
                lCmb.Items.AddRange(lArrHeaders);
            }
        }

        //PER RECIPIENT, THE CELLS OF COLUMN inCol; NULL ENTRIES FOR A COLUMN NOT CHOSEN (-1)
        private string[] GetColumnData(int inCol)
        {
            string[] lArrData = new string[mLstRecipientRows.Count];
            // THE ARRAY LENGTH ALWAYS EQUALS THE RECIPIENT COUNT, SO CALLERS CAN INDEX IT BY
            // RECIPIENT EVEN WHEN THE COLUMN IS NOT CHOSEN.
            for (int r = 0; inCol >= 0 && r < lArrData.Length; r++)
            {
                lArrData[r] = mLstRecipientRows[r][inCol];
            }
            return lArrData;
        }

        /// <summary>
        /// NEEDS A SHEET AND AN E-MAIL COLUMN TO BE CHOSEN. ROW 0, THE HEADER ROW, IS SKIPPED. A
        /// ROW WHOSE TRIMMED ADDRESS IS EMPTY IS LEFT OUT OF EVERY OUTPUT, SO ALL THE ARRAYS STAY
        /// ALIGNED. E.G. DATA ROWS WITH ADDRESSES x, "  " AND y GIVE TWO RECIPIENTS AND gsBulkIDs
        /// "x,y".
        /// </summary>
        private void FillData()
        {
            List<string[]> llstRows = mLstSheets[cmbSheet.SelectedIndex];
            int lnEmailCol = cmbEmail.SelectedIndex;
            List<string> llstEmailIDs = new List<string>();
            mLstRecipientRows.Clear();
            for (int r = 1; r < llstRows.Count; r++)
            {
                string lsEmailID = llstRows[r][lnEmailCol].Trim();
                if (!lsEmailID.Equals(""))
                {
                    mLstRecipientRows.Add(llstRows[r]);
                    llstEmailIDs.Add(lsEmailID);
                }
            }
            gsBulkIDs = string.Join(",", llstEmailIDs);
            gArrSubject = GetColumnData(cmbSubject.SelectedIndex - 1);
            gArrBody = GetColumnData(cmbBody.SelectedIndex - 1);
            gArrAttachPth = GetColumnData(cmbAttachment.SelectedIndex - 1);
            gArrPwdType = GetColumnData(cmbPwdType.SelectedIndex - 1);
            mArrMoreAttCmbData = new List<string[]>();
            // ENTRY 0 IS THE SAME ARRAY OBJECT AS gArrAttachPth. btnZip REPLACES THE LIST ENTRY,
            // NOT THAT ARRAY, SO gArrAttachPth KEEPS THE PATHS. CheckedIndices NEEDS NO -1 BECAUSE
            // THE LIST HAS NO BLANK ITEM. A CHECKED COLUMN THAT IS ALSO THE MAIN COLUMN APPEARS
            // TWICE.
            if (cmbAttachment.SelectedIndex > 0)
            {
                mArrMoreAttCmbData.Add(gArrAttachPth);
            }
            foreach (int lnCol in chkLstMoreAtt.CheckedIndices)
            {
                mArrMoreAttCmbData.Add(GetColumnData(lnCol));
            }
        }

        private bool ValidSelection()
        {
            // BOTH BUTTONS CHECK THIS BEFORE FillData, WHICH INDEXES THE SHEETS AND THE ROWS WITH
            // THESE VALUES. WHEN THE CHECK FAILS THE DIALOG STAYS OPEN.
            if (cmbSheet.SelectedIndex < 0 || cmbEmail.SelectedIndex < 0)
            {
                MessageBox.Show("Please select an Excel file, its sheet and its E-mail column", "Email-Id");
                return false;
            }
            return true;
        }
        #endregion //Workbook

        #region btnZip_Click
        //ZIPS EACH RECIPIENT'S ATTACHMENTS IN MEMORY WITH HIS PASSWORD; THE NAMES GET {0} FOR THE SEND TIME
        private void btnZip_Click(object sender, System.EventArgs e)
        {
            if (!ValidSelection())
            {
                return;
            }
            // SelectedIndex 0 IS THE BLANK ITEM AND -1 MEANS NO SELECTION, SO < 1 MEANS THE COLUMN
            // IS NOT CHOSEN.
            if (cmbAttachment.SelectedIndex < 1 || cmbPassword.SelectedIndex < 1)
            {
                MessageBox.Show("Please select the Attachment and Password columns", "Zip");
                return;
            }
            FillData();
            string[] lArrPassword = GetColumnData(cmbPassword.SelectedIndex - 1);
            // ROWS ARE ATTACHMENT COLUMNS AND COLUMNS ARE RECIPIENTS. E.G. THE MAIN ATTACHMENT
            // PLUS ONE CHECKED COLUMN, WITH TWO RECIPIENTS, GIVE 2 x 2 ZIPS OF ONE FILE EACH.
            mObjZipFileMSArr = new MemoryStream[mArrMoreAttCmbData.Count, lArrPassword.Length];
            for (int a = 0; a < mArrMoreAttCmbData.Count; a++)
            {
                string[] lArrZipName = new string[lArrPassword.Length];
                for (int r = 0; r < lArrPassword.Length; r++)
                {
                    using (ZipFile lObjZip = new ZipFile())
                    {
                        lObjZip.Password = lArrPassword[r];
                        lObjZip.AddFile(mArrMoreAttCmbData[a][r], "");
                        mObjZipFileMSArr[a, r] = new MemoryStream();
                        lObjZip.Save(mObjZipFileMSArr[a, r]);
                        // REWOUND SO THAT A LATER READER STARTS AT THE FIRST BYTE.
                        mObjZipFileMSArr[a, r].Position = 0;
                    }
                    // E.G. THE PATH dir\report.pdf GIVES "report_{0}.zip".
                    lArrZipName[r] = Path.GetFileNameWithoutExtension(mArrMoreAttCmbData[a][r]) + "_{0}.zip";
                }
                // THE PATHS ARE REPLACED ONLY AFTER THE WHOLE COLUMN IS ZIPPED, BECAUSE THE INNER
                // LOOP STILL READS THEM.
                mArrMoreAttCmbData[a] = lArrZipName;
            }
            mbZipBtnClk = true;
        }
        #endregion //btnZip_Click

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            if (!ValidSelection())
            {
                return;
            }
            // AFTER A ZIP, RUNNING FillData AGAIN WOULD PUT THE FILE PATHS BACK INTO
            // mArrMoreAttCmbData, AND THEY WOULD NO LONGER MATCH THE ZIPS. COLUMN CHANGES MADE
            // AFTER THE ZIP ARE THEREFORE NOT PICKED UP.
            if (!mbZipBtnClk)
            {
                FillData();
            }
            Close();
        }

        #region Send methods, read by frmCompose
        /// <summary>
        /// THESE GETTERS RETURN THE FIELDS THEMSELVES, NOT COPIES. BEFORE FillData THEY HOLD EMPTY
        /// VALUES, AND getZipFileMSArr RETURNS NULL UNTIL A ZIP.
        /// </summary>
        public string SendBulkIDMeth()
        {
            return gsBulkIDs;
        }

        public string[] sendSubjectMeth()
        {
            return gArrSubject;
        }

        public string[] SendBodyMeth()
        {
            return gArrBody;
        }

        public string[] SendAtchPthMeth()
        {
            return gArrAttachPth;
        }

        public string[] SendPwdTypMeth()
        {
            return gArrPwdType;
        }

        public List<string[]> SendMoreAttchData()
        {
            return mArrMoreAttCmbData;
        }

        public MemoryStream[,] getZipFileMSArr()
        {
            return mObjZipFileMSArr;
        }

        public bool getZipBtnClk()
        {
            return mbZipBtnClk;
        }
        #endregion //Send methods
    }
}
