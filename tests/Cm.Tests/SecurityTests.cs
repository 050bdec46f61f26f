/*
 * Runs cm's security commands end to end and checks their exit codes, output and error text. The
 * constructor writes a client configuration with a user and server and creates the repository
 * proj. xUnit builds a new instance for each test, so every test starts from its own home folder
 * with that setup, and Dispose deletes the folder. The tests cover ACL entries and inheritance,
 * owners, user activation and passwords typed on standard input, access tokens and the licence
 * query.
 */
namespace Cm.Tests
{
    /// <summary>ACLs, owners, permissions, users, passwords, access tokens and the licence.</summary>
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// One runner per test instance; its Home holds the configuration written by the
        /// constructor.
        /// </summary>
        readonly CmProcess mCm = new CmProcess();

        /// <summary>
        /// Object specs used as ACL and owner targets: the repository and its main branch on the
        /// configured server.
        /// </summary>
        const string Rep = "rep:proj@localhost:8087";
        const string Main = "br:/main@proj@localhost:8087";
        /// <summary>
        /// The operating-system user name; the tests expect it among the listed users and use it as
        /// a second ACL user and owner.
        /// </summary>
        static readonly string Me = Environment.UserName;

        public SecurityTests()
        {
            // The exit codes of these setup calls are not checked, so a failed setup shows up as
            // failures in the later assertions.
            mCm.Run("configure", "--language=en", "--workingmode=upworkingmode",
                "--user=alice", "--password=secret", "--server=localhost:8087");
            mCm.Run("repository", "create", "proj");
        }

        public void Dispose() => mCm.Dispose();

        [Fact]
        public void AclsSetOnServerRepositoryBranchAndSecuredPathShowAsSet()
        {
            // showpermissions prints one padded permission per line, so each line is trimmed
            // before it is compared.
            Assert.Contains("mkbranch", mCm.Run("showpermissions").Out.Split('\n').Select(l => l.Trim()));
            Assert.Equal(0, mCm.Run("acl", "--user=alice", "-allowed=mkbranch", "repserver:localhost:8087").Code);
            // The + prefix adds to the entries already there; the next call's -checkin takes
            // checkin away again, which is why showacl later has no checkin line.
            Assert.Equal(0, mCm.Run("acl", "--user=alice", "-allowed=+read,+checkin", "-denied=rm", Rep).Code);
            Assert.Equal(0, mCm.Run("acl", "--user=alice", "-allowed=-checkin", Rep).Code);
            Assert.Equal(0, mCm.Run("sta", "--user=" + Me, "-allowed=read", Main).Code);
            Assert.Equal(0, mCm.Run("setacl", "--user=alice", "-denied=read", "--branches=/main", "path:/src@proj@localhost:8087").Code);

            // showacl lists each entry as user, permission, yes and the object it comes from, or
            // -- for an entry set on the object itself; the " +" in each pattern allows any run of
            // padding spaces.
            string main = mCm.Run("showacl", Main).Out;
            Assert.Matches(@"alice +mkbranch +yes +repserver:localhost:8087", main);
            Assert.Matches(@"alice +read +yes +rep:proj@localhost:8087", main);
            Assert.Matches(@"alice +rm +yes +rep:proj@localhost:8087", main);
            Assert.DoesNotContain("checkin", main);
            Assert.Matches(Me + @" +read +yes +--", main);
            Assert.Matches(@"alice +read +yes +--", mCm.Run("sa", "--branches=/main", "path:/src@proj@localhost:8087").Out);

            // The ACL id shown is the branch's own, not the last inherited one (C-7).
            string extended = mCm.Run("sa", "--extended", Main).Out;
            Assert.Equal(main.Split('\n')[0].Trim(), extended.Split('\n')[0].Trim());
            Assert.Contains("Creator repserver:localhost:8087", extended);
            Assert.Contains("<CreatorObject>rep:proj@localhost:8087</CreatorObject>", mCm.Run("sa", "--extended", "--xml", Main).Out);

            // A cut ACL keeps its own entries as its own (C-6).
            Assert.Equal(0, mCm.Run("acl", "-cut", Main).Code);
            // After the cut, entries inherited from the server and the repository are gone, while
            // the entry set on the branch itself stays.
            main = mCm.Run("sa", Main).Out;
            Assert.DoesNotContain("alice", main);
            Assert.Matches(Me + @" +read +yes +--", main);

            // Inheriting again from the repository brings its entries back, listed with the
            // repository as their source.
            Assert.Equal(0, mCm.Run("acl", "-inherit=" + Rep, Main).Code);
            Assert.Matches(@"alice +read +yes +rep:proj@localhost:8087", mCm.Run("sa", Main).Out);

            // An unknown user fails with exit code 1 and a single error line, compared whole after
            // trimming.
            var (code, _, err) = mCm.Run("acl", "--user=nobody", "-allowed=read", Rep);
            Assert.Equal((1, "Error: The user or group nobody is unknown."), (code, err.Trim()));
            Assert.Contains("The permission 'flying' does not exist.", mCm.Run("acl", "--user=alice", "-allowed=flying", Rep).Err);
            // showacl with no object spec fails.
            Assert.Equal(1, mCm.Run("showacl").Code);
        }

