/*
 * Checks the web site's pages over HTTP. Query-string values must be echoed into inputs with HTML
 * encoding, and titles and labels must be shown. The document pages must list the currencies, and
 * edit mode and flow step must follow the document's state. Cases and documents are created with
 * the helpers in Site, and a flow history row is inserted with SQL to move a document past
 * editing.
 */
using static Site.Tests.Site;

namespace Site.Tests;

// The nine pages: the query-string values, the "CM" labels, the currency lists and the document's edit mode and flow step.
public class PageTests
{
    [Fact]
    public void PagesWithoutFlowShowTheirValuesAndLabels()
    {
        Assert.Contains("<p>Case no. <input name=\"cmno\" value=\"C01\"></p>", Get("acmBAcase.aspx?cmno=C01"));
        Assert.Contains("<title>Business item</title>", Get("acmBAbusieEdit.aspx?busino=B01"));
        Assert.Contains("name=\"busino\" value=\"\"", Get("acmBAbusieEdit.aspx"));
        // Even with an empty danno, cmno is filled from mendno, and the ampersand and quotes come
        // back as &amp; and &quot;.
        string one = Get("acmCMdoeditONE.aspx?editmode=1&danno=&mendno=C01&mendcontent=Gear%20%26%20%22shaft%22&deptno=D1");
        Assert.Contains("name=\"cmno\" value=\"C01\"", one);
        Assert.Contains("name=\"mendcontent\" value=\"Gear &amp; &quot;shaft&quot;\"", one);
        Assert.Contains("<th>Case no.</th><th>Case name</th><th>Documents</th>", Get("acmStatusList.aspx"));
        Assert.Contains("<title>Affairs</title>", Get("acmaffairList.aspx"));
    }

    [Fact]
    public void DocumentPagesListTheCurrenciesAndFollowTheDocumentsState()
    {
        var (danno, shaft) = SaveDocument(NewCase());
        const string currencies = "<option value=\"CNY\" selected>Renminbi</option><option value=\"USD\">US dollar</option>";

        // An existing document opens in mode 2, while the page without a danno opens in mode 1.
        string edit = Get($"acmCMdoedit.aspx?danno={danno}&flowtype=view");
        Assert.Contains(currencies, edit);
        Assert.Contains("<option value=\"USD\">7.1</option>", edit);
        Assert.Contains($"name=\"danno\" value=\"{danno}\"", edit);
        Assert.Contains("name=\"editmode\" value=\"2\"", edit);
        Assert.Contains("name=\"editmode\" value=\"1\"", Get("acmCMdoedit.aspx"));

        string bom = Get($"acmCMdoeditBom.aspx?danno={danno}&doby=U01&seqno={shaft}&bomkey=001&partno=P-Shaft&partdesc=Shaft&editmode=2");
        Assert.Contains(currencies, bom);
        Assert.Contains($"name=\"seqno\" value=\"{shaft}\"> Key <input name=\"bomkey\" value=\"001\"", bom);

        // Once it has passed through the flow the document is only shown.
        Sql($"insert into acmcmdohist values ('{danno}', '1', 'U02', localtimestamp, 'approved')");
        Assert.Contains("name=\"editmode\" value=\"0\"", Get($"acmCMdoedit.aspx?danno={danno}&editmode=2"));
    }

    [Fact]
    public void FlowPagesShowTheFlowStep()
    {
        // A save answers ok followed by the new number, so [2..] removes the ok.
        string ok = Post("acmaffairItem.aspx?save=1", "danno=\"\" editmode=\"1\" dodt=\"2024-03-01\" doby=\"U01\" remark=\"\" orefno=\"\" createby=\"U01\" lasteditby=\"U01\"");
        string affair = Get($"acmaffairedit.aspx?danno={ok[2..]}");
        Assert.Contains("<span id=\"flowstep\">1</span>", affair);
        Assert.Contains("name=\"editmode\" value=\"0\"", affair);

        // The end-case number is the answer with its first three characters removed.
        string endno = Post("acmEndCaseItem.aspx?save=1", $"endno=\"\" editmode=\"1\" cmno=\"{NewCase()}\" dodays=\"1\" casefile1=\"\" casefile2=\"\" " +
            "docost=\"0\" remarks=\"\" dodt=\"2024-03-05\" doby=\"U01\" ifsucceed=\"1\" createby=\"U01\" lasteditby=\"U01\"")[3..];
        string end = Get($"acmEndCaseEdit.aspx?endno={endno}");
        Assert.Contains("<title>End case</title>", end);
        // The end-case page has an empty flow step and opens in mode 2, while the affair opened at
        // step 1 in mode 0.
        Assert.Contains("<span id=\"flowstep\"></span>", end);
        Assert.Contains("name=\"editmode\" value=\"2\"", end);
        Assert.Contains("name=\"editmode\" value=\"1\"", Get("acmEndCaseEdit.aspx"));
    }
}
