/*
 * Exposes two async calls: one returns a fixed greeting joined to its input, and the other runs an
 * installer update check against a store address and returns the serialized result.
 */
using System;
using System.Threading.Tasks;
using ExtensionInstallerLib;

namespace GaldaVik
{
    public class Extensions
    {
        public async Task<object> HelloWorld(string input)
        {
            return "hello word" + input;
        }

        public async Task<object> CheckUpdate(dynamic input)
        {
            string storeApi = null;
            string browser = "chrome";

            // A member that fails to read is ignored, which leaves storeApi null or browser at
            // chrome; every browser value maps to Chrome.
            try
            {
                storeApi = (string)input.storeApi;
                browser = (string)input.browser;
            }
            catch (Exception e)
            {
            }

            BrowserType browserType = BrowserType.Chrome;
            if (browser == "chrome")
            {
                browserType = BrowserType.Chrome;
            }

            ExtensionInstaller installer = new ExtensionInstaller(storeApi, browserType, 0, null);
            CheckUpdateResult updateResult = installer.CheckUpdate();
            
            return installer.SerializeObject(updateResult);
        }
    }
}