        [Fact]
        public void OwnersAreSetAndShown()
        {
            const string Label = "lb:L1@proj@localhost:8087";
            // A label on changeset 0 adds a fourth kind of object that can take an owner and an
            // ACL.
            mCm.Run("label", "create", Label, "cs:0@proj@localhost:8087");
            // The repository created in the constructor is owned by the configured user.
            Assert.Equal("alice", mCm.Run("showowner", Rep).Out.Trim());
            Assert.Equal(0, mCm.Run("setowner", "--user=" + Me, Rep, Main, Label, "repserver:localhost:8087").Code);
            // so prints one owner per line in the order the specs were given, so four equal lines
            // show that all four targets changed.
            Assert.Equal(new[] { Me, Me, Me, Me },
                mCm.Run("so", Rep, Main, Label, "repserver:localhost:8087").Out.Trim().Split(Environment.NewLine));
            Assert.Equal(0, mCm.Run("acl", "--user=alice", "-allowed=+read", Label).Code);
            Assert.Matches(@"alice +read +yes +--", mCm.Run("sa", Label).Out);
            // The repository owner also appears in repository list through the {repowner} field.
            Assert.Equal($"proj {Me}", mCm.Run("repository", "list", "--format={repname} {repowner}").Out.Trim());
            Assert.Contains("The user or group ghost is unknown.", mCm.Run("sto", "--user=ghost", Rep).Err);
        }

        [Fact]
        public void UsersAreListedDeactivatedActivatedAndChangeTheirPassword()
        {
            // The operating-system user is listed first, then the configured user, one per line.
            Assert.Equal(new[] { Me, "alice" }, mCm.Run("lu", "--onlyusers").Out.Trim().Split(Environment.NewLine));
            Assert.Equal("User alice deactivated.", mCm.Run("du", "alice").Out.Trim());
            // The filter matches part of the name regardless of case: LIC here and lic below
            // select the same user.
            Assert.Equal("alice (deactivated)", mCm.Run("listusers", "--filter=LIC").Out.Trim());
            Assert.Equal(0, mCm.Run("activateuser", "alice").Code);
            Assert.Equal("alice", mCm.Run("lu", "--filter=lic").Out.Trim());
            Assert.Contains("The user nobody does not exist.", mCm.Run("au", "nobody").Err);
            // Deactivating an unknown name fails, and the error points to --nosolveuser.
            Assert.Contains("--nosolveuser", mCm.Run("deactivateuser", "nobody").Err);
            // With --nosolveuser the name is not checked against known users; this call goes to
            // another server, where the next line expects the user to be activated.
            mCm.Run("du", "--nosolveuser", "bob", "--server=localhost:9097");
            Assert.Equal("User bob activated.", mCm.Run("au", "bob", "--server=localhost:9097").Out.Trim());

            // passwd and cp read three lines from standard input: the current password, the new
            // one and its repetition. A wrong current password is reported as not correct.
            Assert.Contains("not correct", mCm.RunIn(mCm.Home, "wrong\nnew\nnew\n", "passwd").Err);
            // A repetition that differs from the new password fails with code 1.
            Assert.Equal(1, mCm.RunIn(mCm.Home, "secret\nnew\nother\n", "cp").Code);
            Assert.Contains("The password was changed.", mCm.RunIn(mCm.Home, "secret\nnew\nnew\n", "passwd").Out);
            // The password set just before is now the current one, and the long command name
            // accepts it.
            Assert.Equal(0, mCm.RunIn(mCm.Home, "new\nnewer\nnewer\n", "changepassword").Code);
        }

        [Fact]
        public void AccessTokensAreCreatedListedRevealedAndRevoked()
        {
            Assert.Contains("build machine", mCm.Run("accesstoken", "create", "build machine").Out);
            // --format={id} prints only the id, which the later calls reuse.
            string id = mCm.Run("accesstoken", "create", "ci", "--format={id}").Out.Trim();
            // The second list line belongs to the second token created, and its owner is the
            // configured user.
            Assert.Equal($"{id} ci alice", mCm.Run("accesstoken", "list", "--format={id} {description} {owner}").Out.Trim().Split(Environment.NewLine)[1]);

            // reveal prints the token as 64 lowercase hexadecimal characters.
            Assert.Matches("^[0-9a-f]{64}$", mCm.Run("accesstoken", "reveal", id).Out.Trim());
            Assert.Equal(0, mCm.Run("accesstoken", "revoke", id).Code);
            Assert.DoesNotContain(id, mCm.Run("accesstoken", "list").Out);
            // Once revoked, the token can no longer be revealed.
            Assert.Contains("does not exist", mCm.Run("accesstoken", "reveal", id).Err);
        }

        [Fact]
        public void LicenseInfoReportsTheRefusal()
        {
            // The licence query fails with exit code 1 and this exact message for the configured
            // server.
            var (code, _, err) = mCm.Run("li");
            Assert.Equal((1, "Error: The licence server of localhost:8087 refused the request: there is no valid licence."),
                (code, err.Trim()));
        }
    }
}
