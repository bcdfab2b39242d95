using System.Drawing;

namespace CalsaLix.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The tray icon, a blank placeholder embedded in the program.
        /// </summary>
        internal static Icon CalsaLix
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("CalsaLix.Properties.CalsaLix.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
