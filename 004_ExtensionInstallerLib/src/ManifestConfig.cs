/*
 * Identifier, browser and version strings; only the version gets a default, "0.0.0", the others
 * start null.
 */
using Newtonsoft.Json;

namespace ExtensionInstallerLib
{
    public class ManifestConfig
    {
        public ManifestConfig()
        {
            this.extensionVersion = "0.0.0";
        }
        public string id { get; set; }
        public string browser { get; set; }
        public string extensionVersion { get; set; }
    }
}
