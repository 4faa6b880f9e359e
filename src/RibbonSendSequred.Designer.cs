namespace ElveRo
{
    partial class RibbonSendSequred : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public RibbonSendSequred()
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
            this.buttonSendSafely = this.Factory.CreateRibbonButton();
            this.tab1.SuspendLayout();
            this.EvveTix.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab1
            // 
            this.tab1.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.tab1.ControlId.OfficeId = "TabNewMailMessage";
            this.tab1.Groups.Add(this.EvveTix);
            this.tab1.Label = "TabNewMailMessage";
            this.tab1.Name = "tab1";
            // 
            // EvveTix
            // 
            this.EvveTix.Items.Add(this.buttonSendSafely);
            this.EvveTix.Label = "EvveTix";
            this.EvveTix.Name = "EvveTix";
            this.EvveTix.Position = this.Factory.RibbonPosition.BeforeOfficeId("GroupSend");
            // 
            // buttonSendSafely
            // 
            this.buttonSendSafely.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonSendSafely.Image = global::ElveRo.Properties.Resources.logo;
            this.buttonSendSafely.Label = "Send Securely";
            this.buttonSendSafely.Name = "buttonSendSafely";
            this.buttonSendSafely.ShowImage = true;
            this.buttonSendSafely.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonSendSafely_Click);
            // 
            // RibbonSendSequred
            // 
            this.Name = "RibbonSendSequred";
            this.RibbonType = "Microsoft.Outlook.Mail.Compose";
            this.Tabs.Add(this.tab1);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.RibbonSendSequred_Load);
            this.tab1.ResumeLayout(false);
            this.tab1.PerformLayout();
            this.EvveTix.ResumeLayout(false);
            this.EvveTix.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonGroup EvveTix;
        private Microsoft.Office.Tools.Ribbon.RibbonTab tab1;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSendSafely;
    }

    partial class ThisRibbonCollection
    {
        internal RibbonSendSequred RibbonSendSequred
        {
            get { return this.GetRibbon<RibbonSendSequred>(); }
        }
    }
}
