namespace MIROVIA.Services.YN.Model
{
    public class HY_LABELModel
    {
    }
}
