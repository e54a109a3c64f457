using System.IO.Compression;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests;

/// <summary>A workbook an export wrote, read from its zip: each sheet's cell texts by reference ("B5"), in workbook order.</summary>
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
}
