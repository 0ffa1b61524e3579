using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DataAccess;
using Xunit;

namespace PriroNex.Tests
{
    public enum Lane { Red = 1, Blue = 2 }

    // mapped by attributes; the auto-value key is the LAST property (the trailing-comma case)
    [DatabaseTable(TableName = "pn_athlete")]
    public class Athlete
    {
        [DatabaseColumn(ColumnName = "athlete_name")] public string Name { get; set; }
        [DatabaseColumn] public double? Time { get; set; }
        [DatabaseColumn] public Lane Lane { get; set; }
        [DatabaseColumn(ColumnName = "athlete_id", IsIdentifier = true, IsAutoValue = true)] public int Id { get; set; }
    }

    // same table, one property the table lacks: mapping throws
    [DatabaseTable(TableName = "pn_athlete")]
    public class AthleteWrong
    {
        [DatabaseColumn(ColumnName = "athlete_name")] public string Name { get; set; }
        [DatabaseColumn] public string Missing { get; set; }
    }

    // same table, no identifier: Update has no row to pick
    [DatabaseTable(TableName = "pn_athlete")]
    public class AthleteNoKey
    {
        [DatabaseColumn(ColumnName = "athlete_name")] public string Name { get; set; }
    }

    // mapped by convention: table = class name, <Type>ID = key + auto-value
    public class PnRun
    {
        public string Bib { get; set; }
        public int Rank { get; set; }
        public DateTime? Start { get; set; }
        public long PnRunID { get; set; }
    }

    public class DataAccessProviderTests : IDisposable
    {
        static readonly string MySqlCs = Environment.GetEnvironmentVariable("PRIRONEX_TEST_MYSQL");
        readonly string dir = Directory.CreateTempSubdirectory("prironex-da").FullName;
        DataAccessProvider dap;

        // MariaDB runs when .ci/run exported its connection string; under CI=true a missing one fails the tests
        public static IEnumerable<object[]> Dbs()
        {
            yield return new object[] { "sqlite" };
            if (MySqlCs != null || Environment.GetEnvironmentVariable("CI") == "true") yield return new object[] { "mysql" };
        }

        DataAccessProvider Open(string db) => dap = db == "sqlite"
            ? new DataAccessProvider("Data Source=" + Path.Combine(dir, "t.db"), DatabaseType.SQLite)
            : new DataAccessProvider(MySqlCs ?? throw new InvalidOperationException(
                "PRIRONEX_TEST_MYSQL is not set: run .ci/run, which starts MariaDB and exports it"), DatabaseType.MySql);

        static string AutoKey(string db) => db == "sqlite" ? "INTEGER PRIMARY KEY AUTOINCREMENT" : "BIGINT AUTO_INCREMENT PRIMARY KEY";

        void Exec(string sql) => Assert.NotNull(dap.ExecuteNonQuery(sql));

        int Count(string table) => Convert.ToInt32(dap.ExecuteScalar("SELECT COUNT(*) FROM " + table));

        public void Dispose()
        {
            dap?.CloseConnection();
            Directory.Delete(dir, true);
        }

        [Theory, MemberData(nameof(Dbs))]
        public void Connects(string db)
        {
            Open(db);
            Assert.True(dap.IsConnected);
            if (db == "sqlite") Assert.Equal(Path.Combine(dir, "t.db"), dap.FileName);
            else Assert.Equal("prironex_test", dap.DatabaseName);
            dap.CreateConnection().Dispose(); // a further connection leaves the open one alone
            Assert.True(dap.IsConnected);
            dap.CloseConnection();
            Assert.False(dap.IsConnected);
        }

        [Theory, MemberData(nameof(Dbs))]
        public void RawQueries(string db)
        {
            Open(db);
            Exec("DROP TABLE IF EXISTS pn_raw");
            Exec("CREATE TABLE pn_raw (name VARCHAR(20), score INT)");
            Assert.Equal(1, dap.ExecuteNonQuery("INSERT INTO pn_raw VALUES ('b', 2)"));
            var p = new List<IDataParameter> { dap.CreateParameter("@n", DbType.String, "a"), dap.CreateParameter("@s", DbType.Int32, null) };
            Assert.Equal(1, dap.ExecuteNonQuery("INSERT INTO pn_raw VALUES (@n, @s)", p));
            Assert.Equal(2, Count("pn_raw"));
            Assert.Equal("b", dap.ExecuteScalar("SELECT name FROM pn_raw WHERE score = 2"));

            IDbCommand cmd = null; IDataReader rdr = null;
            Assert.True(dap.ExecuteReader("SELECT name, score FROM pn_raw ORDER BY name", ref cmd, ref rdr));
            var rows = new List<string>();
            using (cmd) using (rdr) while (rdr.Read()) rows.Add(rdr.GetString(0) + (rdr.IsDBNull(1) ? "-" : rdr[1].ToString()));
            Assert.Equal(new[] { "a-", "b2" }, rows);
        }

