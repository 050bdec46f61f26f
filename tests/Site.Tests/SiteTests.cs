/*
 * Exercises the case-management pages: each test opens a new case, usually saves a document for
 * it, and then calls item pages with save codes in the query string. The tests check the XML the
 * pages return and the database rows read back with Sql; as the expected strings show, Sql gives
 * columns joined by pipes and rows by newlines. The tests cover document lines and their BOMs,
 * generated affairs, orders and requisitions and their undoing, copying a BOM, end-of-case
 * records, and notices that finish affair lines.
 */
using System.Xml.Linq;
using static Site.Tests.Site;

namespace Site.Tests;

public class SiteTests
{
    [Fact]
    public void CmDocumentSavesLoadsAndKeepsItsBom()
    {
        string cmno = NewCase();
        // SaveDocument gives back the document number and the seqno of its shaft line, whose BOM
        // is read below.
        var (danno, shaft) = SaveDocument(cmno);

        string doc = Get($"acmCMdoeditItem.aspx?danno={danno}");
        Assert.StartsWith("<?xml", doc);
        // The lines are keyed 001 and 002 in sort order, and each carries the case number as its
        // partno.
        Assert.Equal(["001", "002"], Lines(doc).Select(l => l.Attribute("bomkey").Value));
        Assert.All(Lines(doc), l => Assert.Equal(cmno, l.Attribute("partno").Value));
        Assert.Equal("1", Lines(doc)[0].Attribute("havebom").Value);
        Assert.Equal("50", Head(doc).Attribute("precost").Value);

        // save=2 with oseqno returns the BOM under one line; its keys extend that line's key 001.
        var bom = Lines(Get($"acmCMdoeditItem.aspx?save=2&oseqno={shaft}"));
        Assert.Equal(["001-001", "001-002"], bom.Select(b => b.Attribute("bomkey").Value));
        Assert.Equal(["Bolt", "Nut"], bom.Select(b => b.Attribute("partdesc").Value));
        // Two lines that swap their sort numbers swap their keys.
        string Edited(int sortno, XElement b) => Line(sortno, b.Attribute("partdesc").Value, b.Attribute("routetype").Value, 4, "U02")
            .Replace("editmode=\"1\"", $"editmode=\"2\" seqno=\"{b.Attribute("seqno").Value}\"");
        // Edited rebuilds each BOM row with Line and turns it into an edit of that seqno. The
        // save=3 post stores both rows with their sort numbers swapped, and since keys follow sort
        // order, Nut becomes 001-001.
        Assert.Equal("ok" + danno, Post("acmCMdoeditItem.aspx?save=3", $"temlen=\"3\" oseqno=\"{shaft}\" danno=\"{danno}\" lbomkey=\"001\" partno=\"{cmno}\"",
            Edited(2, bom[0]), Edited(1, bom[1])));
        Assert.Equal(["001-001|Nut", "001-002|Bolt"], Lines(Get($"acmCMdoeditItem.aspx?save=2&oseqno={shaft}")).Select(b => b.Attribute("bomkey").Value + "|" + b.Attribute("partdesc").Value));

        // A line deleted takes its BOM along.
        Assert.Equal("ok" + danno, Post("acmCMdoeditItem.aspx?save=1", $"danno=\"{danno}\" editmode=\"0\" temlen=\"3\"", $"editmode=\"3\" sortno=\"1\" seqno=\"{shaft}\""));
        // editmode 3 deletes the shaft line, and no BOM row remains for the document.
        Assert.Equal("0", Sql($"select count(*) from acmcmbom where danno = '{danno}'"));

        // A line with no sort number is numbered 0.
        Assert.Equal("ok" + danno, Post("acmCMdoeditItem.aspx?save=1", $"danno=\"{danno}\" editmode=\"0\" temlen=\"3\" cmno=\"{cmno}\"",
            Line(0, "Pin", "$", 1, "U01").Replace("sortno=\"0\" ", "")));
        // The key is the sort number padded to three digits, so sort 0 gives 000, just as sort 1
        // gives 001.
        Assert.Equal("0|000", Sql($"select sortno, bomkey from acmcmdoi where danno = '{danno}' and partdesc = 'Pin'"));

        // An empty or unknown number and a malformed seqno give an empty rowset.
        Assert.Null(Head(Get("acmCMdoeditItem.aspx?danno=")));
        Assert.Null(Head(Get("acmCMdoeditItem.aspx?danno=CM000000999")));
        Assert.Null(Head(Get("acmCMdoeditItem.aspx?save=2&oseqno=x'--")));
    }

