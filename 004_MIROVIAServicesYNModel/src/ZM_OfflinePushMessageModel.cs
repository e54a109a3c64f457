namespace MIROVIA.Services.YN.Model
{
    public class ZM_OfflinePushMessageModel
    {
    }
}
