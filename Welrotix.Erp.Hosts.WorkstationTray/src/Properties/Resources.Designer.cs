using System.Drawing;

namespace Welrotix.Erp.Hosts.WorkstationTray.Properties
{
    /// <summary>
    /// The tray's icons, embedded from Properties/*.ico. The three icons are blank placeholders:
    /// the product's art is not part of this repository.
    /// </summary>
    internal static class Resources
    {
        internal static Icon Cloud_Icon => loadIcon("Cloud_Icon");

        internal static Icon Cloud_Icon_Online => loadIcon("Cloud_Icon_Online");

        internal static Icon Cloud_Icon_Offline => loadIcon("Cloud_Icon_Offline");

        private static Icon loadIcon(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(typeof(Resources).Namespace + "." + name + ".ico"))
            {
                return new Icon(stream);
            }
        }
    }
}
