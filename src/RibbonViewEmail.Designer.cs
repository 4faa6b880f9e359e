using Microsoft.Office.Tools.Ribbon;
using System.Drawing;

namespace ElveRo
{
    partial class RibbonViewEmail : RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public RibbonViewEmail()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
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
            this.tab1 = this.Factory.CreateRibbonTab();
            this.EvveTix = this.Factory.CreateRibbonGroup();
            this.buttonView = this.Factory.CreateRibbonButton();
            this.tab1.SuspendLayout();
            this.EvveTix.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab1
            // 
            this.tab1.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.tab1.ControlId.OfficeId = "TabReadMessage";
            this.tab1.Groups.Add(this.EvveTix);
            this.tab1.Label = "TabReadMessage";
            this.tab1.Name = "tab1";
            // 
            // EvveTix
            // 
            this.EvveTix.Items.Add(this.buttonView);
            this.EvveTix.Label = "EvveTix";
            this.EvveTix.Name = "EvveTix";
            this.EvveTix.Position = this.Factory.RibbonPosition.BeforeOfficeId("GroupRespond");
            // 
            // buttonView
            // 
            this.buttonView.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonView.Image = global::ElveRo.Properties.Resources.logo;
            this.buttonView.Label = " ";
            this.buttonView.Name = "buttonView";
            this.buttonView.ShowImage = true;
            this.buttonView.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonView_Click);
            // 
            // RibbonViewEmail
            // 
            this.Name = "RibbonViewEmail";
            this.RibbonType = "Microsoft.Outlook.Mail.Read";
            this.Tabs.Add(this.tab1);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.RibbonViewEmail_Load);
            this.tab1.ResumeLayout(false);
            this.tab1.PerformLayout();
            this.EvveTix.ResumeLayout(false);
            this.EvveTix.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tab1;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup EvveTix;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonView;
    }
}
