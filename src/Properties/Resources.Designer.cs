namespace ElveRo.Properties
{
    /// <summary>
    /// Strongly-typed access to Resources.resx; logo is a blank placeholder image.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("ElveRo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap logo
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("logo"))); }
        }
    }
}
