/*
 * Wraps Aliyun OSS object storage and a speech-service token request, and adds local image
 * helpers. Four static fields are read once from ConfigHelper when the type initializes. They
 * supply the endpoint, bucket and credentials, and each OSS method builds its own OssClient from
 * them on every call, so no setup call or call order is needed. The methods handle failure
 * differently: GetImg rethrows, PutObject throws a new exception, DeleteObject and GetObject
 * return false, and GetPolicy mostly returns false. GetPicThumbnail and ReadImageFile work only on
 * local files through System.Drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using log4net;
using Aliyun.OSS;
using Newtonsoft.Json;
using Aliyun.OSS.Common;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.Library
{
    /// <summary>
    /// 阿里云 OSS 文件存储
    /// </summary>
    public class OSSHelper
    {
        /// <summary>
        /// 阿里云 OSS 访问ID
        /// </summary>
        private static string accessKeyId = ConfigHelper.GetConfigValue(ConfigKey.accessKeyId);
        /// <summary>
        /// 阿里云 OSS 访问密钥
        /// </summary>
        private static string accessKeySecret = ConfigHelper.GetConfigValue(ConfigKey.accessKeySecret);
        /// <summary>
        /// 阿里云 OSS 访问域名
        /// </summary>
        private static string endpoint = ConfigHelper.GetConfigValue(ConfigKey.endpoint);
        /// <summary>
        /// 阿里云 OSS 存储空间名
        /// </summary>
        private static string bucketname = ConfigHelper.GetConfigValue(ConfigKey.bucketname);
        /// <summary>
        /// Shared by PutObject, GetObject and GetPolicy; GetImg, GetPolicy's inner handlers and
        /// GetAliyunToken write to the console instead.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// 获取存储地址
        /// </summary>
        /// <returns></returns>
        public static string GetUrl()
        {
            var project = bucketname + "." + endpoint;
            return " http://" + project + "/";
        }
        /// <summary>
        /// 下载图片
        /// </summary>
        /// <param name="key"></param>
        /// <param name="fileToDownload"></param>
        public static void GetImg(string key, string fileToDownload)
        {
            // Failures are written to the console and then passed on to the caller as an
            // exception.
            try
            {
                // A new client is created per call from the static configuration fields, so a
                // change to those fields affects the next call only.
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                var ossobject = client.GetObject(bucketname, key);
                using (var requestStream = ossobject.Content)
                {
                    byte[] buf = new byte[1024];
                    // Create truncates any existing local file before the copy.
                    using (var fs = File.Open(fileToDownload, FileMode.Create))
                    {
                        var len = 0;
                        // Copies the response body in chunks of up to 1024 bytes until Read
                        // returns 0 at the end of the stream.
                        while ((len = requestStream.Read(buf, 0, 1024)) != 0)
                        {
                            fs.Write(buf, 0, len);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Get object failed, {0}", ex.Message);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }
        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="key">上传后文件名</param>
        /// <param name="fileToUpload">本地文件名</param>
        public static bool PutObject(string key, string fileToUpload)
        {
            bool rb = false;
            try
            {
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                // Uploads the contents of the local file at fileToUpload under the given key in
                // the configured bucket.
                var result = client.PutObject(bucketname, key, fileToUpload);
                logger.Info("OSS file uploaded : " + JsonConvert.SerializeObject(result));
                // Success is judged only by a non-empty ETag in the response; a missing ETag
                // returns false without an exception.
                if (!string.IsNullOrEmpty(result.ETag))
                {
                    rb = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("OSS uploaded error: ", ex);
                // The new exception carries only the original message text; the full exception
                // with its stack is kept only in the log entry above.
                throw new Exception(string.Format("上传失败:{0}不允许重复，请核查！", ex.Message));
            }
            return rb;
        }
        /// <summary>
        /// 读取图片文件
        /// </summary>
        public Bitmap ReadImageFile(string path)
        {
            // The whole file is read into memory first, so the image decodes from the buffer and
            // the FileStream can be closed before the Bitmap is used.
            FileStream FileStream = File.OpenRead(path);
            //文件大小
            int filesize = 0;
            filesize = (int)FileStream.Length;
            ////创建缓冲区
            byte[] buffer = new byte[filesize];
            FileStream.Read(buffer, 0, filesize);
            //把流转换为图片
            System.Drawing.Image Image = System.Drawing.Image.FromStream(new MemoryStream(buffer));
            //关闭FileStream
            FileStream.Close();
            //转换为图片进行显示
            Bitmap bitmap = new Bitmap(Image);
            return bitmap;
        }
        /// <summary>
        /// 删除图片
        /// </summary>
        /// <param name="fileName"></param>
        public static bool DeleteObject(string fileName)
        {
            try
            {
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                // Any failure, whether network, permission or a bad key, returns false and leaves
                // no log entry or detail.
                client.DeleteObject(bucketname, fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 下载图片
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="dfileName"></param>
        public static bool GetObject(string fileName, string dfileName)
        {
            bool rb = false;
            try
            {
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);

                var ossobject = client.GetObject(new GetObjectRequest(bucketname, fileName));
                var getObjectRequest = new GetObjectRequest(bucketname, fileName);
                var ossobject2 = client.GetObject(getObjectRequest);
                // Only the second response's content stream is written to the local file.
                using (var requestStream = ossobject2.Content)
                {
                    byte[] buf = new byte[1024 * 1024];
                    // As in GetImg, Create truncates the target file before the download.
                    using (var fs = File.Open(dfileName, FileMode.Create))
                    {
                        var len = 0;
                        while ((len = requestStream.Read(buf, 0, 1024)) != 0)
                        {
                            fs.Write(buf, 0, len);
                        }
                    }
                }
                // Set only after the whole body has been copied; a failure midway returns false,
                // and the file opened with Create may already hold partial data.
                rb = true;
            }
            catch (Exception Errmsg)
            {
                // The failure is logged at Info level, and the method returns false instead of
                // throwing.
                logger.Info("下载图片报错" + Errmsg.Message);
            }
            return rb;
        }
        /// <summary>
        /// 通过签名URL上传
        /// </summary>
        /// <param name="objectName">上传后文件名</param>
        public static bool GetPolicy(string objectName)
        {
            // rb is set to true only when the signed upload succeeds.
            bool rb = false;
            try
            {
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                try
                {
                    // This fixed text is what gets uploaded; objectName chooses only the key it is
                    // stored under.
                    string content = "More than just cloud.";
                    // The signed PUT URL is valid for one hour from the local clock time.
                    var generatePresignedUriRequest = new GeneratePresignedUriRequest(bucketname, objectName, SignHttpMethod.Put)
                    {
                        Expiration = DateTime.Now.AddHours(1),
                    };
                    var signedUrl = client.GeneratePresignedUri(generatePresignedUriRequest);
                    byte[] binaryData = System.Text.Encoding.UTF8.GetBytes(content);
                    using (var memStream = new MemoryStream(binaryData))
                    {
                        // The upload goes through the presigned URI rather than through signing
                        // the request with the client's credentials.
                        client.PutObject(signedUrl, memStream);
                    }
                    rb = true;
                    Console.WriteLine("Put object by signatrue succeeded. {0} ", signedUrl.ToString());
                }
                catch (OssException ex)
                {
                    // Both inner handlers only print and leave rb false, so the outer catch sees
                    // only failures outside the inner try, such as building the client.
                    Console.WriteLine("Failed with error code: {0}; Error info: {1}. \nRequestID:{2}\tHostID:{3}",
                        ex.ErrorCode, ex.Message, ex.RequestId, ex.HostId);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed with error info: {0}", ex.Message);
                }
            }
            catch (Exception ex)
            {
                logger.Error("OSS uploaded error: ", ex);
                throw new Exception(string.Format("上传失败:{0}不允许重复，请核查！", ex.Message));
            }
            return rb;
        }
        /// <summary>
        /// 缩略图
        /// </summary>
        /// <param name="sFile"></param>
        /// <param name="dFile"></param>
        public static void GetPicThumbnail(string sFile, string dFile)
        {
            int Height;//目标图片的高度 
            int Width;//目标图片的宽度
            int flag = 100;//数据压缩比
            //从文件取得图片对象，并根据最大边压缩图片
            System.Drawing.Image iSource = System.Drawing.Image.FromFile(sFile);
            ImageFormat tFormat = iSource.RawFormat;
            int dHeight = 0;
            int dWidth = 0;
            Size tem_size = new Size(iSource.Width, iSource.Height);
            Height = iSource.Height;
            Width = iSource.Width;
            // Height and Width are taken from the source, so this tests only whether the image is
            // wider than tall. For example, 800×600 passes, the cross-products 800·600 and 600·800
            // are equal, and the else branch gives dHeight 600 and dWidth 800·600/600 = 800.
            if (tem_size.Width > Height || tem_size.Width > Width)//如果图片大于指定范围，按比例缩小图片
            {
                if ((tem_size.Width * Height) > (tem_size.Height * Width))
                {
                    dWidth = Width;
                    dHeight = (Width * tem_size.Height) / tem_size.Width;
                }
                else
                {
                    dHeight = Height;
                    dWidth = (tem_size.Width * Height) / tem_size.Height;
                }
            }
            else
            {
                // Images no wider than tall keep their own size as well.
                dWidth = tem_size.Width;
                dHeight = tem_size.Height;
            }
            // The canvas has the source dimensions, and WhiteSmoke fills any area the drawn image
            // does not cover.
            Bitmap tem_bitmap = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(tem_bitmap);
            //设置画布的背景色
            g.Clear(Color.WhiteSmoke);
            //设置画布的描绘质量
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The image is centred by offsetting half the spare space on each axis; when the sizes
            // match, as traced above, the offset is (0, 0).
            g.DrawImage(iSource, new Rectangle((Width - dWidth) / 2, (Height - dHeight) / 2, dWidth, dHeight), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);
            g.Dispose();
            //以下代码为保存图片时，设置压缩质量
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            // Quality 100 is the top of the JPEG quality scale, so the encoder applies the least
            // lossy compression.
            qy[0] = flag;
            EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // The JPEG encoder is found by its FormatDescription; if none matches, the
                    // save falls back to the source image's own format.
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    tem_bitmap.Save(dFile, jpegICIinfo, ep);
                }
                else
                {
                    tem_bitmap.Save(dFile, tFormat);
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs whether or not the save succeeds, releasing the source file handle and the
                // canvas.
                iSource.Dispose();
                tem_bitmap.Dispose();
            }
        }
        /// <summary>
        /// 获取阿里云语音识别Token
        /// </summary>
        /// <returns></returns>
        public static string GetAliyunToken()
        {
            // Stays empty when either Aliyun exception is caught, so an empty result means
            // failure; other exception types propagate to the caller.
            string token = "";
            IClientProfile profile = DefaultProfile.GetProfile(
                    "cn-shanghai",
                    accessKeyId,
                    accessKeySecret);

            DefaultAcsClient client = new DefaultAcsClient(profile);
            try
            {
                CommonRequest request = new CommonRequest();
                request.Domain = "nls-meta.cn-shanghai.aliyuncs.com";
                request.Version = "2019-02-28";
                request.Action = "CreateToken";
                CommonResponse response = client.GetCommonResponse(request);
                // Data is the whole response body text, returned as is, with no parsing of a token
                // field.
                token = response.Data;
            }
            catch (Aliyun.Acs.Core.Exceptions.ServerException e)
            {
                Console.WriteLine(e.ToString());
            }
            catch (Aliyun.Acs.Core.Exceptions.ClientException e)
            {
                Console.WriteLine(e.ToString());
            }

            return token;
        }
    }
}
