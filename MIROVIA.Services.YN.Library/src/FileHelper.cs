/*
 * Static file-system helpers: make sure a directory exists, prune date-named subfolders older than
 * a day threshold, and pack a list of files into one zip archive. The prune method calls the
 * ensure method first so it can list a folder that did not exist yet; the methods share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace MIROVIA.Services.YN.Library
{
    /// <summary>
    /// 文件帮助类
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        ///  指定目录是否存在，不存在则创建
        /// </summary>
        /// <param name="FilePath">指定目录绝对路径</param>
        public static void CreateSpecialDirectory(string FilePath)
        {
            // Any failure, such as a bad path or missing permission, is swallowed, so the caller
            // gets no sign that the directory is still missing.
            try
            {
                if (!Directory.Exists(FilePath))
                {
                    Directory.CreateDirectory(FilePath);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 删除指定目录下指定天数的文件夹
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Day"></param>
        public static void DeleteSpecialDirectoryData(string FilePath, int Day)
        {
            try
            {
                // Creating the folder first means GetDirectories below runs on an empty folder
                // instead of throwing when the path is new.
                CreateSpecialDirectory(FilePath);//确认存在

                DirectoryInfo thisDirectory = new DirectoryInfo(FilePath);

                foreach (DirectoryInfo di in thisDirectory.GetDirectories())
                {
                    string sDirectoryName = di.Name;
                    string sDirectoryPath = di.FullName;

                    DateTime dDirectoryDateTime = DateTime.Now;

                    // Only subfolders whose names parse as dates are considered; other subfolders
                    // and loose files are never touched.
                    if (DateTime.TryParse(sDirectoryName, out dDirectoryDateTime))
                    {
                        //可以转换时间的文件夹
                        TimeSpan tsDirectory = new TimeSpan(dDirectoryDateTime.Ticks);
                        TimeSpan tsNow = new TimeSpan(DateTime.Now.Ticks);

                        // Duration makes the gap absolute, so a folder dated in the future is also
                        // removed once it is far enough ahead. Example: Day = 7 and a folder named
                        // for seven days ago gives ts.Days = 7, so it is deleted; Day = 0 deletes
                        // every date-named folder.
                        TimeSpan ts = tsNow.Subtract(tsDirectory).Duration();
                        if (ts.Days >= Day)
                        {
                            Directory.Delete(sDirectoryPath, true);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 创建指定格式压缩文件
        /// </summary>
        /// <param name="lstFilePath">需要压缩的文件绝对路劲集合</param>
        /// <param name="zipFilePath">创建压缩文件绝对路劲及名称</param>
        /// <returns></returns>
        public static bool ZipFiles(List<string> lstFilePath, string zipFilePath)
        {
            try
            {
                using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFilePath)))
                {
                    s.SetLevel(9);
                    byte[] buffer = new byte[4096];
                    foreach (string file in lstFilePath)
                    {
                        // Entries keep only the file name, so two inputs with the same name from
                        // different folders become two entries with one name.
                        ZipEntry entry = new ZipEntry(Path.GetFileName(file));
                        entry.DateTime = System.DateTime.Now;
                        s.PutNextEntry(entry);
                        using (FileStream fs = File.OpenRead(file))
                        {
                            int sourceBytes;
                            do
                            {
                                // Copies in 4096-byte chunks until Read returns 0.
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                s.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }
                    s.Finish();
                    s.Close();
                }
            }
            catch (Exception exs)
            {

                // Any error, such as a missing input file, yields false, and the archive created
                // by File.Create may already be partly written.
                return false;
            }

            return true;
        }
    }
}
