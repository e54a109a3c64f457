namespace MIROVIA.Services.YN.DAL.ToolHeple
{
    /// <summary>
    /// 个推推送（即 Library 的 getuiAPi，DAL 中以 ToolHeple.getuiAPi 调用）
    /// </summary>
    public class getuiAPi : Library.getuiAPi
    {
    }
}
