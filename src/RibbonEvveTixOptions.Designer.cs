namespace ElveRo
{
    partial class RibbonEvveTixOptions : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public RibbonEvveTixOptions()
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
            
            this.Options = this.Factory.CreateRibbonButton();
            this.SuspendLayout();
            // 
            // Options
            // 
            this.Options.Image = global::ElveRo.Properties.Resources.logo;
            this.Options.Label = "EvveTix Options";
            this.Options.Name = "Options";
            this.Options.Position = this.Factory.RibbonPosition.BeforeOfficeId("SaveAttachments");
            this.Options.ShowImage = true;
            this.Options.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Options_Click);
            // 
            // RibbonEvveTixOptions
            // 
            this.Name = "RibbonEvveTixOptions";
            this.OfficeMenu.Items.Add(this.Options);
            this.RibbonType = "Microsoft.Outlook.Explorer";
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.RibbonEvveTixOptions_Load);
            this.ResumeLayout(false);

        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonButton Options;
    }
}
