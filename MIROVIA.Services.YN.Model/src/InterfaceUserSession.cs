namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 接口会话
    /// </summary>
    public class InterfaceUserSession : UserSession
    {
    }
}
