// Stand-in for the aliyun-net-sdk-core package (Aliyun.Acs.Core and its Profile, Http and Exceptions
// namespaces), not the real package. It reaches no Aliyun service and holds no credentials:
// GetCommonResponse answers locally with the JSON shape the caller parses. For the NLS "CreateToken"
// action that is {"Token":{"Id":..,"ExpireTime":..},"ErrMsg":""}, a locally made token valid for 24 hours.
using System;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;

namespace Aliyun.Acs.Core
{
    public class DefaultAcsClient
    {
        private readonly IClientProfile profile;
        public DefaultAcsClient(IClientProfile profile) { this.profile = profile ?? throw new ClientException("SDK.InvalidProfile", "profile is null"); }

        public CommonResponse GetCommonResponse(CommonRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.Action)) throw new ClientException("SDK.InvalidRequest", "the request has no Action");
            string requestId = Guid.NewGuid().ToString().ToUpperInvariant();
            if (request.Action != "CreateToken")
                throw new ServerException("InvalidAction.NotFound", "the local stand-in only answers CreateToken, not " + request.Action, requestId);
            long expire = DateTimeOffset.UtcNow.AddHours(24).ToUnixTimeSeconds();
            string data = "{\"RequestId\":\"" + requestId + "\",\"ErrMsg\":\"\",\"Token\":{\"Id\":\"" + Guid.NewGuid().ToString("N") + "\",\"ExpireTime\":" + expire + "}}";
            return new CommonResponse { Data = data, HttpStatus = 200 };
        }
    }

    public class CommonRequest
    {
        public string Domain { get; set; }
        public string Version { get; set; }
        public string Action { get; set; }
    }

    public class CommonResponse
    {
        public string Data { get; set; }
        public int HttpStatus { get; set; }
    }
}

namespace Aliyun.Acs.Core.Http
{
    // The back end only imports this namespace.
    public enum MethodType { GET, PUT, POST, DELETE }
}

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
        string RegionId { get; }
    }

    public class DefaultProfile : IClientProfile
    {
        private DefaultProfile(string regionId) { RegionId = regionId; }
        public string RegionId { get; }
        // The key id and secret are not kept: nothing here signs a request.
        public static DefaultProfile GetProfile(string regionId, string accessKeyId, string secret) => new DefaultProfile(regionId);
    }
}

namespace Aliyun.Acs.Core.Exceptions
{
    public class ClientException : Exception
    {
        public ClientException(string errorCode, string message) : base(errorCode + ": " + message) { ErrorCode = errorCode; }
        public string ErrorCode { get; }
    }

    public class ServerException : ClientException
    {
        public ServerException(string errorCode, string message, string requestId) : base(errorCode, message) { RequestId = requestId; }
        public string RequestId { get; }
    }
}
