/*
 * Deletes a file by path; a blank path or a missing file is a silent no-op.
 */
using System;
using System.IO;

namespace MIROVIA.Services.YN.DAL.DRANEVIK
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public class fileoperate
    {
        /// <summary>
        /// 删除文件（文件不存在时不做处理）
        /// </summary>
        /// <param name="FilePath"></param>
        public static void DeleteFile(string FilePath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(FilePath) && File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }
            catch (Exception ex)
            {
                // Errors from File.Delete, such as a locked file or denied access, reach the
                // caller.
                throw ex;
            }
        }
    }
}