    [Fact]
    public void DocumentGeneratesAffairsOrdersAndRequisitionsAndUndoes()
    {
        string cmno = NewCase();
        var (danno, _) = SaveDocument(cmno);

        // save=4 and save=5 return an empty body when they succeed.
        Assert.Equal("", Get($"acmCMdoeditItem.aspx?save=4&danno={danno}&cmno={cmno}"));
        Assert.Equal("", Get($"acmCMdoeditItem.aspx?save=5&danno={danno}&cmno={cmno}"));
        // Affairs are grouped by doer: each of the two doers gets one affair header with one item.
        Assert.Equal("U01|1\nU02|1", Sql($"select h.doby, count(*) from acmaffairh h join acmaffairi i on i.danno = h.danno where h.orefno = '{danno}' group by h.doby order by 1"));
        string affair = Sql($"select danno from acmaffairh where orefno = '{danno}' and doby = 'U01'");
        var item = Lines(Get($"acmaffairItem.aspx?danno={affair}")).Single();
        // The affair item carries the case number, its planned date and its cost.
        Assert.Equal((cmno, "2024-02-10T00:00:00", "20"), (item.Attribute("cmno").Value, item.Attribute("predate").Value, item.Attribute("pcost").Value));
        // The generation calls also made a purchase order for P-Bolt and a production order for
        // P-Gear, both traced back through tranfrom.
        Assert.Equal("P-Bolt|3|12", Sql($"select cpartno, qty, i.psum from apupurh h join apupuri i on i.puno = h.puno where tranfrom = '{danno}'"));
        Assert.Equal("P-Gear|2024-02-01", Sql($"select cpartno, sdate from apdprodh h join apdprodi i on i.pdno = h.pdno where tranfrom = '{danno}'"));

        // What is already ordered is not requested again: only the Nut, from stock.
        Assert.Equal("", Get($"acmCMdoeditItem.aspx?save=7&danno={danno}&cmno={cmno}&pdate=2024-03-01&pstyle=1"));
        Assert.Equal("1|P-Nut|2|2024-02-03 00:00:00", Sql($"select reqtype, partno, reqqty, duedt from apdreqmath h join apdreqmati i on i.reqmat_no = h.reqmat_no where odno = '{danno}'"));

        // save=6 removes the generated affairs, purchase orders and production orders; an unknown
        // document still answers ok.
        Assert.Equal("ok", Get($"acmCMdoeditItem.aspx?save=6&danno={danno}"));
        Assert.Equal("0|0|0", Sql($"select (select count(*) from acmaffairh where orefno = '{danno}'), (select count(*) from apupurh where tranfrom = '{danno}'), (select count(*) from apdprodi where orefno = '{danno}')"));
        Assert.Equal("ok", Get("acmCMdoeditItem.aspx?save=6&danno=CM000000999"));

        // Generations and recounts give their database connections back.
        const string connections = "select count(*) from pg_stat_activity where datname = 'renrato'";
        // Counts database sessions before the loop; ten rounds of three calls, thirty requests in
        // all, must not raise the count by more than five.
        int before = int.Parse(Sql(connections));
        for (int i = 0; i < 10; i++)
        {
            Get($"acmCMdoeditItem.aspx?save=5&danno=CM000000999&cmno={cmno}");
            Get($"acmCMdoeditItem.aspx?save=7&danno=CM000000999&cmno={cmno}&pdate=2024-03-01&pstyle=1");
            Get($"acmEndCaseItem.aspx?save=2&cmno={cmno}");
        }
        Assert.InRange(int.Parse(Sql(connections)), 0, before + 5);
    }

