// Stand-in for the Aspose.Cells package, not the real package: only the members the back end calls.
// A Workbook wraps an NPOI workbook: XSSF for .xlsx (and new workbooks), HSSF for .xls; the format of
// an opened file is taken from its content. Saving to .pdf goes through PdfStandIn (Rendering.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    public class Workbook
    {
        internal IWorkbook Book;
        internal readonly Dictionary<string, ICellStyle> StyleCache = new Dictionary<string, ICellStyle>();

        public Workbook(string file)
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) Book = WorkbookFactory.Create(fs);
            Worksheets = new WorksheetCollection(this);
            Styles = new StyleCollection(this);
        }

        internal bool IsXlsx => Book is XSSFWorkbook;
        public WorksheetCollection Worksheets { get; }
        public StyleCollection Styles { get; }
        public WorkbookSettings Settings { get; } = new WorkbookSettings();

        /// <summary>A name ending in .pdf gets the PDF stand-in; any other name the workbook's own format (.xlsx or .xls, as opened).</summary>
        public void Save(string fileName) => Save(fileName, Path.GetExtension(fileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase));

        public void Save(string fileName, PdfSaveOptions options) => Save(fileName, true);

        private void Save(string fileName, bool pdf)
        {
            var ms = new MemoryStream();
            if (pdf) PdfStandIn.Write(this, ms);
            else
            {
                for (int i = 0; i < Book.NumberOfSheets; i++) Book.GetSheetAt(i).ForceFormulaRecalculation = true;   // formulas are worked out on opening
                Book.Write(ms, true);
            }
            File.WriteAllBytes(fileName, ms.ToArray());
        }
    }

    public class WorkbookSettings
    {
        public bool AutoCompressPictures { get; set; } = true;
    }

    public class PdfSaveOptions
    {
        public bool AllColumnsInOnePagePerSheet { get; set; }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook owner;
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        internal WorksheetCollection(Workbook owner)
        {
            this.owner = owner;
            for (int i = 0; i < owner.Book.NumberOfSheets; i++) sheets.Add(new Worksheet(owner, owner.Book.GetSheetAt(i)));
        }

        public Worksheet this[int index] => sheets[index];

        public int ActiveSheetIndex
        {
            get => owner.Book.ActiveSheetIndex;
            set { owner.Book.SetActiveSheet(value); owner.Book.SetSelectedTab(value); }
        }

        /// <summary>Copies the sheet (cells, styles, merges, pictures) to the end of the workbook; returns the new index.</summary>
        public int AddCopy(int sheetIndex)
        {
            // NPOI cannot clone an .xlsx sheet that holds links: they are taken off, and put back on both sheets.
            var links = owner.Book.GetSheetAt(sheetIndex) is XSSFSheet xs ? xs.GetHyperlinkList().Cast<XSSFHyperlink>().ToList() : new List<XSSFHyperlink>();
            foreach (var h in links) ((XSSFSheet)owner.Book.GetSheetAt(sheetIndex)).RemoveHyperlink(h.FirstRow, h.FirstColumn);
            ISheet copy = owner.Book.CloneSheet(sheetIndex);
            foreach (var h in links) { ((XSSFSheet)owner.Book.GetSheetAt(sheetIndex)).AddHyperlink(h); ((XSSFSheet)copy).AddHyperlink(new XSSFHyperlink(h)); }
            // NPOI's clone shares the drawing's XML objects with the source: give the copy its own.
            if (copy.DrawingPatriarch is XSSFDrawing drawing)
            {
                var xml = new MemoryStream();
                drawing.GetCTDrawing().Save(xml);   // closes the stream
                var doc = new System.Xml.XmlDocument();
                doc.Load(new MemoryStream(xml.ToArray()));
                var ns = new System.Xml.XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("xdr", "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing");
                ns.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
                ns.AddNamespace("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                drawing.GetCTDrawing().Set(NPOI.OpenXmlFormats.Dml.Spreadsheet.CT_Drawing.Parse(doc, ns));
            }
            copy.IsSelected = false;
            sheets.Add(new Worksheet(owner, copy));
            return sheets.Count - 1;
        }

        public void RemoveAt(int index)
        {
            owner.Book.RemoveSheetAt(index);
            sheets.RemoveAt(index);
            for (int i = 0; i < sheets.Count; i++) owner.Book.GetSheetAt(i).IsSelected = i == owner.Book.ActiveSheetIndex;
        }

        public IEnumerator<Worksheet> GetEnumerator() => sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly ISheet Sheet;
        private Drawing.PictureCollection pictures;

        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            Workbook = workbook;
            Sheet = sheet;
            Cells = new Cells(this);
            Hyperlinks = new HyperlinkCollection(this);
        }

        internal Workbook Workbook { get; }
        public Cells Cells { get; }
        public HyperlinkCollection Hyperlinks { get; }
        public Drawing.PictureCollection Pictures => pictures ?? (pictures = new Drawing.PictureCollection(this));

        public bool IsSelected { get => Sheet.IsSelected; set => Sheet.IsSelected = value; }

        /// <summary>Tab colour (.xlsx files keep the exact colour, .xls the nearest palette colour).</summary>
        public System.Drawing.Color TabColor
        {
            get => StyleMapper.ReadColor(Workbook, (Sheet as XSSFSheet)?.TabColor, (Sheet as HSSFSheet)?.TabColorIndex ?? 0);
            set
            {
                if (Sheet is XSSFSheet x) x.TabColor = StyleMapper.Xssf(value);
                else if (Sheet is HSSFSheet h) h.TabColorIndex = ((HSSFWorkbook)Workbook.Book).GetCustomPalette().FindSimilarColor(value.R, value.G, value.B).Indexed;
            }
        }

        public string Name
        {
            get => Sheet.SheetName;
            set => Workbook.Book.SetSheetName(Workbook.Book.GetSheetIndex(Sheet), value);
        }
    }
}