        [Theory, MemberData(nameof(Dbs))]
        public void ReaderAndScalarRefuseWrites(string db)
        {
            Open(db);
            Exec("DROP TABLE IF EXISTS pn_guard");
            Exec("CREATE TABLE pn_guard (name VARCHAR(20))");
            IDbCommand cmd = null; IDataReader rdr = null;
            Assert.False(dap.ExecuteReader("INSERT INTO pn_guard VALUES ('x')", ref cmd, ref rdr));
            Assert.Null(rdr);
            Assert.Null(dap.ExecuteScalar("INSERT INTO pn_guard VALUES ('x')"));
            Assert.Equal(0, Count("pn_guard"));
        }

        [Theory, MemberData(nameof(Dbs))]
        public void AttributeEntityCrud(string db)
        {
            Open(db);
            Exec("DROP TABLE IF EXISTS pn_athlete");
            Exec("CREATE TABLE pn_athlete (athlete_id " + AutoKey(db) + ", athlete_name VARCHAR(40), Time DOUBLE, Lane INT)");
            Assert.Equal(1, dap.Insert(new Athlete { Name = "Ann", Time = 12.5, Lane = Lane.Blue }));
            Assert.Equal(1, dap.Insert(new Athlete { Name = "Bob" })); // NULL time

            var all = dap.SelectAll<Athlete>().OrderBy(a => a.Id).ToList();
            Assert.Equal(new[] { "Ann", "Bob" }, all.Select(a => a.Name));
            Assert.True(all[0].Id > 0 && all[1].Id > all[0].Id);
            Assert.Equal((12.5, Lane.Blue), (all[0].Time.Value, all[0].Lane));
            Assert.Null(all[1].Time);

            Athlete bob = Assert.Single(dap.Select<Athlete>(a => a.Name == "Bob"));
            bob.Time = 9.75;
            Assert.Equal(1, dap.Update(bob));
            Assert.Equal(9.75, dap.SelectAll<Athlete>("WHERE athlete_name = 'Bob'").Single().Time);
            Assert.Equal(1, dap.Update<Athlete>(a => a.Name == "Ann", a => a.Lane = Lane.Red));
            Assert.Equal(Lane.Red, dap.Select<Athlete>(a => a.Name == "Ann").Single().Lane);
            Assert.Equal(0, dap.Update(new AthleteNoKey { Name = "Zed" })); // no WHERE: no row is written

            Assert.Equal(1, dap.Delete(bob));
            Assert.Equal("Ann", Assert.Single(dap.SelectAll<Athlete>()).Name);
        }

        [Theory, MemberData(nameof(Dbs))]
        public void ConventionEntityCrud(string db)
        {
            Open(db);
            Exec("DROP TABLE IF EXISTS PnRun");
            Exec("CREATE TABLE PnRun (PnRunID " + AutoKey(db) + ", Bib VARCHAR(10), `Rank` INT, Start DATETIME)");
            var start = new DateTime(2024, 3, 1, 10, 30, 0);
            Assert.Equal(1, dap.Insert(new PnRun { Bib = "7", Rank = 2, Start = start }));
            Assert.Equal(1, dap.Insert("PnRun", new PnRun { Bib = "9", Rank = 1 }));

            Assert.Equal(new[] { "9", "7" }, dap.SelectAll<PnRun>().OrderBy(r => r.Rank).Select(r => r.Bib));
            PnRun seven = Assert.Single(dap.Select<PnRun>(r => r.Bib == "7"));
            Assert.Equal(start, seven.Start);
            Assert.Null(dap.Select<PnRun>(r => r.Bib == "9").Single().Start);

            seven.Rank = 3;
            Assert.Equal(1, dap.Update(seven));
            Assert.Equal(3, dap.SelectAll<PnRun>().Single(r => r.PnRunID == seven.PnRunID).Rank);
            Assert.Equal(1, dap.Delete<PnRun>(r => r.Bib == "9"));
            Assert.Equal(1, Count("PnRun"));
        }

        [Theory, MemberData(nameof(Dbs))]
        public void FailedMappingDoesNotBlockTheConnection(string db)
        {
            Open(db);
            Exec("DROP TABLE IF EXISTS pn_athlete");
            Exec("CREATE TABLE pn_athlete (athlete_id " + AutoKey(db) + ", athlete_name VARCHAR(40), Time DOUBLE, Lane INT)");
            Assert.Equal(1, dap.Insert(new Athlete { Name = "Ann" }));
            Assert.ThrowsAny<Exception>(() => dap.SelectAll<AthleteWrong>());
            Assert.Equal(1, dap.ExecuteNonQuery("UPDATE pn_athlete SET Time = 1"));
            Assert.Equal(1, Count("pn_athlete"));
        }

        [Theory, MemberData(nameof(Dbs))]
        public void BadConnectionStringThrows(string db)
        {
            if (db == "sqlite")
            {
                Assert.ThrowsAny<Exception>(() => new DataAccessProvider("Data Source=" + Path.Combine(dir, "no", "such.db") + ";Mode=ReadWrite", DatabaseType.SQLite));
                Assert.ThrowsAny<Exception>(() => new DataAccessProvider("no connection string", DatabaseType.SQLite));
            }
            else
            {
                Open(db);
                Assert.ThrowsAny<Exception>(() => new DataAccessProvider(MySqlCs + ";Pwd=wrong", DatabaseType.MySql));
                Assert.ThrowsAny<Exception>(() => new DataAccessProvider("Server=127.0.0.1;Port=1;Uid=x;SslMode=Disabled", DatabaseType.MySql));
            }
        }
    }
}
