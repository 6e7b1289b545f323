/*
 * Maintains a local package folder fed from a remote file service. Downloaded files go to a temp
 * subfolder, zip packages are extracted under FolderPath, and backups copy a folder into a
 * timestamped subfolder. Every request URL is StoreApi followed by a fixed relative path and the
 * raw file name. For update checks, the SHA-256 returned by GetRemoteHash can be compared with the
 * text written by SaveHash and read by GetLocalHash. Their fallback values differ ("remote" and
 * "local"), so a failed lookup on either side reads as a mismatch.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using Newtonsoft.Json;

namespace ExtensionInstallerLib
{
    public class Store
    {
        public string DownloadUrl = "/file/v1/open/dl/center/download?fileName=";
        public string HashUrl = "/api/v1/open/dl/center/hash?fileName=";

        public string StoreApi;
        public string TempFileFolder;
        public string FolderPath;

        public Store(string storeApi, string folderPath)
        {
            this.FolderPath = folderPath;
            this.StoreApi = storeApi;
            // The TEMP environment variable must be set. If it is missing, Path.Combine throws on
            // the null value and construction fails.
            this.TempFileFolder = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "meadow_temp");
        }

        public string DownloadFile(string fileName)
        {

            // fileName is appended without URL encoding and is also used as the local file name.
            string urlPath = this.StoreApi + this.DownloadUrl + fileName;

            if (!Directory.Exists(TempFileFolder))
            {
                Directory.CreateDirectory(TempFileFolder);
            }

            string filePath = Path.Combine(TempFileFolder, fileName);

            WebClient client = new WebClient();
            // WebClient.DownloadFile overwrites any file with the same name in the temp folder.
            client.DownloadFile(urlPath, filePath);
            return filePath;
        }

        public bool CheckFolderIsEmpty(string path)
        {
            // A missing folder counts as empty.
            if (!Directory.Exists(path))
            {
                return true;
            }
            var files = Directory.GetFiles(path);
            var folders = Directory.GetDirectories(path);
            return files.Length == 0 && folders.Length == 0;
        }

        /// <summary>
        /// Files are removed first and subfolders recursively, and then the emptied directory
        /// itself is deleted. A missing directory is ignored.
        /// </summary>
        public void DeleteFolder(string dir)
        {
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFileSystemEntries(dir))
                {
                    if (File.Exists(file))
                        File.Delete(file);
                    else
                        DeleteFolder(file);
                }
                Directory.Delete(dir, true);
            }

        }

        /// <summary>
        /// The destination comes first. If the source is missing, the method returns without
        /// creating the target.
        /// </summary>
        public void CopyFolder(string target, string source)
        {

            if (!Directory.Exists(source))
            {
                return;
            }

            if (!Directory.Exists(target))
            {
                Directory.CreateDirectory(target);
            }

            var files = Directory.GetFiles(source);
            foreach (string file in files)
            {
                var fileName = Path.GetFileName(file);
                var targetFile = Path.Combine(target, fileName);

                // Copying without the overwrite flag throws if the target file already exists, so
                // merging into a populated folder fails.
                File.Copy(file, targetFile);
            }

            var dirs = Directory.GetDirectories(source);
            foreach (string dir in dirs)
            {
                // Splitting on both separators takes the last path segment as the subfolder name,
                // whichever slash the path uses.
                var pathParts = dir.Split('\\', '/');
                var dirName = pathParts[pathParts.Length - 1];

                var targetDir = Path.Combine(target, dirName);
                var sourceDir = Path.Combine(source, dirName);
                CopyFolder(targetDir, sourceDir);
            }

        }

        /// <summary>
        /// With the default empty folder, packageFolder is FolderPath itself, so the whole store is
        /// wiped before extraction, including any hash files saved there.
        /// </summary>
        public string UnZipFile(string filePath, string folder = "")
        {
            //update package
            string packageFolder = Path.Combine(FolderPath, folder);
            // Emptying the folder first ensures that no extracted entry collides with a file left
            // from an earlier package.
            DeleteFolder(packageFolder);
   
            if (!Directory.Exists(packageFolder))
            {
                Directory.CreateDirectory(packageFolder);
            }
            ZipFile.ExtractToDirectory(
                                        filePath,
                                        packageFolder
                                    );
            return packageFolder;
        }

        public string GetRemoteHash(string fileName)
        {
            string result = "remote";

            try
            {
                string urlPath = this.StoreApi + this.HashUrl + fileName;
                // This setting is process-wide, so it also applies to every later
                // ServicePointManager-based request in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // .NET 4.5 以上写法

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(urlPath);
                req.Method = "GET";

                using (WebResponse wr = req.GetResponse())
                {

                    // The response body must be JSON that maps to HashRes. Any network or parse
                    // failure is caught below and leaves the result as "remote".
                    var res = JsonConvert.DeserializeObject<HashRes>(new StreamReader(wr.GetResponseStream()).ReadToEnd());

                    result = res.sha256Code;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return result;
        }

        public string GetLocalHash(string fileName)
        {
            string result = "local";
            string hashFilePath = Path.Combine(this.FolderPath, fileName);
            if (File.Exists(hashFilePath))
            {
                // The file text is returned untrimmed, so it matches the remote hash only if
                // SaveHash wrote it exactly.
                result = File.ReadAllText(hashFilePath);
            }
            return result;
        }

        public void Delete()
        {
            this.DeleteFolder(this.FolderPath);
        }

        public void SaveHash(string hash, string fileName)
        {
            File.WriteAllText(Path.Combine(this.FolderPath, fileName), hash);
        }

        /// <summary>
        /// The folder name has one-second resolution. A second backup in the same second reuses the
        /// folder, and File.Copy then throws on the first existing file.
        /// </summary>
        public string BackUp(string backupPath, string targetPath)
        {
            var currentTime = DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss");
            string bakFolder = Path.Combine(targetPath, currentTime);
            CopyFolder(bakFolder, backupPath);
            return bakFolder;
        }

    }

}
