namespace MIROVIA.Services.YN.Model
{
    public class SendWaybillModel
    {
    }
}
