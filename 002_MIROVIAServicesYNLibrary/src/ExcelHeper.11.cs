namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {
    }
}
