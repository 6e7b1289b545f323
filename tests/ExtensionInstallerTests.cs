/*
 * xUnit tests of ExtensionInstaller run against a local StoreServer. Each test gets a fresh
 * temporary Root containing a store folder, served on a free loopback port, and an installed
 * folder that the installer works in; Dispose removes both. Publish fills the store with a
 * manifest and two zipped packages for one version. The tests then drive CheckUpdate and
 * AutoInstall and check status codes, versions, the backup, the fallback to the built-in package
 * and the closing of the browser.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using ExtensionInstallerLib;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class ExtensionInstallerTests : IDisposable
    {
        /// <summary>
        /// "N" formats the Guid as 32 hex digits without dashes, giving every test instance its own
        /// folder.
        /// </summary>
        private readonly string Root = Path.Combine(Path.GetTempPath(), "installer_tests_" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener Server;
        private readonly string StoreApi;

        public ExtensionInstallerTests()
        {
            // Gives TEMP the value of Path.GetTempPath, so code that reads the TEMP variable finds
            // a folder even where it is unset, as it may be on Unix.
            Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            Directory.CreateDirectory(Path.Combine(Root, "store"));
            int port = FreePort();
            Server = StoreServer.StoreServer.Start(Path.Combine(Root, "store"), port);
            StoreApi = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            // Closing the listener makes the serving thread's GetContext throw, which ends its
            // loop; the whole Root tree is then deleted.
            Server.Close();
            Directory.Delete(Root, true);
        }

        internal static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port, read back from
            // LocalEndpoint; stopping the listener leaves the port free for a StoreServer, or
            // unanswered in the test without a store.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Puts a manifest and both packages of the given version into the store's folder.
        /// </summary>
        internal static void Publish(string storeFolder, string version)
        {
            // One package folder per version sits beside the store under Root, for example
            // Root/package_2.0.0.
            string package = Path.Combine(storeFolder, "..", "package_" + version);
            Directory.CreateDirectory(package);
            // The version is written into the packed manifest, so the installed and backed-up
            // copies show which version they are.
            File.WriteAllText(Path.Combine(package, "manifest.json"), "{\"manifest_version\":3,\"version\":\"" + version + "\"}");
            foreach (var name in new[] { "meadow_rpa_extension", "meadow_extension_bridge" })
            {
                // File.Delete does nothing for a missing file, and ZipFile.CreateFromDirectory
                // throws if the zip already exists, so publishing again first removes the old zip.
                File.Delete(Path.Combine(storeFolder, name + ".zip"));
                ZipFile.CreateFromDirectory(package, Path.Combine(storeFolder, name + ".zip"));
            }
            // This is the manifest that CheckUpdate and AutoInstall download to read
            // extensionVersion.
            File.WriteAllText(Path.Combine(storeFolder, "manifest.json"), JsonConvert.SerializeObject(new AssemblyManifest { extensionVersion = version }));
        }

        /// <summary>
        /// Starts a copy of sleep under the given process name.
        /// </summary>
        internal static Process StartSleep(string folder, string name)
        {
            // The copy of sleep is named after the browser, so Process.GetProcessesByName finds it
            // under that name; an existing copy is reused.
            string program = Path.Combine(folder, name);
            if (!File.Exists(program))
            {
                File.Copy("/bin/sleep", program);
            }
            // Sleeps 60 seconds, which is long enough to outlast the test unless it is killed.
            return Process.Start(program, "60");
        }

        private ExtensionInstallerLib.ExtensionInstaller Installer(string storeApi)
        {
            // BrowserType.Chrome gives the process name "chrome"; 0 means AutoInstall does not
            // wait for killed processes to exit.
            return new ExtensionInstallerLib.ExtensionInstaller(storeApi, BrowserType.Chrome, 0, Path.Combine(Root, "installed"));
        }

        [Fact]
        public void NothingInstalledIsUnInstall()
        {
            Publish(Path.Combine(Root, "store"), "2.0.0");

            var result = Installer(StoreApi).CheckUpdate();

            Assert.Equal(UpdateStatusCode.isUnInstall, result.StatusCode);
            Assert.False(result.ErrorOccured);
            // With no config.json in the installed folder, no installed version is read.
            Assert.Null(result.InstallExtensionVersion);
            Assert.Equal("2.0.0", result.UpdateExtensionVersion);
            Assert.Equal(BrowserType.Chrome, result.BrowserType);
            Assert.Equal(StoreApi, result.StoreApi);
        }

        [Fact]
        public void AutoInstallThenCheckUpdateIsLatest()
        {
            Publish(Path.Combine(Root, "store"), "2.0.0");
            var installer = Installer(StoreApi);

            installer.AutoInstall();
            var result = installer.CheckUpdate();

            // The hashes saved at install match the store's hashes for both zips, so the check
            // reports IsLatest.
            Assert.Equal(UpdateStatusCode.IsLatest, result.StatusCode);
            Assert.Equal("2.0.0", result.InstallExtensionVersion);
            Assert.True(File.Exists(Path.Combine(Root, "installed", "meadow_rpa_extension", "manifest.json")));
            Assert.True(File.Exists(Path.Combine(Root, "installed", "meadow_extension_bridge", "manifest.json")));
        }

        [Fact]
        public void NewVersionIsFoundAndInstalledOverABackup()
        {
            Publish(Path.Combine(Root, "store"), "2.0.0");
            var installer = Installer(StoreApi);
            installer.AutoInstall();
            Publish(Path.Combine(Root, "store"), "2.1.0");

            var found = installer.CheckUpdate();
            installer.AutoInstall();
            var after = installer.CheckUpdate();

            Assert.Equal(UpdateStatusCode.FindNewVersion, found.StatusCode);
            Assert.Equal("2.0.0", found.InstallExtensionVersion);
            Assert.Equal("2.1.0", found.UpdateExtensionVersion);
            Assert.Equal(UpdateStatusCode.IsLatest, after.StatusCode);
            Assert.Equal("2.1.0", after.InstallExtensionVersion);
            // The test expects exactly one folder under installed_backup, holding the 2.0.0
            // install.
            string backup = Assert.Single(Directory.GetDirectories(Path.Combine(Root, "installed_backup")));
            Assert.Contains("2.0.0", File.ReadAllText(Path.Combine(backup, "config.json")));
            Assert.Contains("2.0.0", File.ReadAllText(Path.Combine(backup, "meadow_rpa_extension", "manifest.json")));
        }

        [Fact]
        public void WithNoStoreTheBuiltInPackageIsInstalled()
        {
            // Nothing listens on this port, so every store request fails.
            var installer = Installer("http://127.0.0.1:" + FreePort());

            var result = installer.CheckUpdate();
            installer.AutoInstall();

            // CheckUpdate catches the failure and reports it in ErrorOccured and Message instead
            // of throwing.
            Assert.True(result.ErrorOccured);
            Assert.False(string.IsNullOrEmpty(result.Message));
            // The built-in manifest resource names version 1.1.0, so config.json carries that
            // version.
            Assert.Contains("\"extensionVersion\":\"1.1.0\"", File.ReadAllText(Path.Combine(Root, "installed", "config.json")));
            Assert.True(File.Exists(Path.Combine(Root, "installed", "meadow_extension_bridge", "bridge.json")));
            // A store serving the built-in files answers that they are installed, so their hashes are right.
            string resources = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../004_ExtensionInstallerLib/src/Resources"));
            int port = FreePort();
            using (StoreServer.StoreServer.Start(resources, port))
            {
                // The new installer reuses Root/installed, so it reads the config and hash files
                // that the fallback install wrote.
                Assert.Equal(UpdateStatusCode.IsLatest, Installer("http://127.0.0.1:" + port).CheckUpdate().StatusCode);
            }
        }

        [Fact]
        public void RunningBrowserIsSeenAndClosedByAutoInstall()
        {
            Publish(Path.Combine(Root, "store"), "2.0.0");
            var installer = Installer(StoreApi);
            var browser = StartSleep(Root, "chrome");

            Assert.True(installer.CheckBrowserProcess());
            installer.AutoInstall();

            // WaitForExit(5000) is false if the process is still running after five seconds;
            // AutoInstall killed it but, with a wait of 0, did not wait itself.
            Assert.True(browser.WaitForExit(5000));
            Assert.False(installer.CheckBrowserProcess());
        }
    }
}
