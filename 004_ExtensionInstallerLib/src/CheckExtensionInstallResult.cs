/*
 * Install check result; both flags default to true until code sets them false.
 */
using Newtonsoft.Json;

namespace ExtensionInstallerLib
{
    public class CheckExtensionInstallResult
    {
        public string InstallVersion;
        public string UpdateVersion;

        public bool IsInstalled = true;
        public bool IsLatest = true;
    }
}
