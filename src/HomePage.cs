/*
 * STARTING WINDOW WITH ONE BUTTON. EACH CLICK OPENS A NEW frmCompose AND PASSES THIS FORM TO IT.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BulkMailingSystem
{
    public class HomePage : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button btnCompose;

        public HomePage()
        {
            InitializeComponent();
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.btnCompose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnCompose
            // 
            this.btnCompose.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnCompose.Location = new Point(90, 50);
            this.btnCompose.Name = "btnCompose";
            this.btnCompose.Size = new Size(120, 36);
            this.btnCompose.TabIndex = 0;
            this.btnCompose.Text = "Compose";
            this.btnCompose.Click += new EventHandler(this.btnCompose_Click);
            // 
            // HomePage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(300, 140);
            this.Controls.Add(this.btnCompose);
            this.Name = "HomePage";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BMS-Home";
            this.ResumeLayout(false);
        }
        #endregion //InitializeComponent

        private void btnCompose_Click(object sender, System.EventArgs e)
        {
            frmCompose lObjCompose = new frmCompose(this);
            // Show RETURNS AT ONCE, SO SEVERAL COMPOSE WINDOWS CAN BE OPEN TOGETHER.
            lObjCompose.Show();
        }
    }
}
