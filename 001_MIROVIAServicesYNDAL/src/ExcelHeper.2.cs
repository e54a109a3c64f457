using Aspose.Cells;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;
using BarcodeLib;
using System.Drawing.Imaging;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System.Drawing;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using Dapper;
using System.IO;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
    }
}
