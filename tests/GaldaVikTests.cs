/*
 * xUnit tests that run GaldaVik's Extensions, PictureInPicture, NativeSystem and WindowsUser
 * classes against the real machine: a local StoreServer, sleeping child processes, files under
 * /etc and keys under Registry.Users. Each test instance gets its own temp folder, Root. The
 * constructor creates it and sets APPDATA to it, so config files the tests write there are the
 * ones the code under test finds, and Dispose deletes it. Helpers on ExtensionInstallerTests
 * publish a store package, pick a free port and start sleeping processes under a chosen name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GaldaVik;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class GaldaVikTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each instance gets a folder name
        /// that no other run uses.
        /// </summary>
        private readonly string Root = Path.Combine(Path.GetTempPath(), "galdavik_tests_" + Guid.NewGuid().ToString("N"));

        public GaldaVikTests()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            // Lookups under APPDATA land inside Root, which is how the evretix-pip-config file
            // below is found.
            Environment.SetEnvironmentVariable("APPDATA", Root);
        }

        public void Dispose()
        {
            // A recursive delete also removes the store and config folders the tests made inside
            // Root.
            Directory.Delete(Root, true);
        }

        [Fact]
        public async Task HelloWorldAnswersWithTheInput()
        {
            Assert.Equal("hello wordyou", await new Extensions().HelloWorld("you"));
        }

        [Fact]
        public async Task CheckUpdateAnswersTheStoresCheckAsJson()
        {
            Directory.CreateDirectory(Path.Combine(Root, "store"));
            // The store folder holds version 3.0.0, which the update check must report back.
            ExtensionInstallerTests.Publish(Path.Combine(Root, "store"), "3.0.0");
            int port = ExtensionInstallerTests.FreePort();
            dynamic input = new ExpandoObject();
            input.storeApi = "http://127.0.0.1:" + port;
            input.browser = "chrome";

            string json;
            // The server is disposed when the using block ends, so CheckUpdate has to finish
            // inside it.
            using (StoreServer.StoreServer.Start(Path.Combine(Root, "store"), port))
            {
                json = (string)await new Extensions().CheckUpdate(input);
            }

            // The JSON is checked by substring, so these checks depend on the property names and
            // the compact formatting with no spaces.
            Assert.Contains("\"UpdateExtensionVersion\":\"3.0.0\"", json);
            Assert.Contains("\"ErrorOccured\":false", json);
            Assert.Contains("\"StoreApi\":\"http://127.0.0.1:" + port + "\"", json);
        }

        [Fact]
        public async Task CheckUpdateWithoutStoreApiReportsTheError()
        {
            dynamic input = new ExpandoObject();
            input.browser = "chrome";

            // The ExpandoObject has no storeApi member, yet the call returns JSON with the error
            // flag set instead of throwing.
            string json = (string)await new Extensions().CheckUpdate(input);

            Assert.Contains("\"StoreApi\":null", json);
            Assert.Contains("\"ErrorOccured\":true", json);
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("no_such_account_here", false)]
        [InlineData("*", true)]
        public async Task CheckUserStatusWantsAFirstUserWhoIsAnAccount(string userName, bool unlocked)
        {
            // With null the list is empty and the result is false. With "*" the current account
            // comes first, followed by root, and the result is true. With a name that is not an
            // account the result is false even though root follows, so only the first entry
            // decides.
            string users = userName == null ? "[]" : "[{\"username\":\"" + (userName == "*" ? Environment.UserName : userName) + "\"},{\"username\":\"root\"}]";
            Directory.CreateDirectory(Path.Combine(Root, "evretix-pip-config"));
            File.WriteAllText(Path.Combine(Root, "evretix-pip-config", "setting.default.json"), "{\"Users\":" + users + "}");

            Assert.Equal(unlocked, await new PictureInPicture().CheckUserStatus(new ExpandoObject()));
        }

        [Fact]
        public async Task KillByPidKillsThatProcessOnly()
        {
            var process = ExtensionInstallerTests.StartSleep(Root, "gv_pid");

            // int.MaxValue is used as a pid that should not exist, and the result is false rather
            // than an exception.
            Assert.Equal(false, await new NativeSystem().KillByPid(int.MaxValue));
            Assert.Equal(true, await new NativeSystem().KillByPid(process.Id));
            // Waiting at most five seconds confirms that the kill took effect.
            Assert.True(process.WaitForExit(5000));
        }

        [Fact]
        public async Task KillByNameCountsTheKilledProcesses()
        {
            var processes = new[] { ExtensionInstallerTests.StartSleep(Root, "gv_kill"), ExtensionInstallerTests.StartSleep(Root, "gv_kill") };

            // Both processes started under the same name are counted, giving 2.
            Assert.Equal(2, await new NativeSystem().KillByName("gv_kill"));
            Assert.All(processes, p => Assert.True(p.WaitForExit(5000)));
        }

        [Fact]
        public async Task CloseByNameEndsTheProcesses()
        {
            var process = ExtensionInstallerTests.StartSleep(Root, "gv_close");

            Assert.Equal(1, await new NativeSystem().CloseByName("gv_close"));
            Assert.True(process.WaitForExit(5000));
        }

        [Fact]
        public async Task GetProcessByNameListsPidAndName()
        {
            var process = ExtensionInstallerTests.StartSleep(Root, "gv_list");
            try
            {
                // Exactly one process must match the name, and the result is cast to
                // List<ProcessInfo>.
                var info = Assert.Single((List<ProcessInfo>)await new NativeSystem().GetProcessByName("gv_list"));
                Assert.Equal(process.Id, info.Pid);
                Assert.Equal("gv_list", info.name);
            }
            finally
            {
                // The kill is in a finally block so the sleeping process doesn't outlive a failed
                // assertion.
                process.Kill();
            }
        }

        [Fact]
        public async Task GetSystemInfoDescribesThisMachine()
        {
            var info = (SystemInfoResult)await new NativeSystem().GetSystemInfo(null);

            // "PRETTY_NAME=" is 12 characters long, so PRETTY_NAME="Some Linux" becomes Some Linux
            // after Substring(12) and trimming the quotes.
            string osName = File.ReadLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
            Assert.Equal(osName, info.SystemType);
            // The expected version goes through the same build mapping that
            // VersionFollowsTheBuildThresholds checks.
            Assert.Equal(new NativeSystem().GetVersionByBuild(Environment.OSVersion.Version.Build), info.SystemVersion);
            Assert.False(string.IsNullOrEmpty(info.Cpu));
            Assert.True(info.Memory > 0);
            var root = Assert.Single(info.Disks, d => d.Name == "/");
            // Used must equal Total minus Free to within 1e-9.
            Assert.True(root.Total > 0 && root.Free > 0 && Math.Abs(root.Total - root.Free - root.Used) < 1e-9);
        }

        [Fact]
        public void SysUserNamesAreThisMachinesAccounts()
        {
            var names = WindowsUser.GetSysUserNames();

            Assert.Contains(Environment.UserName, names);
            Assert.Equal(File.ReadLines("/etc/passwd").Count(l => l.Contains(":")), names.Count);
        }

        [Fact]
        public void SysUserInfoListsTheLoggedOnUserHives()
        {
            // A random suffix keeps these keys from clashing with real user hives.
            string sid = "S-1-5-21-" + Guid.NewGuid().ToString("N");
            Registry.Users.CreateSubKey(sid + @"\Volatile Environment").SetValue("USERNAME", "someone");
            // The _Classes key shares the SID prefix but must not be listed, and Assert.Single
            // with the StartsWith filter checks that.
            Registry.Users.CreateSubKey(sid + "_Classes");
            // A hive loaded without a logon session has no Volatile Environment and is skipped.
            Registry.Users.CreateSubKey(sid + "-1");
            try
            {
                var user = Assert.Single(WindowsUser.GetSysUserInfo(), u => u.SId.StartsWith(sid, StringComparison.OrdinalIgnoreCase));
                Assert.Equal(sid, user.SId, ignoreCase: true);
                Assert.Equal("someone", user.Username);
            }
            finally
            {
                // All three keys are removed even if an assertion fails.
                Registry.Users.DeleteSubKeyTree(sid);
                Registry.Users.DeleteSubKeyTree(sid + "_Classes");
                Registry.Users.DeleteSubKeyTree(sid + "-1");
            }
        }

        /// <summary>
        /// Each pair sits on both sides of a threshold: 22000 and up is win11, 10240–21999 win10,
        /// 9600–10239 win8.1, 9200–9599 win8, 7600–9199 win7, and anything below 7600 gets the last
        /// string.
        /// </summary>
        [Theory]
        [InlineData(22000, "win11")]
        [InlineData(21999, "win10")]
        [InlineData(10240, "win10")]
        [InlineData(10239, "win8.1")]
        [InlineData(9600, "win8.1")]
        [InlineData(9599, "win8")]
        [InlineData(9200, "win8")]
        [InlineData(9199, "win7")]
        [InlineData(7600, "win7")]
        [InlineData(7599, "win7 之前版本")]
        public void VersionFollowsTheBuildThresholds(int build, string version)
        {
            Assert.Equal(version, new NativeSystem().GetVersionByBuild(build));
        }

        /// <summary>
        /// 8589934592 is 2^33, and each unit step divides by 1024. Unit 1 gives 2^23 = 8388608, 2
        /// gives 8192, 3 gives 8, 4 gives 2^-7 = 0.0078125, and 0 leaves the byte count unchanged.
        /// </summary>
        [Theory]
        [InlineData(1, 8388608.0)]
        [InlineData(2, 8192.0)]
        [InlineData(3, 8.0)]
        [InlineData(4, 0.0078125)]
        [InlineData(0, 8589934592.0)]
        public void FileSizesAreInBinaryUnits(uint unit, double size)
        {
            Assert.Equal(size, NativeSystem.ToFileFormat(8589934592, (FileSizeUnit)unit));
        }
    }
}
