/*
 * Builds a repository with two child branches of /main, a label and an attribute type set on a
 * branch and on a label. Each test then runs find, query or sfo through the cm process and checks
 * its exit code, standard output or standard error. The queries run inside the workspace unless
 * they name the repository. Lines turns multi-row output into an array, so the order of the rows
 * is checked too. xUnit builds a new instance for each test, so the setup runs again every time
 * and the tests share no repository.
 */
using System.Xml.Linq;

namespace Cm.Tests
{
    /// <summary>find, query and showfindobjects over a repository with branches, labels and attributes.</summary>
    public class FindQueryTests : IDisposable
    {
        /// <summary>
        /// One helper per test instance; its Home folder holds the workspace and any files the
        /// tests write.
        /// </summary>
        readonly CmProcess mCm = new CmProcess();
        readonly string mWk;

        public FindQueryTests()
        {
            // The workspace must exist before the Cm calls below, because they all run inside it.
            mWk = Path.Combine(mCm.Home, "wk");
            mCm.Run("repo", "create", "quake");
            mCm.Run("wk", "create", "wk", mWk, "quake");
            // The comments first and second are what the find conditions later match or exclude.
            Cm("br", "br:/main/task1", "-c=first");
            Cm("br", "br:/main/task2", "-c=second");
            Cm("lb", "lb:v1");
            Cm("att", "create", "att:status");
            // Only task1 gets the value done, so the attribute query further down finds one row;
            // the label gets ok.
            Cm("statt", "att:status", "br:/main/task1", "done");
            Cm("statt", "att:status", "lb:v1", "ok");
        }

        public void Dispose() => mCm.Dispose();

        (int Code, string Out, string Err) Cm(params string[] args) => mCm.RunIn(mWk, null, args);

        /// <summary>
        /// Trimming first means a trailing newline gives no empty last row, but an empty output
        /// still gives one empty string.
        /// </summary>
        string[] Lines(string text) => text.Trim().Split(Environment.NewLine);

        [Fact]
        public void FindReturnsTheObjectsThatMeetTheConditionInEachOutputForm()
        {
            // The uppercase pattern still matches the lowercase branch names, task1 drops out on
            // its comment, and /main holds no task at all, so only task2 is left with its parent.
            Assert.Equal(new[] { "/main/task2|/main" }, Lines(Cm("find", "branches", "where",
                "name like '%TASK%' and not (comment = first or changeset > 0)", "--format={name}|{parent}", "--nototal").Out));

            // A new repository has only its root changeset on /main, so exactly one record is
            // counted.
            var (code, output, _) = Cm("find", "changesets", "where", "branch = br:/main", "and", "date > '2000-01-01'");
            Assert.Equal(0, code);
            Assert.Contains("Total records: 1", output);
            // The singular kind and an unquoted date are accepted, and no changeset is older than
            // that date.
            Assert.Contains("Total records: 0", Cm("find", "changeset", "where", "date < 2000-01-01").Out);

            // -x prints XML to standard output; the label was made while the workspace was on
            // /main.
            XDocument labels = XDocument.Parse(Cm("find", "labels", "where", "name=v1", "-x").Out);
            Assert.Equal("/main", labels.Descendants("BRANCH").Single().Value);

            string file = Path.Combine(mCm.Home, "attributes.xml");
            // --xml= writes the XML to the file instead, and --dateformat=yyyy cuts DATE down to
            // the year, which is why it is compared with the current year.
            Assert.Equal(0, Cm("find", "attribute", "where", "value = done", "--xml=" + file, "--dateformat=yyyy").Code);
            XElement attribute = XDocument.Load(file).Descendants("ATTRIBUTE").Single();
            Assert.Equal("status", attribute.Element("TYPE").Value);
            Assert.Equal(DateTime.Now.Year.ToString(), attribute.Element("DATE").Value);

            // Outside a workspace the repository is named in the query.
            Assert.Equal("status", mCm.Run("find", "attributetypes", "on repository 'quake'", "--format={name}", "--nototal").Out.Trim());
            // The root directory is the only directory revision, so the single path printed is /.
            Assert.Equal("/", Cm("find", "revisions", "where", "type = dir", "--format={path}", "--nototal").Out.Trim());

            // The file is added but not checked in; shelveset stores it as shelve 1, whose parent
            // is the root changeset 0.
            File.WriteAllText(Path.Combine(mWk, "a.txt"), "a");
            Cm("add", "a.txt");
            Assert.Equal(0, Cm("shelveset", "-c=wip").Code);
            Assert.Equal("1|0|wip", Cm("find", "shelves", "where", "shelveid = 1", "--format={shelveid}|{parent}|{comment}", "--nototal").Out.Trim());
        }

