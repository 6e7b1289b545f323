/*
 * Holds version, hash and update-time strings, with defaults set by the constructor.
 */
using Newtonsoft.Json;

namespace ExtensionInstallerLib
{
    public class AssemblyManifest
    {
        public AssemblyManifest()
        {
            // Hashes start as the text "null", not a null reference.
            this.bridgeHash = "null";
            this.extensionHash = "null";
            this.extensionVersion = "1.1.0";
        }
        public string updateTime { get; set; }
        public string extensionVersion { get; set; }
        public string bridgeHash { get; set; }
        public string extensionHash { get; set; }
    }
}
