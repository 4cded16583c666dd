namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.Properties
{
    /// <summary>
    /// A strongly-typed resource class for Properties/Resources.resx (flag tool images and texts).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("LANNOLOR.Chart.Map.ResultMapViewThinkgeo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap flag => (System.Drawing.Bitmap)ResourceManager.GetObject("flag");

        internal static string IdFlagNumber => ResourceManager.GetString("IdFlagNumber");

        internal static string CreateFlag => ResourceManager.GetString("CreateFlag");

        internal static string ReorderFlags => ResourceManager.GetString("ReorderFlags");

        internal static string RemoveFlag => ResourceManager.GetString("RemoveFlag");

        internal static string PathClear => ResourceManager.GetString("PathClear");

        internal static string PathFind => ResourceManager.GetString("PathFind");

        internal static string ForwardTrace => ResourceManager.GetString("ForwardTrace");

        internal static string BackwardTrace => ResourceManager.GetString("BackwardTrace");

        internal static string PathWriteFile => ResourceManager.GetString("PathWriteFile");

        internal static string PathLoadFile => ResourceManager.GetString("PathLoadFile");

        internal static string PathFileFilter => ResourceManager.GetString("PathFileFilter");
    }
}
