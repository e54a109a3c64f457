namespace MIROVIA.Services.YN.DAL.JYWMS
{
    /// <summary>
    /// 文件操作（即 DRANEVIK.fileoperate，引用 JYWMS 的文件以 fileoperate 调用）
    /// </summary>
    public class fileoperate : DRANEVIK.fileoperate
    {
    }
}
