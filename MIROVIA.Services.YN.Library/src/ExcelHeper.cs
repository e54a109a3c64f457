/*
 * Renders a value as a barcode image and converts a spreadsheet file to a PDF beside it. The two
 * barcode methods share the same BarcodeLib settings except whether the text label is drawn, and
 * return PNG bytes. The conversion loads the workbook with Aspose.Cells and saves it as PDF.
 */
using Aspose.Cells;
using BarcodeLib;
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;


namespace MIROVIA.Services.YN.Library
{
    public partial class ExcelHeper
    {
        public static Byte[] GetBarcode(int height, int width, TYPE type, string Value)
        {
            Barcode b = new Barcode()
            {
                BackColor = Color.White,
                ForeColor = Color.Black,
                IncludeLabel = true,
                Alignment = AlignmentPositions.CENTER,
                LabelPosition = LabelPositions.BOTTOMCENTER,
                ImageFormat = ImageFormat.Jpeg
            };
            Font font = new Font("verdana", 10);
            b.LabelFont = font;
            b.Height = height;
            b.Width = width;
            // The returned image is unused; the bytes are read from the barcode object after
            // encoding, as PNG even though ImageFormat is Jpeg.
            Image img = b.Encode(type, Value);
            Byte[] sourceImage = b.GetImageData(SaveTypes.PNG);
            return sourceImage;
        }
        public static Byte[] GetPureBarcode(int height, int width, TYPE type, string Value)
        {
            // Identical to GetBarcode except IncludeLabel is false, so only bars are drawn and the
            // label font has no visible effect.
            Barcode b = new Barcode()
            {
                BackColor = Color.White,
                ForeColor = Color.Black,
                IncludeLabel = false,
                Alignment = AlignmentPositions.CENTER,
                LabelPosition = LabelPositions.BOTTOMCENTER,
                ImageFormat = ImageFormat.Jpeg
            };
            Font font = new Font("verdana", 10);
            b.LabelFont = font;
            b.Height = height;
            b.Width = width;
            Image img = b.Encode(type, Value);
            Byte[] sourceImage = b.GetImageData(SaveTypes.PNG);
            return sourceImage;
        }
        public static string TranferExcelToPDF(string FilePath)
        {
            string newName = string.Empty;
            // A null or blank path returns the empty string without opening anything.
            if (string.IsNullOrWhiteSpace(FilePath)) return newName;
            Workbook workbook = new Workbook(FilePath);
            // For example, C:\data\report.xlsx becomes C:\data\report.pdf, always joined with a
            // backslash.
            newName = string.Format("{0}\\{1}.pdf", Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath));
            workbook.Settings.AutoCompressPictures = false;
            PdfSaveOptions SaveOptions = new PdfSaveOptions();
            // Each sheet's columns are fitted onto one page width.
            SaveOptions.AllColumnsInOnePagePerSheet = true;
            workbook.Save(newName, SaveOptions);
            return newName;
        }
    }
}
