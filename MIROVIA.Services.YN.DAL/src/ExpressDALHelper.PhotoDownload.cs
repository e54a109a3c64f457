/*
 * Reads up to 150 delivery-express image records from SQL Server, highest FID first, and fetches
 * each image into a local export folder. QueryExpressPhoto runs the query and calls
 * DownLoadGetOssImage for every row in turn, then returns the rows. Any exception, including a
 * failed download, is rethrown and stops the batch.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 获取知道订单签收照片
        /// </summary>
        /// <returns></returns>
        public static List<ExpressPhotoModel> QueryExpressPhoto()
        {
            var resultList = new List<ExpressPhotoModel>();
            try
            {
                using (var cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The list is ordered by FID descending, so the 150 rows kept are those with
                    // the largest ids.
                    var sql = string.Format(@"select top 150 a.FID as Id,FIMAGEURI as ImageUri from T_SAL_DELIVERYEXPRESS_I a  
                                        order by FID desc;");
                    resultList = cn.Query<ExpressPhotoModel>(sql).ToList<ExpressPhotoModel>();
                    if (resultList != null && resultList.Count > 0)
                    {

                        foreach (var item in resultList)
                        {
                            DownLoadGetOssImage(item.ImageUri);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultList;
        }

        //下载jpg图片保存到本地ExportPath的地址
        public static void DownLoadGetOssImage(string Url)
        {
            string configPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            var filePath = string.Format(@"{0}\{1}", configPath, ExportFilePath.ExportPath);
            var ImageUrlArr = Url.Split('/');
            // Backslashes become forward slashes so GetFileName keeps only the final name, e.g.
            // "a/b/photo.png" gives "photo.png".
            var ExportPath = System.IO.Path.GetFileName(ImageUrlArr[ImageUrlArr.Length - 1].Replace('\\', '/'));
            var Path = string.Format(@"{0}\{1}", filePath, ExportPath);

            var PathStr = System.IO.Path.GetExtension(Path);

            // For "...\photo.png" the download target is "...\photo_s.jpg" and the second path is
            // "...\photo.jpg"; a name with no extension just gets the suffix appended.
            var NewPath = string.IsNullOrEmpty(PathStr) ? Path + "_s.jpg" : Path.Replace(PathStr, "_s.jpg");
            var NewSmMGPath = string.IsNullOrEmpty(PathStr) ? Path + ".jpg" : Path.Replace(PathStr, ".jpg");

            // The object key is the raw last URL segment, not the cleaned file name.
            var result = OSSHelper.GetObject(ImageUrlArr[ImageUrlArr.Length - 1], NewPath);
            if (result)
            {
                // Compression runs only when GetObject reports success.
                ExcelHeper.CompressImage(NewPath, NewSmMGPath, 90, 300, true);
            }

        }

    }
}
