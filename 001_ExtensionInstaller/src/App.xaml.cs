/*
 * Starts a WPF installer that must run as administrator, and relaunches itself elevated otherwise.
 * Parsed --name value arguments choose the store API address, the browser and the mode;
 * CheckUpdate mode prints a serialized result and exits. Otherwise startup loops through
 * CheckConfirm and HandleConfirm until the browser is no longer running or the user forces
 * installation or closes. InstallExtension then prints a result and shows MainWindow.
 */
using ExtensionInstallerLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace ExtensionInstaller
{
    /// <summary>
    /// Envelope serialized to the console: Mode names the operation, such as CheckUpdate or
    /// Install, and Data carries its result.
    /// </summary>
    public class ExecuteResult<T>
    {
        public string Mode { get; set; }
        public T Data { get; set; }
        public ExecuteResult(string mode, T data)
        {
            Mode = mode;
            Data = data;
        }
    }

    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private ConfirmWindow Confirm;
        private ExtensionInstallerLib.ExtensionInstaller Installer;
        private BrowserType Browser = BrowserType.Chrome;
        private string StoreApi;
        public App()
        {
            CheckAdministrator();
            var args = Environment.GetCommandLineArgs();

            var dict = new Dictionary<string, string>();

            // Only "--name value" pairs are kept. For "app --mode CheckUpdate --x --browser
            // chrome" this yields mode=CheckUpdate and browser=chrome, and "--x" is skipped
            // because the next token also starts with "--". A repeated name makes Dictionary.Add
            // throw.
            for (var i = 1; i + 1 < args.Length; i++)
            {
                var arg = args[i];
                var value = args[i + 1];
                if (arg.StartsWith("--", StringComparison.Ordinal) && !value.StartsWith("--", StringComparison.Ordinal))
                {
                    dict.Add(arg.Substring(2), value);
                    ++i;
                }
            }
            string browserArg = "chrome";
            // TryGetValue sets browserArg to null when the key is absent. Browser starts as Chrome
            // and the only branch also sets Chrome, so it ends up Chrome in every case.
            dict.TryGetValue("browser", out browserArg);
            if("chrome".Equals(browserArg))
            {
                Browser = BrowserType.Chrome;
            }

            dict.TryGetValue("storeApi", out StoreApi);

            if (StoreApi == null)
            {
                StoreApi = "https://api-store.example";
            }
            string mode = null;
            dict.TryGetValue("mode", out mode);

            Installer = new ExtensionInstallerLib.ExtensionInstaller(StoreApi, Browser);


            // CheckUpdate mode prints its result and exits before the confirm dialog or any window
            // is created.
            if (mode == "CheckUpdate")
            {
                var checkRes = Installer.CheckUpdate();
                Console.WriteLine(Installer.SerializeObject(new ExecuteResult<CheckUpdateResult>("CheckUpdate", checkRes)));
                Environment.Exit(0);
                return;
            }
            // autoClose is false, so ChangeStatus leaves the dialog open; HandleConfirm hides it
            // so it can be shown again on a retry.
            Confirm = new ConfirmWindow("安装提示", $"chrom正在运行，安装浏览器插件需要关闭chrome浏览器", "重试", "强制关闭", false);
            Confirm.onConfirm += HandleConfirm;
        }
        private void App_Startup(object sender, StartupEventArgs e)
        {
            CheckConfirm();
        }
        private void App_Exit(object sender, ExitEventArgs e)
        {

        }
        private void CheckConfirm()
        {
            var isBrowserRunning = Installer.CheckBrowserProcess();
            if (isBrowserRunning)
            {
                Confirm.Show();
            }
            else
            {
                InstallExtension();
            }
        }
        /// <summary>
        /// Ok (labelled retry) waits one second and re-runs the process check, which may show the
        /// dialog again. Cancel (labelled force close) goes straight to installation. Close shuts
        /// the application down.
        /// </summary>
        private void HandleConfirm(ConfirmStatus status)
        {
            Confirm.Hide();
            if (status == ConfirmStatus.Ok)
            {
                Thread.Sleep(1000);
                CheckConfirm();
            }
            else if (status == ConfirmStatus.Cancel)
            {
                InstallExtension();
            }
            else
            {
                Current.Shutdown();
            }
        }

        private void InstallExtension()
        {
            Installer.AutoInstall();
            Console.WriteLine(Installer.SerializeObject(new ExecuteResult<string>("Install","install success")));
            var mainWindow = new MainWindow();
            mainWindow.Show();
            Confirm.Close();
        }

        private void CheckAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            var isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            if (isAdmin == false)
            {
                var commandLines = Environment.GetCommandLineArgs();
                string args = "";
                for (int i = 1; i < commandLines.Length; ++i)
                {
                    // Each argument is quoted, so a value containing spaces stays one token in
                    // the relaunched process.
                    args += "\"" + commandLines[i] + "\" ";
                }
                var startInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().CodeBase);
                startInfo.Arguments = args;
                // UseShellExecute must be true for the runas verb to request elevation through the
                // UAC prompt.
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";
                try
                {
                    // Any failure to start the elevated copy, such as a declined UAC prompt, is
                    // ignored. This instance exits either way, so only an administrator process
                    // gets past the constructor.
                    Process.Start(startInfo);
                }
                catch (Exception) { }
                Environment.Exit(0);
            }
        }
    }
}
