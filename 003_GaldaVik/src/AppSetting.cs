using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace GaldaVik
{
    interface IAPPSetting
    {
        void LoadSetting();
        void Save();
    }

    interface IUser
    {
        string host { get; set; }
        string username { get; set; }
        string password { get; set; }
    }
    public class User : IUser
    {
        public string host { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public User(string host, string username, string password)
        {
            this.host = host;
            this.username = username;
            this.password = password;
        }
    }
    public class SettingModel
    {
        public List<User> Users { get; set; }
        public string StoreApi { get; set; }

        public bool IgnoreKillProcessConfirm { get; set; }

        public int Port { get; set; }

        public bool EnableControl  { get; set; }


        public SettingModel()
        {
            Users = new List<User>();
            // Defaults apply when no setting file exists or it can't be read; a file missing some
            // members keeps these defaults for them.
            StoreApi = "http://192.168.1.9:31398";
            IgnoreKillProcessConfirm = false;
            Port = 35002;
            EnableControl = false;
        }
    }
    public class APPSetting 
    {
        public SettingModel Model;

        string UserConfigFolder;
        string ConfigFileName;

       

        public APPSetting()
        {
            ConfigFileName = "setting.default.json";

            // Settings live in a per-user folder under APPDATA, created on first load.
            UserConfigFolder = Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), "evretix-pip-config");
            LoadSetting();
        }

        public void LoadSetting()
        {
            if (!Directory.Exists(UserConfigFolder))
            {
                Directory.CreateDirectory(UserConfigFolder);
            }

            string configFile = Path.Combine(UserConfigFolder, ConfigFileName);

            if (File.Exists(configFile))
            {
                try
                {
                    string setting = File.ReadAllText(configFile);

                    // TypeNameHandling.None stops the JSON from choosing which .NET types get
                    // created. An empty file reads as null and gets the defaults.
                    Model = JsonConvert.DeserializeObject<SettingModel>(setting, new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.None
                    }) ?? new SettingModel();
                }
                catch (Exception e)
                {
                    // On a read or parse failure the defaults are used, as with no file.
                    Console.WriteLine(e);
                    Model = new SettingModel();
                }
            }
            else
            {

                // With no file, defaults are used in memory only; nothing is written to disk here.
                Model = new SettingModel();

            }
        }
    }
}
