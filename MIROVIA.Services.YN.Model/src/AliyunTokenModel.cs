namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 阿里云 CreateToken 返回（Token 为 {Id, ExpireTime, UserId} 对象）
    /// </summary>
    public class AliyunTokenModel
    {
        public string ErrMsg { get; set; }
        public object Token { get; set; }
    }
}
