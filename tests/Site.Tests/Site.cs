/*
 * Reaches the site the way its page scripts do: plain GETs, and POSTs of a rowset XML whose outer
 * z:row is the header and whose nested z:rows are the detail lines. Answers are read with Head and
 * Lines, and psql is run for data that no page shows. NewCase and SaveDocument build the test data
 * in order: first a case, then a document with two lines and a BOM under its first line.
 */
using System.Diagnostics;
using System.Text;
using System.Xml.Linq;

namespace Site.Tests;

// The site as its pages' scripts use it: GET and rowset XML posted over HTTP; psql reads what has no page.
static class Site
{
    /// <summary>
    /// The port comes from SITE_PORT or a default, and all page paths are relative to the base
    /// folder.
    /// </summary>
    static readonly HttpClient Http = new()
    {
        BaseAddress = new Uri($"http://127.0.0.1:{Environment.GetEnvironmentVariable("SITE_PORT") ?? "8090"}/fant/CM/")
    };
    public static readonly XNamespace Z = "#RowsetSchema";

    /// <summary>
    /// .Result blocks until the answer arrives, so callers use these helpers synchronously.
    /// </summary>
    public static string Get(string url) => Http.GetStringAsync(url).Result;

    /// <summary>
    /// Header attributes go on the outer z:row and each line becomes a nested z:row; attribute text
    /// is inserted as given, so callers quote and escape it.
    /// </summary>
    public static string Post(string url, string header, params string[] lines) =>
        Http.PostAsync(url, new StringContent(
            $"<xml xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data><z:row {header}>{string.Join("", lines.Select(l => $"<z:row {l}/>"))}</z:row></rs:data></xml>",
            Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;

    // The header row of a rowset answer, its detail rows nested.
    public static XElement Head(string xml) => XDocument.Parse(xml).Descendants(Z + "row").FirstOrDefault();

    public static List<XElement> Lines(string xml) => Head(xml).Elements(Z + "row").ToList();

    public static string Sql(string query)
    {
        // -t drops headers and footers, -A gives unaligned output and -F| sets the field
        // separator, so each row comes back as pipe-separated values.
        var psi = new ProcessStartInfo("psql", ["-h", "127.0.0.1", "-U", "renrato", "-d", "renrato", "-tAF|", "-c", query])
        {
            RedirectStandardOutput = true
        };
        psi.Environment["PGPASSWORD"] = "renrato";
        using var p = Process.Start(psi);
        string output = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        return output;
    }

    public static string NewCase()
    {
        // An 8-character random hex suffix keeps each case number unique.
        string cmno = "T" + Guid.NewGuid().ToString("N")[..8];
        Sql($"insert into acmbacase (cmno, cmname) values ('{cmno}', 'Case {cmno}')");
        return cmno;
    }

    /// <summary>
    /// Builds one detail line; only sort order, description, route type, price and user vary, and
    /// the part number is P- followed by the description.
    /// </summary>
    public static string Line(int sortno, string desc, string route, int price, string user) =>
        $"editmode=\"1\" sortno=\"{sortno}\" partdesc=\"{desc}\" sizes=\"\" cpartno=\"P-{desc}\" usage=\"1\" qty=\"2\" shrate=\"0\" unit=\"pc\" " +
        $"unitrate=\"1\" curcode=\"CNY\" exrate=\"1\" routetype=\"{route}\" batproddays=\"0\" leaddays=\"0\" puprice=\"{price}\" price=\"{price}\" " +
        $"proddays=\"0\" dayqty=\"3\" vendno=\"V1\" shiptono=\"\" remark=\"\" userno=\"{user}\" plugno=\"\" persum=\"0\" fysum=\"0\" devsum=\"0\" " +
        "othsum=\"0\" difflag=\"0\" risk=\"\" account=\"\" yydt=\"2024-02-01\" fidt=\"2024-02-10\" cost=\"20\" dantype=\"0\" lasteditby=\"U01\"";

    // A CM document of case cmno: Shaft (bought, U01) and Gear (made, U02), and under Shaft a BOM of
    // Bolt (bought) and Nut (from stock). Returns its number and the Shaft line's seqno.
    public static (string danno, string shaft) SaveDocument(string cmno)
    {
        // Mode 1 with an empty danno creates the document; the answer is ok followed by the new
        // number, which begins with CM.
        string ok = Post("acmCMdoeditItem.aspx?save=1",
            $"danno=\"\" editmode=\"1\" temlen=\"3\" cmno=\"{cmno}\" mendcontent=\"Gear change\" doby=\"U01\" deptno=\"D1\" dayqty=\"5\" " +
            "precost=\"0\" cmgoal=\"less noise\" ifsucceed=\"0\" chkdt=\"\" remark=\"first\" classreg=\"A\" risk=\"1\" createby=\"U01\" lasteditby=\"U01\"",
            Line(1, "Shaft", "$", 10, "U01"), Line(2, "Gear", "#", 5, "U02"));
        Assert.StartsWith("okCM", ok);
        string danno = ok[2..];
        // The first line read back is Shaft, and its seqno is what the BOM save attaches to.
        string shaft = Lines(Get($"acmCMdoeditItem.aspx?danno={danno}"))[0].Attribute("seqno").Value;
        // save=3 stores BOM lines under the line given by oseqno; Bolt's quantity is raised to 3,
        // and Nut has an empty route type.
        Assert.Equal("ok" + danno, Post("acmCMdoeditItem.aspx?save=3",
            $"temlen=\"3\" oseqno=\"{shaft}\" danno=\"{danno}\" lbomkey=\"001\" partno=\"{cmno}\"",
            Line(1, "Bolt", "$", 4, "U02").Replace("qty=\"2\"", "qty=\"3\""), Line(2, "Nut", "", 4, "U02")));
        return (danno, shaft);
    }
}
