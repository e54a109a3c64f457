namespace MIROVIA.Services.YN.Model
{
    public class Express_LABELModel
    {
    }
}
