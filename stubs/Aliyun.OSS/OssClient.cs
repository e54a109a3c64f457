// Stand-in for the Aliyun.OSS.SDK package (namespaces Aliyun.OSS, Aliyun.OSS.Common, Aliyun.OSS.Util),
// not the real package: no cloud is contacted. The endpoint given to OssClient is a local folder path
// or a file:// URL, and object <key> of bucket <bucket> is the file <folder>/<bucket>/<key>.
// The access key id and secret are accepted and ignored.
using System;
using System.IO;
using System.Security.Cryptography;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public enum SignHttpMethod { Get, Put }

    public class OssClient
    {
        private readonly string root;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            if (string.IsNullOrWhiteSpace(endpoint)) throw new ArgumentException("endpoint (local folder) is empty", nameof(endpoint));
            root = Path.GetFullPath(endpoint.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(endpoint).LocalPath : endpoint).TrimEnd(Path.DirectorySeparatorChar);
        }

        // Maps bucket/key to a file below the root folder; a key that would leave its bucket is refused.
        private string PathOf(string bucketName, string key)
        {
            if (string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(key)) throw new OssException("InvalidArgument", "bucket and key must not be empty");
            string bucket = Path.GetFullPath(Path.Combine(root, bucketName));
            string full = Path.GetFullPath(Path.Combine(bucket, key.TrimStart('/', '\\')));
            if (!bucket.StartsWith(root + Path.DirectorySeparatorChar) || !full.StartsWith(bucket + Path.DirectorySeparatorChar))
                throw new OssException("InvalidObjectName", "object key is outside its bucket: " + key);
            return full;
        }

        private string PathOf(Uri signedUri)
        {
            string full = Path.GetFullPath(signedUri.LocalPath);
            if (!full.StartsWith(root + Path.DirectorySeparatorChar)) throw new OssException("AccessDenied", "URL is outside the store: " + signedUri);
            return full;
        }

        private static PutObjectResult Write(string path, Stream content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var fs = File.Create(path)) content.CopyTo(fs);
            using (var md5 = MD5.Create()) using (var fs = File.OpenRead(path))
                return new PutObjectResult { ETag = BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "") };
        }

        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload)
        {
            using (var src = File.OpenRead(fileToUpload)) return Write(PathOf(bucketName, key), src);
        }

        /// <summary>
        /// The real SDK sends an HTTP PUT to whatever signed URL it is given; this stub only takes
        /// a file URL under its store folder and throws AccessDenied otherwise.
        /// </summary>
        public PutObjectResult PutObject(Uri signedUrl, Stream content) => Write(PathOf(signedUrl), content);

        public OssObject GetObject(string bucketName, string key)
        {
            string path = PathOf(bucketName, key);
            if (!File.Exists(path)) throw new OssException("NoSuchKey", "The specified key does not exist: " + key);
            return new OssObject { BucketName = bucketName, Key = key, Content = File.OpenRead(path) };
        }

        public OssObject GetObject(GetObjectRequest request) => GetObject(request.BucketName, request.Key);

        public void DeleteObject(string bucketName, string key)
        {
            string path = PathOf(bucketName, key);
            if (File.Exists(path)) File.Delete(path);
        }

        public bool DoesObjectExist(string bucketName, string key) => File.Exists(PathOf(bucketName, key));

        // The "signed" URL is the object's file:// URL; Expiration is not enforced.
        public Uri GeneratePresignedUri(GeneratePresignedUriRequest request) => new Uri(PathOf(request.BucketName, request.Key));
    }

    public class GetObjectRequest
    {
        public GetObjectRequest(string bucketName, string key) { BucketName = bucketName; Key = key; }
        public string BucketName { get; }
        public string Key { get; }
    }

    public class GeneratePresignedUriRequest
    {
        /// <summary>
        /// The method is kept, but GeneratePresignedUri ignores it, so Get and Put get the same
        /// file URL; the real SDK signs the URL for the given method.
        /// </summary>
        public GeneratePresignedUriRequest(string bucketName, string key, SignHttpMethod method) { BucketName = bucketName; Key = key; Method = method; }
        public string BucketName { get; }
        public string Key { get; }
        public SignHttpMethod Method { get; }
        public DateTime Expiration { get; set; }
    }

    public class OssObject : IDisposable
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
        public Stream Content { get; set; }
        public void Dispose() => Content?.Dispose();
    }

    public class PutObjectResult
    {
        public string ETag { get; set; }
    }
}

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public string ErrorCode { get; }
        /// <summary>
        /// RequestId is a fresh random id and HostId is always localhost here, whereas the real SDK
        /// fills both from the OSS server's reply.
        /// </summary>
        public string RequestId { get; } = Guid.NewGuid().ToString("N");
        public string HostId { get; } = "localhost";
    }
}

namespace Aliyun.OSS.Util
{
    // The back end only imports this namespace.
    internal static class Placeholder { }
}
