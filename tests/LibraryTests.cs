/*
 * Tests clsBizman and clsFlight against one server process that the Server fixture shares with
 * every test in the class, so rows written by one test remain visible to the others. Scalar writes
 * and reads rows directly on a connection of its own, and Record saves a flight with fixed details
 * through InsertFlight. Each test compares what the library returns or stores with those rows and
 * with the workstation values the fixture put in clsGlobal.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using OAP;
using Xunit;

namespace OAP.Tests
{
    /// <summary>The calls of the library, each run against the SQL Server stand-in.</summary>
    public class LibraryTests : IClassFixture<Server>
    {
        /// <summary>Runs parameterised SQL on a connection of its own and gives the first value.</summary>
        static object Scalar(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(clsGlobal.connection_string))
            using (var command = new SqlCommand(sql, connection))
            {
                // Values bind by position to @p0, @p1 and so on, matching the names written in the
                // SQL text.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        static bool Record(string flightNo, DateTime date, decimal bagKgs)
        {
            return new clsBizman().InsertFlight(flightNo, date, "A6-EAA", "B777", "DXB-LHR", "08:00", "08:10", "08:05", "08:20",
                100, 5, 2, 8, 30, 120, bagKgs, 4, 250.75m, 10m, "B12", "G7");
        }

        [Fact]
        public void UltraLinkRegistersTheWorkstationOnce()
        {
            Assert.NotNull(new clsBizman().UltraLink());
            DataTable rows = new clsBizman().UltraLink();

            // UltraLink is called twice, and the test expects exactly one row, holding the
            // workstation values the fixture set.
            DataRow row = Assert.Single(rows.Rows.Cast<DataRow>());
            Assert.Equal("00-11-22-33-44-55", row["Mac"]);
            Assert.Equal("PC1", row["Computer"]);
            Assert.Equal("DXB", row["BaseStation"]);
        }

        [Fact]
        public void SelectRequestGivesTheStationsRequestsAndEachCallFailsWithoutServer()
        {
            // The INSERT and the MAX run in one batch, so first is the new DXB request's id. The
            // LHR request must not appear, since the fixture's station is DXB.
            int first = Convert.ToInt32(Scalar("INSERT INTO Request (BaseStation) VALUES (@p0); SELECT MAX(RequestId) FROM Request", "DXB"));
            Scalar("INSERT INTO Request (BaseStation) VALUES (@p0)", "LHR");

            DataTable requests = new clsBizman().SelectRequest();
            Assert.Equal(new[] { first }, requests.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["RequestId"])));

            // The shared bizman is closed and pointed at a port that FreePort left with nothing
            // listening. Each call is then expected to return null or false rather than throw, and
            // finally restores the reachable string for the later tests.
            string reachable = clsGlobal.bizman.ConnectionString;
            clsGlobal.bizman.Close();
            clsGlobal.bizman.ConnectionString = Server.ConnectionString(Server.FreePort());
            try
            {
                Assert.Null(new clsBizman().SelectRequest());
                Assert.False(Record("EK404", new DateTime(2026, 12, 14), 0m));
                Assert.False(new clsBizman().Tracking(42, new DateTime(2026, 12, 14), 3));
            }
            finally
            {
                clsGlobal.bizman.ConnectionString = reachable;
            }
        }

        [Fact]
        public void GetByDateListsTheDaysFlightsLeavingOutCancelled()
        {
            var day = new DateTime(2026, 12, 14);
            Record("EK001", day, 0m);
            Record("EK002", day, 0m);
            Record("EK003", day.AddDays(1), 0m);
            // EK002 is marked CNX and EK003 falls on the next day, so only EK001 is expected back.
            Scalar("UPDATE Flight SET Status = @p0 WHERE FlightNo = @p1", "CNX", "EK002");

            DataTable flights = new clsFlight().GetByDate(day);

            Assert.Equal(new[] { "EK001" }, flights.Rows.Cast<DataRow>().Select(row => row["FlightNo"]));
        }

        [Fact]
        public void GetByKeyLoadsEveryFieldOfTheRowOrFalse()
        {
            var day = new DateTime(2026, 12, 20);
            Assert.True(Record("QR100", day, 12.5m));
            var flight = new clsFlight();
            // Record returns no id, so the key is taken from GetByDate's first row for that day.
            flight.FlightID = Convert.ToInt32(new clsFlight().GetByDate(day).Rows[0]["FlightID"]);

            Assert.True(flight.GetByKey());
            Assert.Equal(ConnectionState.Closed, flight.cnnCls.State);
            Assert.Equal(new object[] { "QR100", day, "A6-EAA", "B777", "DXB-LHR", "08:00", "08:10", "08:05", "08:20", "B12", "G7" },
                new object[] { flight.FlightNo, flight.FlightDate, flight.ACRegNo, flight.ACType, flight.Route, flight.ScheduledTime,
                    flight.ActualTime, flight.EstimatedTime, flight.ChockTime, flight.ParkingBay, flight.Gate });
            Assert.Equal(new[] { 100, 5, 2, 8, 30, 120, 4 },
                new[] { flight.ADL, flight.CHD, flight.INF, flight.F, flight.C, flight.BagPcs, flight.CgoPcs });
            Assert.Equal(new[] { 12.5m, 250.75m, 10m }, new[] { flight.BagKgs, flight.CgoKgs, flight.TransferKgs });
            // Record never passes these fields, so GetByKey is expected to load their default
            // values.
            Assert.Equal(new object[] { "A", "PAX", "---", "OPN", "USR", -1 },
                new object[] { flight.ArrDep, flight.FlightType, flight.FlightNature, flight.Status, flight.Source, flight.LinkedFlight });

            // A row with only its number and date set is expected to load its counts and weights
            // as zero.
            flight.FlightID = Convert.ToInt32(Scalar("INSERT INTO Flight (FlightNo, FlightDate) VALUES (@p0, @p1); SELECT MAX(FlightID) FROM Flight", "QR101", day));
            Assert.True(flight.GetByKey());
            Assert.Equal(new[] { 0, 0 }, new[] { flight.ADL, flight.BagPcs });
            Assert.Equal(0m, flight.BagKgs);

            var missing = new clsFlight();
            missing.FlightID = 999999;
            // An unknown key gives false and leaves the new object's defaults in place, such as
            // Status OPN.
            Assert.False(missing.GetByKey());
            Assert.Equal("OPN", missing.Status);

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // ar-SA uses the Um Al-Qura calendar by default, so this checks that the default
            // FlightDate does not depend on the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ar-SA");
            try
            {
                Assert.Equal(new DateTime(1990, 1, 1), new clsFlight().FlightDate);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TrackingWritesTheRowWithThisWorkstation()
        {
            var date = new DateTime(2026, 12, 14, 9, 30, 0);
            Assert.True(new clsBizman().Tracking(42, date, 3));

            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Tracking WHERE RequestId = @p0 AND [Date] = @p1 AND Computer = @p2 " +
                "AND UserId = @p3 AND BaseStation = @p4 AND Status = @p5", 42, date, "PC1", "tester", "DXB", 3)));
        }

        [Fact]
        public void ExecuteSqlCommitsOrRollsBackTheWholeText()
        {
            new clsBizman().UltraLink();

            Assert.True(new clsBizman().ExecuteSQL("INSERT INTO UltraLink (Mac, Computer, BaseStation) VALUES ('SQL-1', 'PC9', 'LHR')"));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM UltraLink WHERE Mac = @p0", "SQL-1")));

            // The second insert repeats TrackingId -5, and the test expects its failure to undo
            // the first insert as well.
            Assert.False(new clsBizman().ExecuteSQL(
                "INSERT INTO Tracking (TrackingId, RequestId) VALUES (-5, 1); INSERT INTO Tracking (TrackingId, RequestId) VALUES (-5, 2)"));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Tracking WHERE TrackingId = @p0", -5)));
        }
    }
}
