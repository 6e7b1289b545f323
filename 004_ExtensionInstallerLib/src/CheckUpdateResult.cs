/*
 * Mutable fields carrying one update check's outcome; none are initialized, so unset fields keep
 * type defaults.
 */
using ExtensionInstallerLib;

namespace ExtensionInstallerLib
{
    public class CheckUpdateResult
    {
        public string InstallExtensionVersion;
        public string UpdateExtensionVersion;
        public UpdateStatusCode StatusCode;
        public string Message;
        public BrowserType BrowserType;
        public string StoreApi;
        public bool ErrorOccured;
    }
}