    [Fact]
    public void OpenBomCopiesAnotherDocumentsBom()
    {
        string cmno = NewCase();
        var (from, _) = SaveDocument(cmno);
        // A document posted with an empty danno gets a new number; the reply is ok followed by
        // that number, so [2..] keeps only the number.
        string to = Post("acmCMdoeditItem.aspx?save=1",
            $"danno=\"\" editmode=\"1\" temlen=\"3\" cmno=\"{cmno}\" mendcontent=\"Lin's copy\" doby=\"U01\" deptno=\"D1\" dayqty=\"1\" precost=\"0\" " +
            "cmgoal=\"\" ifsucceed=\"0\" chkdt=\"\" remark=\"\" classreg=\"\" risk=\"0\" createby=\"U01\" lasteditby=\"U01\"",
            Line(1, "Shaft", "$", 10, "U01").Replace("yydt=\"2024-02-01\"", "yydt=\"\"").Replace("dantype=\"0\"", "dantype=\"\""))[2..];
        // A quote in a text; an empty date or number is read as SQL Server reads it.
        Assert.Equal("Lin's copy|1900-01-01 00:00:00|0", Sql($"select mendcontent, yydt, dantype from acmcmdoh h join acmcmdoi i using (danno) where danno = '{to}'"));

        // save=bom copies the BOM of the first document under the new document's line and records
        // userNo as the creator of every copied row.
        Assert.Equal("", Get($"acmCMdoeditItem.aspx?save=bom&danno={to}&openbom={from}&userNo=U02"));
        string shaft = Lines(Get($"acmCMdoeditItem.aspx?danno={to}"))[0].Attribute("seqno").Value;
        var bom = Lines(Get($"acmCMdoeditItem.aspx?save=2&oseqno={shaft}"));
        Assert.Equal(["Bolt|U02", "Nut|U02"], bom.Select(b => b.Attribute("partdesc").Value + "|" + b.Attribute("createby").Value));
    }

    [Fact]
    public void EndCaseSavesConfirmsTheCaseAndRecounts()
    {
        string cmno = NewCase();
        var (danno, _) = SaveDocument(cmno);
        // These head attributes are shared by the first save and by the edit that follows.
        string head = $"editmode=\"1\" cmno=\"{cmno}\" dodays=\"12\" casefile1=\"report.doc\" casefile2=\"\" docost=\"1250.5\" remarks=\"It's closed\" " +
            "dodt=\"2024-03-05T00:00:00\" doby=\"U01\" ifsucceed=\"1\" createby=\"U01\" lasteditby=\"U01\"";
        // The reply is ok: followed by the new end number, which starts with EC and then the year,
        // month and day of dodt, two digits each.
        string ok = Post("acmEndCaseItem.aspx?save=1", "endno=\"\" " + head,
            "editmode=\"1\" sortno=\"1\" pers_no=\"U02\" summary=\"Noise down\" result=\"ok\" remark=\"\" createby=\"U01\" lasteditby=\"U01\"");
        Assert.StartsWith("ok:EC240305", ok);
        string endno = ok[3..];
        // Replacing 12 with 14 is expected to change dodays, as checked below; an edit returns the
        // same reply as the first save.
        Assert.Equal(ok, Post("acmEndCaseItem.aspx?save=1", $"endno=\"{endno}\" " + head.Replace("editmode=\"1\"", "editmode=\"2\"").Replace("12", "14")));

        string end = Get($"acmEndCaseItem.aspx?endno={endno}");
        // The loaded head brings in the case name, and each line brings in the person's name.
        Assert.Equal(("14", "It's closed", $"Case {cmno}", "1"), (Head(end).Attribute("dodays").Value, Head(end).Attribute("remarks").Value, Head(end).Attribute("cmname").Value, Head(end).Attribute("dook").Value));
        Assert.Equal("Wang|Noise down", string.Join(",", Lines(end).Select(l => l.Attribute("persname").Value + "|" + l.Attribute("summary").Value)));
        // What was loaded is saved back edited.
        string Edited(XElement row) => "editmode=\"2\" " + string.Join(" ", row.Attributes().Select(a => new XAttribute(a.Name.LocalName, a.Name == "result" ? "better" : a.Value)));
        // Edited sends the loaded attributes back as an edit with result set to better; each
        // XAttribute prints as an escaped name="value" pair.
        Assert.Equal(ok, Post("acmEndCaseItem.aspx?save=1", Edited(Head(end)), Edited(Lines(end).Single())));
        Assert.Equal("1|better", Sql($"select sortno, result from acmendcasei where endno = '{endno}'"));

        // save=2 recounts the case: the document takes the end date as chkdt, along with the
        // success flag and counts of 1.
        Assert.Equal("", Get($"acmEndCaseItem.aspx?save=2&cmno={cmno}"));
        var doc = Head(Get($"acmCMdoeditItem.aspx?danno={danno}"));
        Assert.Equal(("2024-03-05 00:00:00", "1", "1", "1"), (doc.Attribute("chkdt").Value, doc.Attribute("ifsucceed").Value, doc.Attribute("docount").Value, doc.Attribute("endcount").Value));
        Assert.Null(Head(Get("acmEndCaseItem.aspx?endno=EC000000999")));
    }