        [Fact]
        public void FindListsTheMergeLinksAndTheReplicationsIntoARepository()
        {
            // The work on task1 becomes changeset 1, and the merge checked in on /main becomes
            // changeset 2.
            Cm("switch", "br:/main/task1");
            File.WriteAllText(Path.Combine(mWk, "a.txt"), "a");
            Cm("add", "a.txt");
            Cm("ci", "-c=work");
            Cm("switch", "br:/main");
            Cm("merge", "br:/main/task1", "--merge");
            Assert.Equal(0, Cm("ci", "-c=merged").Code);

            // srcbranch is given without br: or the leading slash and still matches; the link is
            // printed from source changeset to destination changeset.
            Assert.Equal("cs:1@quake@localhost:8087 --> cs:2@quake@localhost:8087", Cm("find", "merge", "where",
                "dstchangeset = 2 and srcbranch = main/task1", "--nototal").Out.Trim());
            Assert.Equal("Merge|work|/main", Cm("find", "merges", "where", "dstbranch = br:/main",
                "--format={type}|{srccomment}|{dstbranch}", "--nototal").Out.Trim());
            // Changeset 1 is only ever the source of a merge, never its destination, so nothing
            // matches.
            Assert.Contains("Total records: 0", Cm("find", "merge", "where", "dstchangeset = 1").Out);

            // Both replications into copy, the push and the pull, come from quake, so the log
            // holds two rows naming it while replicationsource gives a single row.
            mCm.Run("repo", "create", "copy");
            mCm.Run("push", "br:/main@quake", "copy");
            mCm.Run("pull", "br:/main/task2@quake", "copy");
            Assert.Equal(new[] { "quake@localhost:8087 False", "quake@localhost:8087 False" }, Lines(mCm.Run("find",
                "replicationlog", "where", "repname = quake on repository 'copy'", "--format={repository}@{server} {package}", "--nototal").Out));
            Assert.Single(Lines(mCm.Run("find", "replicationsource", "on repository 'copy'", "--nototal").Out));
            // Inside the workspace the query runs on quake, which received nothing, so its log is
            // empty.
            Assert.Contains("Total records: 0", Cm("find", "replicationlog").Out);
        }

        [Fact]
        public void MistakesInTheQueryGiveTheirErrors()
        {
            // Each mistake fails at a different stage: an unknown kind, a field the kind lacks, a
            // condition that does not parse, an SQL error from query, and an unknown repository.
            Assert.Contains("'items' is not known", Cm("find", "items").Err);
            Assert.Contains("'size' is not valid for branch", Cm("find", "branch", "where", "size > 1").Err);
            // A condition with nothing after = is a parse error and exits with code 1.
            var (code, _, error) = Cm("find", "labels", "where", "name =");
            Assert.Equal(1, code);
            Assert.Contains("not valid near", error);
            // query hands its text to SQL, so the error names the table that does not exist.
            Assert.Contains("no such table: items", Cm("query", "select * from items").Err);
            Assert.Contains("The repository nosuch was not found.", Cm("find", "branches", "on repository 'nosuch'").Err);
        }

        [Fact]
        public void QueryPrintsTheRowsItsSqlSelects()
        {
            // The words of the query are joined with spaces (C-14).
            Assert.Equal(new[] { "/main/task1;first", "/main/task2;second" }, Lines(Cm("query", "select", "name,", "comment",
                "from", "branch", "where", "name", "like", "'%task%'", "order", "by", "name", "--nocolumnname", "--columnseparator=;").Out));
            // SolveUser turns the user name into the stored owner value for the comparison, and
            // --solveuser=owner turns the owner column back into the name, which the expected row
            // shows.
            string user = Cm("whoami").Out.Trim();
            Assert.Equal(new[] { "/main/task1;" + user }, Lines(Cm("query", "select name, owner from branch where owner = SolveUser(" + user +
                ") and name like '%task1'", "--solveuser=owner", "--nocolumnname", "--columnseparator=;").Out));
        }

        [Fact]
        public void ShowFindObjectsListsTheKindsAndTheirFields()
        {
            // sfo prints one line per kind, reading kind: field, field, and so on.
            string output = Cm("sfo").Out;
            Assert.Contains("branch: id, comment, date, owner, name, parent,", output);
            Assert.Contains("attribute: id, comment, date, owner, type,", output);

            // find takes in a condition every field that sfo lists.
            foreach (string line in Lines(output))
            {
                // kind[0] is the kind and kind[1] its comma-separated fields.
                string[] kind = line.Split(": ");
                // Fields ending in date get a quoted date and all others = 1, joined with or; for
                // a kind with id and date this reads id = 1 or date = '…'.
                string condition = string.Join(" or ", kind[1].Split(", ").Select(f => f + (f.EndsWith("date") ? " = '2000-01-01'" : " = 1")));
                // The kind goes into both tuples, so a failure names the kind whose fields find
                // rejected.
                Assert.Equal((kind[0], 0), (kind[0], Cm("find", kind[0], "where", condition).Code));
            }
        }
    }
}
