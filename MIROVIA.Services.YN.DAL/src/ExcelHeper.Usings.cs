using System.Web;
using NPOI.SS.UserModel;

using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using log4net;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.Util;

using Aspose.Cells;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
    }
}
