using Aspose.Cells;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Aspose.Cells.Rendering;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
    }
}