    [Fact]
    public void NoticeFinishesTheAffairLineOnce()
    {
        string cmno = NewCase();
        // An affair with one line for the case is saved; the reply is ok followed by the new
        // number, which starts with AF.
        string ok = Post("acmaffairItem.aspx?save=1",
            "danno=\"\" editmode=\"1\" dodt=\"2024-03-01\" doby=\"U01\" remark=\"Review\" orefno=\"\" createby=\"U01\" lasteditby=\"U01\"",
            $"editmode=\"1\" cmno=\"{cmno}\" busino=\"B01\" sortno=\"1\" predate=\"2024-03-08\" remark=\"drawings\" orefno=\"\" oseqno=\"\" result=\"\" difflag=\"0\" pcost=\"12.5\" createby=\"U01\" lasteditby=\"U01\"");
        Assert.StartsWith("okAF", ok);
        string affair = ok[2..];
        var item = Lines(Get($"acmaffairItem.aspx?danno={affair}")).Single();
        // businame is filled in from busino, and a new item is not yet finished.
        Assert.Equal(("Drawing review", "12.5", "0"), (item.Attribute("businame").Value, item.Attribute("pcost").Value, item.Attribute("finished").Value));

        string head = $"acmtellno=\"\" editmode=\"1\" deptno=\"D1\" cmno=\"{cmno}\" dodt=\"2024-03-09\" duedt=\"2024-03-20\" doby=\"U01\" remark=\"done\" note1=\"\" note2=\"\" createby=\"U01\" lasteditby=\"U01\"";
        // orefno and oseqno tie the notice line to the affair item it finishes.
        string line = $"editmode=\"1\" osortno=\"1\" sortno=\"1\" busino=\"B01\" cmno=\"{cmno}\" finishtime=\"2024-03-09\" duetime=\"2024-03-08\" orefno=\"{affair}\" oseqno=\"{item.Attribute("seqno").Value}\" remark=\"\" result=\"ok\" fcost=\"11\"";
        ok = Post("acmtellItem.aspx?save=1", head, line);
        Assert.StartsWith("ok:CT", ok);
        var tell = Get($"acmtellItem.aspx?acmtellno={ok[3..]}");
        // The saved notice head is marked done (dook 1).
        Assert.Equal(("done", "11", "1"), (Head(tell).Attribute("remark").Value, Lines(tell).Single().Attribute("fcost").Value, Head(tell).Attribute("dook").Value));
        item = Lines(Get($"acmaffairItem.aspx?danno={affair}")).Single();
        // The affair item is now finished, and its findate is the notice line's finishtime.
        Assert.Equal(("1", "2024-03-09T00:00:00"), (item.Attribute("finished").Value, item.Attribute("findate").Value));

        // A second notice on the same affair line is refused.
        Assert.Equal("20", Post("acmtellItem.aspx?save=1", head, line));
        // A notice without a due date.
        ok = Post("acmtellItem.aspx?save=1", head.Replace("duedt=\"2024-03-20\"", "duedt=\"\""));
        // An empty due date is stored as the base date, the same way empty dates are stored
        // elsewhere.
        Assert.Equal("1900-01-01 00:00:00", Sql($"select duedt from acmtellh where acmtellno = '{ok[3..]}'"));
        // An unknown notice number returns no head.
        Assert.Null(Head(Get("acmtellItem.aspx?acmtellno=CT000000999")));
    }
}
