/*
 * Fills a road-sheet Excel template for a set of delivery rows and saves it, with two string
 * helpers alongside. The export reads driver and route header fields from the first data row and
 * places them in fixed cells of the template's first sheet. It writes one line per input row
 * starting at A10, then a totals line for cartons, volume and weight. It saves the workbook under
 * a timestamped name, calls a clean-up on the export folder and returns that file name.
 */
using BarcodeLib;
using Aspose.Cells;

using System;
using System.Data;
using System.Drawing;
using System.IO;

using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
  public partial class ExcelHeper : MIROVIA.Services.YN.Library.ExcelHeper
  {
    #region private method

    /// <summary>
    /// 去掉特殊字符
    /// </summary>
    /// <param name="hexData"></param>
    /// <returns></returns>
    public static string RemoveSpecialCharacter(string hexData)
    {
      var normalValue = "";
      if (string.IsNullOrWhiteSpace(hexData))
      {
        return normalValue;
      }
      // Each single character in the set becomes its own "-" and runs are not merged, so "A B.C"
      // gives "A-B-C".
      normalValue = System.Text.RegularExpressions.Regex.Replace(hexData, "[ \\[ \\] \\^ \\-_*×――(^)|'$%~!@#$…&%￥—+=<>《》!！??？:：•`·、。，；,.;\"‘’“”\t / -]", "-");
      return normalValue;
    }

    // A sheet name holds at most 31 characters, so the mark is cut to leave room for the suffix.
    public static string SheetName(string mark, string suffix)
    {
      // For example, suffix "_1" leaves 29 characters, so a 40-character mark becomes its first 29
      // characters plus "_1", 31 in all.
      return (mark.Length > 31 - suffix.Length ? mark.Substring(0, 31 - suffix.Length) : mark) + suffix;
    }

    #endregion


    #region wwn

    /// <summary>
    /// （越南）导出路单模板
    /// </summary>
    /// <param name="SearchData"></param>
    public static string ExportRoadMapENT(DataTable SearchData)
    {

      string ImportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
      string ExportPath = string.Format("{0}\\{1}", ImportFilePath, ExportFilePath.ExportPath);
      string tempFile = string.Format("{0}\\{1}", ImportFilePath, ExportFilePath.RoadMapENT);
      Workbook workbook = new Workbook(tempFile);
      Worksheet worksheet = workbook.Worksheets[0];

      // The header cells come from the first row only, so SearchData needs at least one row.
      DataRow row = SearchData.Rows[0];

      worksheet.Cells[2, 0].PutValue("Driver Name: " + row["SJMC"]?.ToString());
      worksheet.Cells[4, 0].PutValue("Driver IC: " + row["SJBM"]?.ToString());
      // The driver IC is written a second time, without a label, into H1.
      worksheet.Cells[0, 7].PutValue(row["SJBM"]);
      worksheet.Cells[6, 0].PutValue("Driver Contact: " + row["SJDH"]?.ToString());
     
      worksheet.Cells[0, 4].PutValue(row["XLLS"]);
      worksheet.Cells[2, 4].PutValue(row["FAREA"]);
      worksheet.Cells[4, 4].PutValue(row["FSIGNINDATE"]);
      worksheet.Cells[6, 4].PutValue(row["FDELIVERYDATE"]);
      DataTable dt = new DataTable();
      dt.Columns.Add("NO", typeof(string));
      dt.Columns.Add("REFERENCE", typeof(string));
      dt.Columns.Add("MARKING", typeof(string));
      dt.Columns.Add("QTY", typeof(int));
      dt.Columns.Add("M3", typeof(decimal));
      dt.Columns.Add("KGS", typeof(decimal));
      dt.Columns.Add("LOCATION", typeof(string));
      dt.Columns.Add("NS", typeof(string));
      dt.Columns.Add("CODE", typeof(string));

      // These running totals are summed from the converted row values and fill the totals line
      // after the loop.
      int QTY = 0;
      decimal M3 = 0;
      decimal KGS = 0;
      for (int i = 0; i < SearchData.Rows.Count; i++)
      {
        DataRow dr = dt.NewRow();
        dr["NO"] = i + 1;
        dr["REFERENCE"] = SearchData.Rows[i]["FCONTAINERNO"];
        dr["MARKING"] = SearchData.Rows[i]["FMARKNO"];
        dr["QTY"] = SearchData.Rows[i]["FCTN"];
        dr["M3"] = SearchData.Rows[i]["FCBM"];
        dr["KGS"] = SearchData.Rows[i]["FWEIGHTA"];
        dr["LOCATION"] = SearchData.Rows[i]["ADDRESS"];
        dr["NS"] = SearchData.Rows[i]["STATE"];
        dr["CODE"] = SearchData.Rows[i]["POSTCODE"];



        QTY += ToolClass.Transformation.ToInt(dr["QTY"]);
        M3 += ToolClass.Transformation.ToDecimal(dr["M3"]);
        KGS += ToolClass.Transformation.ToDecimal(dr["KGS"]);
        dt.Rows.Add(dr);
      }
      // Passing false leaves out a header row, so the first data row lands on sheet row index 9.
      worksheet.Cells.ImportDataTable(dt, false, "A10");
      // The totals go on the row right after the data: with 3 rows, data fills indices 9 to 11 and
      // the totals fill index 12 in columns D, E and F.
      worksheet.Cells[9 + SearchData.Rows.Count, 3].PutValue(QTY);
      // M3 and KGS are stored as two-decimal text, so 1.5 is written as "1.50".
      worksheet.Cells[9 + SearchData.Rows.Count, 4].PutValue(M3.ToString("0.00"));

      worksheet.Cells[9 + SearchData.Rows.Count, 5].PutValue(KGS.ToString("0.00"));
      var ExportFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
      workbook.Save(ExportPath + "\\" + ExportFileName);


      // The clean-up runs after the save, and the caller gets only the file name, not its folder.
      FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
      return ExportFileName;
    }
    #endregion
    #region 生成条形码型码

    #endregion
  }

}
