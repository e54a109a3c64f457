/*
 * HTTP and zip helpers built on HttpWebRequest and SharpZipLib. One POSTs a body and saves the
 * response bytes as a time-stamped .zip file under the configured export folder, returning only
 * the file name. One extracts a zip archive into a folder and returns the name of the last entry
 * handled. One GETs a URL and returns the response body as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.Library
{
    public class HttpPostHelper
    {
        /// <summary>
        /// 写入发送数据
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="data">发送数据</param>
        /// <param name="encode">编码格式（默认：UTF-8）</param>
        /// <param name="contentType"></param>
        /// <param name="dicHeader"></param>
        /// <returns></returns>
        public static string HttpPostDataToByte(string url, string data, Encoding encode, string contentType, Dictionary<string, string> dicHeader = null)
        {

            string result = string.Empty;
            // The encoding and the request object are set up outside the try. A null encoding or a
            // malformed URL therefore throws to the caller instead of returning the error text.
            byte[] Payload = encode.GetBytes(data);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (dicHeader != null && dicHeader.Count > 0)
            {
                foreach (var item in dicHeader)
                {
                    request.Headers.Add(item.Key, item.Value);
                }
            }
            request.Method = "POST";
            request.ContentType = contentType;
            request.ContentLength = Payload.Length;
            try
            {
                using (Stream writer = request.GetRequestStream())// 把数据 写到流里 里面去
                {
                    writer.Write(Payload, 0, Payload.Length);
                }
                // Get the response
                using (WebResponse response = request.GetResponse())
                {
                    Stream s = response.GetResponseStream();
                    //文件保存路径，获取配置文件中文件路径
                    string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // The file is written to <ExportFilePath
                    // setting>\<ExportFilePath.ExportPath>\yyyyMMddHHmmss.zip. Two downloads
                    // within the same second get the same name, and FileMode.Create makes the
                    // later one overwrite the earlier.
                    string path = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                    result = string.Format("{0}.zip", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    string fname = string.Format(@"{0}\{1}", path, result);
                    using (FileStream fw = new FileStream(fname, FileMode.Create, FileAccess.Write))
                    {
                        int size = 2048;
                        byte[] b = new byte[size];
                        // size is reused to hold the byte count actually read, so only that many
                        // bytes are written from each 2048-byte chunk.
                        while ((size = s.Read(b, 0, b.Length)) > 0)
                        {
                            fw.Write(b, 0, size);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in sending, receiving or saving returns this fixed text instead of a
                // file name, so callers must compare the result against it.
                result = "错误";
            }
            return result;
        }


        /// <summary>  
        /// 功能:解压zip格式的文件。             
        /// </summary>  
        /// <param name="args">压缩文件路径  解压文件路径</param>  
        /// <returns>最后解压的文件名</returns>  
        public static string UnZip(string[] args)
        {
            // args[0] is the archive path and args[1] the target folder. Entry names are appended
            // to args[1] with no separator added, so the folder path needs its own trailing
            // separator.
            ICSharpCode.SharpZipLib.Zip.ZipInputStream zipstream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(System.IO.File.OpenRead(args[0]));

            string ret = "";
            ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
            while ((theEntry = zipstream.GetNextEntry()) != null)
            {
                string filePath = System.IO.Path.GetFullPath(args[1] + theEntry.Name);
                // Entries whose resolved full path falls outside args[1] are skipped and nothing
                // is written for them.
                if (!filePath.StartsWith(System.IO.Path.GetFullPath(args[1]), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string directoryName = System.IO.Path.GetDirectoryName(filePath);
                // Directory entries have an empty file name and only create their folder. ret
                // holds the name of the last entry not skipped, which is empty if that entry was a
                // directory.
                ret = System.IO.Path.GetFileName(theEntry.Name);
                //生成解压目录
                System.IO.Directory.CreateDirectory(directoryName);
                if (ret != String.Empty)
                {
                    System.IO.FileStream streamWriter = System.IO.File.Create(filePath); //创建写入文件  
                    int size = 2048;
                    byte[] data = new byte[2048];
                    while (true)
                    {
                        size = zipstream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            streamWriter.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    streamWriter.Close();
                }

            }
            zipstream.Close();
            return ret;
        }

        /// <summary>
        /// 请求数据
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="contentType"></param>
        /// <param name="dicHeader"></param>
        /// <returns></returns>
        public static string HttpGet(string Url, string contentType, Dictionary<string, string> dicHeader = null)
        {
            // Exceptions from the request or from reading are rethrown to the caller, not turned
            // into a return value.
            try
            {
                string result = string.Empty;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                if (dicHeader != null && dicHeader.Count > 0)
                {
                    foreach (var item in dicHeader)
                    {
                        request.Headers.Add(item.Key, item.Value);
                    }
                }
                request.Method = "GET";
                request.ContentType = contentType;
                HttpWebResponse myResponse = (HttpWebResponse)request.GetResponse();
                Stream responseStream = myResponse.GetResponseStream();
                // The body is decoded as UTF-8 unless a byte-order mark says otherwise; the
                // response's declared charset is not used.
                StreamReader reader = new StreamReader(responseStream);
                result = reader.ReadToEnd();
                reader.Close();
                responseStream.Close();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
