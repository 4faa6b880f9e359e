// Stand-in for the VSTO runtime (Microsoft.Office.Tools, .Ribbon, .Outlook) and Microsoft.Office.Core, not
// VSTO: the ribbon and add-in types that the add-in calls, plus PerformLoad and PerformClick, through
// which the stand-in Outlook program raises the events that Outlook would.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Ribbon and add-in classes are kept as plain lists and properties: layout calls do nothing,
    /// and every RibbonBase built goes into a static list that is never emptied.
    /// </summary>
    public enum RibbonControlSize { RibbonControlSizeRegular, RibbonControlSizeLarge }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public enum RibbonControlIdType { Custom, Office }

    public interface IRibbonExtension { }

    public class RibbonUIEventArgs : EventArgs { }

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { this.Control = control; }
        public RibbonControl Control { get; }
    }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
        public string OfficeId { get; set; }
    }

    public class RibbonPosition
    {
        public string OfficeId { get; set; }
        public RibbonPosition BeforeOfficeId(string officeId) { return new RibbonPosition { OfficeId = officeId }; }
    }

    public class RibbonComponent
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public class RibbonControl : RibbonComponent
    {
        /// <summary>The window (Inspector or Explorer) that the control was clicked in.</summary>
        public object Context { get; set; }
        public RibbonPosition Position { get; set; }
    }

    public class RibbonButton : RibbonControl
    {
        public Core.RibbonControlSize ControlSize { get; set; }
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public event RibbonControlEventHandler Click;

        public void PerformClick(object context)
        {
            this.Context = context;
            this.Click?.Invoke(this, new RibbonControlEventArgs(this));
        }
    }

    public class RibbonGroup : RibbonControl
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonTab : RibbonComponent
    {
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonOfficeMenu
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonFactory
    {
        public RibbonPosition RibbonPosition { get; } = new RibbonPosition();
        public RibbonButton CreateRibbonButton() { return new RibbonButton(); }
        public RibbonGroup CreateRibbonGroup() { return new RibbonGroup(); }
        public RibbonTab CreateRibbonTab() { return new RibbonTab(); }
    }

    public class RibbonBase : Component, IRibbonExtension
    {
        internal static readonly List<RibbonBase> Created = new List<RibbonBase>();

        public RibbonBase(RibbonFactory factory)
        {
            this.Factory = factory;
            Created.Add(this);
        }

        public RibbonFactory Factory { get; }
        /// <summary>The window (Inspector or Explorer) that the ribbon belongs to.</summary>
        public object Context { get; set; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public RibbonOfficeMenu OfficeMenu { get; } = new RibbonOfficeMenu();
        public event RibbonUIEventHandler Load;
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }

        /// <summary>Every button of the ribbon: the File menu's and the tabs'.</summary>
        public IEnumerable<RibbonButton> Buttons
        {
            get { return this.OfficeMenu.Items.Concat(this.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items)).OfType<RibbonButton>(); }
        }

        public void PerformLoad() { this.Load?.Invoke(this, new RibbonUIEventArgs()); }
    }

    public class RibbonCollectionBase
    {
        /// <summary>
        /// Unlike VSTO, whose collection for a window holds that window's ribbons, both calls
        /// ignore the window: GetRibbon gives the first ribbon of the type ever constructed, and
        /// each context collection is a new instance made through a non-public constructor.
        /// </summary>
        protected T GetRibbon<T>() where T : RibbonBase { return RibbonBase.Created.OfType<T>().FirstOrDefault(); }
        protected T GetRibbonContextCollection<T>(object context) where T : RibbonCollectionBase { return (T)Activator.CreateInstance(typeof(T), true); }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory
    {
        RibbonFactory GetRibbonFactory();
    }

    /// <summary>The factory that the host hands to the add-in.</summary>
    public class OutlookFactory : Factory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();
        public RibbonFactory GetRibbonFactory() { return this.ribbonFactory; }
    }

    public class OutlookAddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider) { }

        /// <summary>Handed in by the host.</summary>
        public Interop.Outlook.Application Application { get; set; }

        protected virtual IRibbonExtension[] CreateRibbonObjects() { return new IRibbonExtension[0]; }

        /// <summary>How the host asks the add-in for its ribbons.</summary>
        public IRibbonExtension[] RequestRibbons() { return this.CreateRibbonObjects(); }
    }
}
