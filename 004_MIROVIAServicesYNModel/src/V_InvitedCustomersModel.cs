namespace MIROVIA.Services.YN.Model
{
    public class V_InvitedCustomersModel
    {
    }
}
