/*
 * Version and update-time record; the version defaults to "0.0.0" and the update time stays null.
 */
namespace ExtensionInstallerLib
{
    public class BridgeInfo
    {
        public BridgeInfo()
        {
            this.version = "0.0.0";
        }
        public string updateTime { get; set; }
        public string version { get; set; }
    }
}
