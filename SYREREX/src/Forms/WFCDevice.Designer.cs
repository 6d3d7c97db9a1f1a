using System.Drawing;
using ZALDEDEX;
using ZALDEDEX.IO;
using ZALDEDEX.WinForms;

namespace SYREREX.Forms
{
    public partial class WFCDevice
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ZALDEDEX.WinForms.IOCVTextOnly dvcCtl;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dvcCtl = new ZALDEDEX.WinForms.IOCVTextOnly();
            this.SuspendLayout();
            // 
            // dvcCtl
            // 
            this.dvcCtl.Title = "";
            this.dvcCtl.Elements = 0;
            this.dvcCtl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dvcCtl.IOComponent = null;
            this.dvcCtl.Location = new System.Drawing.Point(0, 0);
            this.dvcCtl.Margin = new System.Windows.Forms.Padding(0);
            this.dvcCtl.Name = "dvcCtl";
            this.dvcCtl.Size = new System.Drawing.Size(209, 66);
            this.dvcCtl.TabIndex = 0;
            this.dvcCtl.TimerInterval = 100;
            this.dvcCtl.Title = "";
            // 
            // WFCDevice
            // 
            this.Controls.Add(this.dvcCtl);
            this.Name = "WFCDevice";
            this.Size = new System.Drawing.Size(209, 66);
            this.ResumeLayout(false);
        }
        #endregion Component Designer generated code
    }
}
