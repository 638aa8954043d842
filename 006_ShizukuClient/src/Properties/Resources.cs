using System.IO;
using System.Reflection;

namespace ShizukuClient.Properties
{
    internal static class Resources
    {
        /// <summary>The LED font of the E2R2 viewer (DSEG7 Classic), embedded at build time.</summary>
        internal static byte[] digital_7
        {
            get
            {
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("digital_7.ttf"))
                using (MemoryStream m = new MemoryStream())
                {
                    s.CopyTo(m);
                    return m.ToArray();
                }
            }
        }
    }
}
