namespace ElveRo
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal RibbonViewEmail RibbonViewEmail
        {
            get
            {
                return this.GetRibbon<RibbonViewEmail>();
            }
        }
        
        internal RibbonEvveTixOptions RibbonEvveTixOptions
        {
            get
            {
                return this.GetRibbon<RibbonEvveTixOptions>();
            }
        }
        
        internal RibbonSendSequred Ribbon1
        {
            get
            {
                return this.GetRibbon<RibbonSendSequred>();
            }
        }
        
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }
        
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer);
            }
        }
    }
}
