namespace MIROVIA.Services.YN.Model
{
    public class HySmallLABELModel
    {
    }
}
