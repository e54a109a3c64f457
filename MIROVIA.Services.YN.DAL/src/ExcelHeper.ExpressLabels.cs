using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Cells;
using Aspose.Words;
using Aspose.Words.Saving;
using log4net;
using System.Drawing.Imaging;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using Aspose.Cells.Rendering;
using BarcodeLib;
using System.Drawing.Printing;
using ThoughtWorks.QRCode.Codec;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExcelHeper
    {
        #region 快递面单打印导出
        #endregion

        #region 导出快递物流交接表
        #endregion
    }
}
