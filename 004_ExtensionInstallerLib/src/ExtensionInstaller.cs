using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ExtensionInstallerLib
{
    /// <summary>
    /// Checks the browser extension and its bridge installed in a folder against the store, and
    /// installs them from the store, or from the package built into this library when the store
    /// can't be reached.
    /// </summary>
    public class ExtensionInstaller
    {
        private const string ManifestFileName = "manifest.json";
        private const string ConfigFileName = "config.json";
        private static readonly string[] PackageNames = { "meadow_rpa_extension", "meadow_extension_bridge" };

        private Store Store;
        private string StoreApi;
        private BrowserType Browser;
        private int ExitWaitMilliseconds;
        private string FolderPath;

        /// <param name="exitWaitMilliseconds">how long AutoInstall waits for each browser process it closed to exit; 0 does not wait</param>
        /// <param name="folderPath">the folder the extension is installed into; null is ~/meadow_extension</param>
        public ExtensionInstaller(string storeApi, BrowserType browser, int exitWaitMilliseconds = 0, string folderPath = null)
        {
            StoreApi = storeApi;
            Browser = browser;
            ExitWaitMilliseconds = exitWaitMilliseconds;
            FolderPath = folderPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "meadow_extension");
            Store = new Store(storeApi, FolderPath);
        }

        private string BrowserName
        {
            get { return Browser.ToString().ToLowerInvariant(); }
        }

        /// <summary>
        /// True while a process of the chosen browser runs.
        /// </summary>
        public bool CheckBrowserProcess()
        {
            return Process.GetProcessesByName(BrowserName).Length > 0;
        }

        public string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public CheckUpdateResult CheckUpdate()
        {
            var result = new CheckUpdateResult { BrowserType = Browser, StoreApi = StoreApi };
            var check = new CheckExtensionInstallResult();
            try
            {
                CheckExtensionInstall(check);
            }
            catch (Exception e)
            {
                Logger.Error("check update failed", e.Message);
                result.ErrorOccured = true;
                result.Message = e.Message;
            }
            result.InstallExtensionVersion = check.InstallVersion;
            result.UpdateExtensionVersion = check.UpdateVersion;
            if (!check.IsInstalled)
            {
                result.StatusCode = UpdateStatusCode.isUnInstall;
            }
            else
            {
                result.StatusCode = check.IsLatest ? UpdateStatusCode.IsLatest : UpdateStatusCode.FindNewVersion;
            }
            return result;
        }

        /// <summary>
        /// Fills check from the folder, then from the store; a package whose store hash differs from
        /// the one saved at install is not the latest.
        /// </summary>
        private void CheckExtensionInstall(CheckExtensionInstallResult check)
        {
            string configFile = Path.Combine(FolderPath, ConfigFileName);
            check.IsInstalled = File.Exists(configFile);
            if (check.IsInstalled)
            {
                check.InstallVersion = JsonConvert.DeserializeObject<ManifestConfig>(File.ReadAllText(configFile)).extensionVersion;
            }
            check.UpdateVersion = ReadManifest(Store.DownloadFile(ManifestFileName)).extensionVersion;
            check.IsLatest = PackageNames.All(name => Store.GetRemoteHash(name + ".zip") == Store.GetLocalHash(name + ".hash"));
        }

        /// <summary>
        /// Closes the browser, backs up what is installed and installs the store's packages, or the
        /// built-in ones when the store can't be reached.
        /// </summary>
        public void AutoInstall()
        {
            try
            {
                CloseBrowser();
                AssemblyManifest manifest;
                string[] zipFiles;
                string[] hashes;
                try
                {
                    manifest = ReadManifest(Store.DownloadFile(ManifestFileName));
                    zipFiles = PackageNames.Select(name => Store.DownloadFile(name + ".zip")).ToArray();
                    hashes = PackageNames.Select(name => Store.GetRemoteHash(name + ".zip")).ToArray();
                }
                catch (Exception e)
                {
                    Logger.Error("store unreachable, installing the built-in package", e.Message);
                    manifest = JsonConvert.DeserializeObject<AssemblyManifest>(Encoding.UTF8.GetString(Properties.Resources.manifest));
                    zipFiles = new[] { SaveBuiltInPackage(PackageNames[0], Properties.Resources.meadow_rpa_extension), SaveBuiltInPackage(PackageNames[1], Properties.Resources.meadow_extension_bridge) };
                    hashes = new[] { manifest.extensionHash, manifest.bridgeHash };
                }

                if (!Store.CheckFolderIsEmpty(FolderPath))
                {
                    Store.BackUp(FolderPath, FolderPath + "_backup");
                }
                for (int i = 0; i < PackageNames.Length; i++)
                {
                    Store.UnZipFile(zipFiles[i], PackageNames[i]);
                    Store.SaveHash(hashes[i], PackageNames[i] + ".hash");
                }
                var config = new ManifestConfig { browser = BrowserName, extensionVersion = manifest.extensionVersion };
                File.WriteAllText(Path.Combine(FolderPath, ConfigFileName), SerializeObject(config));
            }
            catch (Exception e)
            {
                Logger.Error("install failed", e.Message);
            }
        }

        private void CloseBrowser()
        {
            foreach (Process process in Process.GetProcessesByName(BrowserName))
            {
                try
                {
                    process.Kill();
                    if (ExitWaitMilliseconds > 0)
                    {
                        process.WaitForExit(ExitWaitMilliseconds);
                    }
                }
                catch (Exception e)
                {
                    // A child process may have exited with the one closed before it.
                    Logger.Error("close browser failed", e.Message);
                }
            }
        }

        private AssemblyManifest ReadManifest(string filePath)
        {
            return JsonConvert.DeserializeObject<AssemblyManifest>(File.ReadAllText(filePath));
        }

        private string SaveBuiltInPackage(string name, byte[] content)
        {
            Directory.CreateDirectory(Store.TempFileFolder);
            string filePath = Path.Combine(Store.TempFileFolder, name + ".zip");
            File.WriteAllBytes(filePath, content);
            return filePath;
        }
    }
}
