/*
 * Adds the EvveTix Options button's click behaviour, which opens the Options dialog; the ribbon's
 * load handler does nothing.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using System;
using System.Windows.Forms;
using Action = Microsoft.Office.Interop.Outlook.Action;

namespace ElveRo
{
    public partial class RibbonEvveTixOptions
    {
        private void RibbonEvveTixOptions_Load(object sender, RibbonUIEventArgs e)
        {
            
        }

        private void Options_Click(object sender, RibbonControlEventArgs e)
        {
            ElveRo.Options options = new Options();
            // ShowDialog blocks until the user closes the dialog.
            options.ShowDialog();

        }
    }
}
