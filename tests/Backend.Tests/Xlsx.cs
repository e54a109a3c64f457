using System.IO.Compression;
using System.Net.Http;
using System.Security;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests;

/// <summary>A workbook an export wrote, read from its zip: each sheet's cell texts by reference ("B5"), in workbook order;
/// and Sheet, the one-sheet workbook an import reads.</summary>
sealed class Xlsx
{
    static readonly HttpClient http = new HttpClient();
    static readonly XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main",
        rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships", pkg = "http://schemas.openxmlformats.org/package/2006/relationships";
    public readonly List<(string Name, Dictionary<string, string> Cells)> Sheets = new();

    public Xlsx(byte[] bytes)
    {
        using var zip = new ZipArchive(new MemoryStream(bytes));
        XDocument Part(string path) { using var s = zip.GetEntry(path).Open(); return XDocument.Load(s); }
        var shared = zip.GetEntry("xl/sharedStrings.xml") == null ? new List<string>()
            : Part("xl/sharedStrings.xml").Root.Elements(main + "si").Select(si => string.Concat(si.Descendants(main + "t").Select(t => t.Value))).ToList();
        var targets = Part("xl/_rels/workbook.xml.rels").Root.Elements(pkg + "Relationship").ToDictionary(r => (string)r.Attribute("Id"), r => ((string)r.Attribute("Target")).TrimStart('/'));
        foreach (var sheet in Part("xl/workbook.xml").Root.Descendants(main + "sheet"))
        {
            string target = targets[(string)sheet.Attribute(rel + "id")];
            var cells = Part(target.StartsWith("xl/") ? target : "xl/" + target).Descendants(main + "c").ToDictionary(c => (string)c.Attribute("r"), c =>
                (string)c.Attribute("t") == "s" ? shared[(int)c.Element(main + "v")] : (string)c.Attribute("t") == "inlineStr" ? c.Element(main + "is").Value
                : c.Element(main + "v")?.Value ?? "=" + c.Element(main + "f")?.Value);
            Sheets.Add(((string)sheet.Attribute("name"), cells));
        }
    }

    /// <summary>The texts of the first sheet's cells, e.g. x["A10", "B10"]; null where a cell is empty.</summary>
    public string[] this[params string[] refs] => Cells(0, refs);

    public string[] Cells(int sheet, params string[] refs) => refs.Select(r => Sheets[sheet].Cells.GetValueOrDefault(r)).ToArray();

    /// <summary>Table rows of the first sheet in any order: Rows("A C", 4, 5) gives the texts of A4 C4 and of A5 C5, each row
    /// joined with "|", sorted.</summary>
    public string[] Rows(string columns, params int[] rows) =>
        rows.Select(r => string.Join("|", this[columns.Split(' ').Select(c => c + r).ToArray()])).Order(StringComparer.Ordinal).ToArray();

    /// <summary>GET a path the program serves (files/Export/..., oss/...).</summary>
    public static HttpResponseMessage Get(Api api, string path) => http.GetAsync(api.BaseUrl + path).Result;

    public static byte[] Download(Api api, string path)
    {
        var response = Get(api, path);
        Assert.True(response.IsSuccessStatusCode, $"GET {path}: {(int)response.StatusCode}");
        return response.Content.ReadAsByteArrayAsync().Result;
    }

    /// <summary>The export file an action answered by name, downloaded from the served export folder and opened.</summary>
    public static Xlsx Export(Api api, string name) => new Xlsx(Download(api, "files/Export/" + Uri.EscapeDataString(name)));

    /// <summary>A one-sheet .xlsx holding the rows as text cells from A1 (an empty text leaves its cell out).</summary>
    public static byte[] Sheet(params string[][] rows)
    {
        const string ns = "http://schemas.openxmlformats.org/", rel = ns + "package/2006/relationships", main = ns + "spreadsheetml/2006/main";
        var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            void Part(string path, string xml) { using var w = new StreamWriter(zip.CreateEntry(path).Open()); w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml); }
            Part("[Content_Types].xml", $"<Types xmlns=\"{ns}package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
            Part("_rels/.rels", $"<Relationships xmlns=\"{rel}\"><Relationship Id=\"rId1\" Type=\"{ns}officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            Part("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{ns}officeDocument/2006/relationships\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
            Part("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{rel}\"><Relationship Id=\"rId1\" Type=\"{ns}officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
            Part("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{main}\"><sheetData>" + string.Concat(rows.Select((row, r) => $"<row r=\"{r + 1}\">"
                + string.Concat(row.Select((v, c) => v == "" ? "" : $"<c r=\"{(char)('A' + c)}{r + 1}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(v)}</t></is></c>")) + "</row>")) + "</sheetData></worksheet>");
        }
        return stream.ToArray();
    }
}
