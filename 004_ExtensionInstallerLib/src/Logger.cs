/*
 * Appends timestamped lines to per-level log files in a subfolder under the user profile, and
 * rotates each file when it grows too large or too old. Error, Warning and Info format their
 * arguments through ProcessParams and pass the line to WriteLog, which runs ArchiveCurrentLog
 * before every append. The first line of each file is a header: two round-trip timestamps joined
 * by '@', giving the first-write time and the latest-write time. ArchiveCurrentLog reads this
 * header to decide on rotation and otherwise rewrites it in place, while MoveLog renames the file
 * and starts a fresh header. All state is static, so SetLogConfig affects every later call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace ExtensionInstallerLib
{
    public static class Logger
    {
        /// <summary>
        /// This is the fixed root folder. LogFolder adds _folder beneath it.
        /// </summary>
        private static string _baseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "minerva_rpa_log");
        private static string _folder = "default";
        private static uint _logSaveSecond = 30 * 24 * 3600;
        /// <summary>
        /// The field is private and never assigned in this class, so local time is used for headers
        /// and parsing.
        /// </summary>
        private static bool _useUTCTime = false;

        /// <summary>
        /// The value is in kilobytes, because ArchiveCurrentLog compares it with the file length
        /// divided by 1024, so 16 * 1024 means 16 MB.
        /// </summary>
        public static uint MaxLogFileSize = 16 * 1024;//16mb
        /// <summary>
        /// This is the maximum age of a log file, counted from the first timestamp in its header.
        /// </summary>
        public static uint ArchiveHours = 48;

        public static string LogFolder{
            get{
                return Path.Combine(_baseFolder, _folder);
            }
        }

        /// <summary>
        /// Only the subfolder under the root changes, and the next WriteLog creates it. The default
        /// of 720 hours is stored as 2,592,000 seconds.
        /// </summary>
        public static void SetLogConfig(string folder, uint maxLogSaveHours = 30*24){
            _folder = folder;
            _logSaveSecond = maxLogSaveHours * 3600;
        }

        public static void Error(params object[] errors){
            WriteLog("[eror]"+ProcessParams(errors), "error.log");
        }

        public static void Warning(params object[] warnings){
            WriteLog("[warning]"+ProcessParams(warnings), "warning.log");
        }

        public static void Info(params object[] infos){
            WriteLog("[info]"+ProcessParams(infos), "info.log");
        }

        /// <summary>
        /// The line starts with "[time]:" followed by each argument as JSON, separated by commas.
        /// For example, Info("a", 3) produces [info][time]:"a",3. String arguments keep their JSON
        /// quotes.
        /// </summary>
        public static string ProcessParams(object[] infos){
            string message = "["+GetTimeString()+"]:";
            int index = 0;
            foreach(object info in infos){
                try{
                    // If serialization throws, the argument's ToString() is used instead.
                    message += JsonConvert.SerializeObject(info);
                }catch(Exception ex){
                    message += info.ToString();
                }
                if(index != infos.Length - 1){
                    message += ",";
                }
                index++;
            }
            return message;
        }

        public static void WriteLog(string content,string fileName){
            if(!Directory.Exists(LogFolder)){
                Directory.CreateDirectory(LogFolder);
            }

            string filePath = Path.Combine(LogFolder, fileName);

            // This must run before the append. On a new file it writes the header that the content
            // then follows, and after a rotation the content goes into the fresh file.
            ArchiveCurrentLog(filePath);

            using(StreamWriter sw = new StreamWriter(filePath, true, Encoding.UTF8)){
                sw.WriteLine(content);
                sw.Flush();
            }
        }

        private static string GetTimeString(){
            DateTime curTime = DateTime.Now;
            if(_useUTCTime){
                curTime = DateTime.UtcNow;
            }
            
            return curTime.ToString("O",DateTimeFormatInfo.InvariantInfo);
        }
        
        /// <summary>
        /// If the text cannot be parsed, the current time is returned. A broken header therefore
        /// looks brand new and never triggers the age limit.
        /// </summary>
        private static DateTime StringToTime(string dateString){
            DateTime curTime = DateTime.Now;
            try{
                curTime = DateTime.Parse(dateString, System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }catch(Exception ex){

            }
            if(_useUTCTime){
                curTime = curTime.ToUniversalTime();
            }
            return curTime;
        }
        /// <summary>
        /// Reads one byte at a time until a '\n' byte or the end of the stream. It returns the
        /// number of bytes consumed, including the newline, so a 40-byte header line returns 41.
        /// </summary>
        private static long ReadRow(FileStream fs){
            long rowLength = 0;
            
            byte[] aByte = new byte[1];
            string temp;

            do
            {
                int x = fs.Read(aByte, 0, 1);

                if(x == 0){
                    break;
                }
                rowLength++;
                
                temp = System.Text.Encoding.UTF8.GetString(aByte);
                Console.Write(temp);
            } while (!"\n".Equals(temp));
            
            return rowLength;
        }
        private static void ArchiveCurrentLog(string filePath){
            // [dateString]@[dateString]

            DateTime curDate = DateTime.Now;//ignore content error

            DateTime excepTime = DateTime.Now;//ignore content error
            if(File.Exists(filePath)){
                string firstline = "";
                using(StreamReader sr = new StreamReader(filePath, Encoding.UTF8)){
                    firstline = sr.ReadLine();
                }
                // A header that does not split into exactly two parts leaves curDate at the
                // current time, so only the size check can rotate the file.
                string[] items = firstline.Split('@');
                if(items.Length == 2){
                    try{
                        curDate = StringToTime(items[0]);
                        excepTime = StringToTime(items[1]);
                    }catch(Exception ex){

                    }
                }
                FileInfo logFile = new FileInfo(filePath);
                // The integer division rounds down first. A file of 16,778,240 bytes gives 16385
                // KB, which exceeds 16384 and rotates, but 16,777,216 bytes gives 16384, which
                // does not.
                double fileSize = logFile.Length / 1024;
                TimeSpan timeSpan = DateTime.UtcNow.Subtract(curDate.ToUniversalTime());
                //if residue time is expired ,rename log and re-set limittime(not count on exception time)
                if(fileSize > MaxLogFileSize){
                    MoveLog(curDate,excepTime,filePath);
                    return;
                }

                // Math.Abs makes a header timestamp 48 or more hours in the future also trigger
                // rotation.
                if(Math.Abs(timeSpan.TotalHours) >= ArchiveHours){
                    MoveLog(curDate,excepTime,filePath);
                    return;
                }
            }else{
                // A new file gets a header where both timestamps are the current time, and the
                // caller then appends the first content line after it.
                string firstline = GetTimeString()+"@"+GetTimeString() + "\n";
                File.WriteAllText(filePath, firstline);
                return;
            }

            // When no rotation occurs, the header is updated in place so the latest-write time
            // becomes the current time.
            using (FileStream fs = new FileStream(filePath, FileMode.Open)){
                long rowLength = 0;
                if((rowLength = ReadRow(fs)) != -1){
                    //修改首行时间
                    string firstline = curDate.ToString("o") + "@" + GetTimeString()+"\n";
                    
                    // ReadRow started at offset 0, so seeking back by its count returns the stream
                    // to the start of the file.
                    fs.Seek(-rowLength, SeekOrigin.Current);
                    
                    byte[] modifyByte = Encoding.UTF8.GetBytes(firstline);
                    // Overwriting in place keeps the following log lines intact only when the new
                    // header has exactly the same byte length as the old one. The "o" format gives
                    // fixed-width text for times with the same offset.
                    fs.Write(modifyByte, 0, modifyByte.Length);

                    ReadRow(fs);
                    
                    return;
                }else{
                    Console.WriteLine("2333");
                }
            }
        }


        /// <summary>
        /// The archive name is startTime~endTime_fileName, with each time as 14 digits
        /// (yyyyMMddHHmmss). An existing archive with the same name is deleted first. If the move
        /// fails, the original file stays in place and later writes keep appending to it.
        /// </summary>
        private static void MoveLog(DateTime startTime, DateTime endTime,string filePath){
            string dir = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileName(filePath);
            string archivedFileName = startTime.ToString("yyyyMMddHHmmss") + "~" + endTime.ToString("yyyyMMddHHmmss") + "_" + fileName;
            string archiveFilePath = Path.Combine(dir,archivedFileName);
            
            if(File.Exists(archiveFilePath)){
                File.Delete(archiveFilePath);
            }
            try{
                File.Move(filePath, archiveFilePath);
                string firstline = GetTimeString() + "@" + GetTimeString() + "\n";
                File.WriteAllText(filePath, firstline);
            }catch{
                Console.WriteLine("err");
            }
        }
    }
}
