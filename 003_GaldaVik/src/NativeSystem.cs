/*
 * Collects a machine summary through WMI and the process API, and kills or closes processes by id
 * or name. GetSystemInfo calls the helpers one after another to fill a SystemInfoResult, turning
 * byte counts into GB with ToFileFormat. Several helpers trap their own failures and return a
 * fallback text, -1, false or a partial count instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Management;
using System.Diagnostics;

namespace GaldaVik
{
    enum FileSizeUnit : uint
    {
        KB = 1,
        MB = 2,
        GB = 3,
        TB = 4
    }
    class DiskInfo
    {
        public double Total;
        public double Used;
        public double Free;
        public string Name;
    }
    class SystemInfoResult
    {
        public string SystemVersion;
        public int SystemBuild;
        public string SystemType;
        public string Cpu;
        public double Memory;
        public List<DiskInfo> Disks;
    }

    class NativeSystem
    {
        
        /// <summary>
        /// Thresholds are checked newest first, so the first lower bound reached wins: build 19045
        /// fails the 22000 test and lands on win10, and anything under 7600 gets the final label.
        /// </summary>
        public string GetVersionByBuild(int build)
        {
            if(build >= 22000)
            {
                return "win11";

            }else if(build >= 10240){
                return "win10";
            }else if (build >= 9600)
            {
                return "win8.1";
            }
            else if (build >= 9200)
            {
                return "win8";
            }
            else if (build >= 7600)
            {
                return "win7";
            }
            return "win7 之前版本";
        }

        public string GetSystemType()
        {
            try
            {
                ManagementObjectSearcher computerWMIObjSearcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
                var os = computerWMIObjSearcher.Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
                return os != null ? os.ToString() : "Unknown";
            }
            catch (System.Exception e)
            {
                return "未知window 版本";
            }
        }

        /// <summary>
        /// Sums the Capacity bytes of every memory module, so two 8589934592-byte modules give
        /// 17179869184. Any exception, including one from a module with no Capacity, discards the
        /// partial sum and returns -1.
        /// </summary>
        public static long GetTotalPhysicalMemory()
        {
            long size = 0;
            try
            {
                var searcher = new ManagementClass("Win32_PhysicalMemory");
                foreach (ManagementObject ram in searcher.GetInstances())
                {
                    size += long.Parse(ram.Properties["Capacity"].Value.ToString());
                }
            }catch(System.Exception e)
            {
                size =  -1;
                Console.WriteLine(e.Message);
            }
            
            return size;
        }


        /// <summary>
        /// Divides by 1024 once per unit step, so 1073741824 bytes give 1024.0 as MB or 1.0 as GB;
        /// a value outside the enum returns the byte count unchanged.
        /// </summary>
        public static double ToFileFormat(long filesize, FileSizeUnit targetUnit = FileSizeUnit.MB)
        {
            double size = -1;
            switch (targetUnit)
            {
                case FileSizeUnit.KB:
                    size = filesize / 1024.0;
                    break;
                case FileSizeUnit.MB:
                    size = filesize / 1024.0 / 1024.0;
                    break;
                case FileSizeUnit.GB:
                    size = filesize / 1024.0 / 1024.0 / 1024.0;
                    break;
                case FileSizeUnit.TB:
                    size = filesize / 1024.0 / 1024.0 / 1024.0 / 1024.0;
                    break;
                default:
                    size = filesize;
                    break;
            }

            return size;
        }


        /// <summary>
        /// Names of all processors are joined with no separator, and WMI errors are not caught
        /// here.
        /// </summary>
        public string GetCpuName()
        {
            string cpuName = "";
            ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * from Win32_Processor");
            foreach (ManagementObject mo in mos.Get())
            {
                cpuName += mo["Name"].ToString();
            }
            mos.Dispose();
            return cpuName;
        }

        /// <summary>
        /// Size and FreeSpace go through Convert.ToInt64, which turns a missing value into 0, so
        /// such a drive stays listed with all sizes at 0; a drive whose name lookup or conversion
        /// throws is left out.
        /// </summary>
        public List<DiskInfo> GetDiskInfo()
        {
            ManagementClass diskClass = new ManagementClass("Win32_LogicalDisk");
            ManagementObjectCollection disks = diskClass.GetInstances();
            List<DiskInfo> diskInfos = new List<DiskInfo>();

            foreach (ManagementObject disk in disks)
            {
                try
                {
                    DiskInfo d = new DiskInfo();
                    d.Name = disk["Name"].ToString();

                    var size = Convert.ToInt64(disk["Size"]);

                    if(size > 0)
                    {
                        d.Total = ToFileFormat(size, FileSizeUnit.GB);
                        d.Free = ToFileFormat(Convert.ToInt64(disk["FreeSpace"]), FileSizeUnit.GB);
                        // Used is derived rather than read: Total 476.9 and Free 120.4 give Used
                        // 356.5.
                        d.Used = d.Total - d.Free;
                    }

                    diskInfos.Add(d);
                }
                catch (Exception e)
                {
                }
            }
            return diskInfos;
        }

        /// <summary>
        /// True means Kill returned without throwing, not that the process has exited; an unknown
        /// pid or input not convertible to int gives false.
        /// </summary>
        public async Task<object> KillByPid(dynamic input)
        {
            try
            {
                Process p = Process.GetProcessById((int)input);
                p.Kill();
                return true;
            }
            catch(Exception  e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns how many Kill calls succeeded; a process that can't be killed is skipped, and no
        /// match gives 0.
        /// </summary>
        public async Task<object> KillByName(dynamic processName)
        {
            Process[] ps = Process.GetProcessesByName((string)processName);
            int count = 0;
            
            foreach (Process p in ps)
            {
                try
                {
                    p.Kill();
                    count += 1;
                }
                catch (Exception e)
                {

                }
            }
            return count;
        }

        /// <summary>
        /// Each process first gets a close request for its main window; when that request can't be
        /// sent it is killed at once, and both paths add to the count.
        /// </summary>
        public async Task<object> CloseByName(dynamic processName)
        {
            Process[] ps = Process.GetProcessesByName((string)processName);
            int count = 0;
            List<Process > kills = new List<Process>();
            foreach (Process p in ps)
            {
                try
                {
                    if (p.CloseMainWindow() == false)
                    {
                        p.Kill();
                    }
                    else
                    {
                        // Close frees only this Process handle, and the list just records that
                        // some process may still be shutting down.
                        kills.Add(p);
                        p.Close();
                    }
                    count++;
                }
                catch (Exception e)
                {
                    // The first exception ends the call and is returned in place of the count.
                    return e;
                }
            }
            // After 1.5 s, KillByName forces down any process with the name still running; its
            // count is dropped, so the result covers only the first pass.
            if(kills.Count > 0)
            {
                await Task.Delay(1500);
                await KillByName(processName);

            }
            return count;
        }

        public async Task<object> GetProcessByName(dynamic processName)
        {
            Process[] ps = Process.GetProcessesByName((string)processName);
            List<ProcessInfo> list = new List<ProcessInfo>();
            foreach(Process p in ps)
            {
                ProcessInfo info = new ProcessInfo();
                info.Pid = p.Id;
                info.name = p.ProcessName;
                list.Add(info);
            }
            return list;
        }

        public async Task<object> GetSystemInfo(dynamic input)
        {
            SystemInfoResult info = new SystemInfoResult();

            int build = Environment.OSVersion.Version.Build;
            info.SystemVersion = GetVersionByBuild(build);
            info.SystemBuild = build;
            info.SystemType = GetSystemType();
            var totalMemory = GetTotalPhysicalMemory();
            // A failed memory query gives -1 bytes, about -9.3e-10 GB, so a negative Memory marks
            // failure rather than 0.
            info.Memory = ToFileFormat(totalMemory, FileSizeUnit.GB);
            info.Cpu = GetCpuName();
            info.Disks = GetDiskInfo();


            return info;
        }
    }
}
