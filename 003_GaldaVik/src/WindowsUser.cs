/*
 * Lists local Windows account names through the NetUserEnum call, and logged-on users through the
 * HKEY_USERS registry hive. IsExistUserName checks a name against the first list. GetSysUserInfo
 * reads the USERNAME of each loaded user hive that has a live session.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GaldaVik
{
    public static class WindowsUser
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO
        {
            public string Username;        //用户名
            public string SId;             //用户唯一Id
        }


        /// <summary>
        /// Its layout is a single wide-string pointer, which is the record size used to step
        /// through the enumeration buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_STRUCT
        {
            public string Username;
        }

        [DllImport("Netapi32.dll ", EntryPoint = "NetUserEnum")]
        private static extern int NetUserEnum([MarshalAs(UnmanagedType.LPWStr)] string servername, int level, int filter, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resume_handle);


        [DllImport("Netapi32.dll ", EntryPoint = "NetApiBufferFree")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// List.Contains compares ordinally, so a name that differs from the account only in case
        /// is reported as absent.
        /// </summary>
        public static bool IsExistUserName(string name)
        {
            var users = GetSysUserNames();
            return users.Contains(name);
        }

        public static List<string> GetSysUserNames()
        {
            List<string> userNames = new List<string>();
            int entriesread;
            int totalentries;
            int resume_handle;
            IntPtr bufptr;
            // All entries come back in one buffer; each is read as a USER_STRUCT and the pointer
            // moves by its marshalled size, so on 64-bit three entries are read at offsets 0, 8
            // and 16.
            NetUserEnum(null, 0, 2, out bufptr, -1, out entriesread, out totalentries, out resume_handle);
            if (entriesread > 0)
            {
                IntPtr iter = bufptr;
                for (int i = 0; i < entriesread; i++)
                {
                    USER_STRUCT info = (USER_STRUCT)Marshal.PtrToStructure(iter, typeof(USER_STRUCT));
                    Console.WriteLine(info);
                    iter = (IntPtr)((long)iter + Marshal.SizeOf(typeof(USER_STRUCT)));
                    userNames.Add(info.Username);
                }
                // Freed only after the loop, since PtrToStructure has by then copied every name
                // into a managed string.
                NetApiBufferFree(bufptr);
            }
            return userNames;
        }

        /// <summary>
        /// Gives one entry per qualifying hive, pairing the SID key name with USERNAME; Username is
        /// null if the session key has no such value.
        /// </summary>
        public static List<USER_INFO> GetSysUserInfo()
        {
            List<USER_INFO> lstUser = new List<USER_INFO>();
            Microsoft.Win32.RegistryKey usersKey = Microsoft.Win32.Registry.Users;
            string[] registAccounts = usersKey.GetSubKeyNames();
            foreach (var item in registAccounts)
            {
                // Keeps loaded user hives whose SID has the S-1-5-21- prefix and skips their
                // paired _Classes hives. Key names compare without case, as the registry's do.
                if (item.ToUpperInvariant().Contains("S-1-5-21-") && !item.ToUpperInvariant().Contains("_CLASSES"))
                {
                    // Volatile Environment exists only for a logged-on session, so a hive without
                    // it is skipped. Both keys are closed after use.
                    using (var userKey = usersKey.OpenSubKey(item))
                    using (var sessionKey = userKey?.OpenSubKey("Volatile Environment"))
                    {
                        if (sessionKey == null)
                        {
                            continue;
                        }
                        var username = (string)sessionKey.GetValue("USERNAME");
                        var localUser = new USER_INFO
                        {
                            Username = username,
                            SId = item
                        };

                        lstUser.Add(localUser);
                    }
                }
            }
            return lstUser;
        }



    }
}
