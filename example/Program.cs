/*
 * Sets the library's shared clsGlobal values from the "OAP" connection string in the application
 * config, the station in the first argument and this machine's user, name and network address,
 * then calls the library in turn. It prints the rows UltraLink returns and saves each argument
 * after the date as a flight with blank and zero details. It then reloads and prints each of that
 * date's flights by key, and calls Tracking with status 1 for every request SelectRequest returns.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using OAP;

// The calling program's part: it sets clsGlobal at its start, then uses the library.
// Usage: Example.exe STATION DATE [FLIGHTNO ...]
class Program
{
    static void Main(string[] args)
    {
        string connection = ConfigurationManager.ConnectionStrings["OAP"].ConnectionString;
        clsGlobal.connection_string = connection;
        clsGlobal.bizman.ConnectionString = connection;
        clsGlobal.BaseStation = args[0];
        clsGlobal.UserId = Environment.UserName;
        clsGlobal.Computer = Environment.MachineName;
        // Takes the first adapter address that is neither empty nor all zeros, which passes over
        // the loopback adapter; if no adapter qualifies, Mac is an empty string.
        clsGlobal.Mac = NetworkInterface.GetAllNetworkInterfaces()
            .Select(adapter => adapter.GetPhysicalAddress().ToString())
            .FirstOrDefault(mac => mac.Trim('0').Length > 0) ?? "";
        // The second argument must be exactly yyyy-MM-dd, or ParseExact throws a FormatException.
        DateTime date = DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);

        var bizman = new clsBizman();
        foreach (DataRow row in bizman.UltraLink().Rows)
            Console.WriteLine("workstation: {0} {1} {2}", row["Mac"], row["Computer"], row["BaseStation"]);

        foreach (string flightNo in args.Skip(2))
            if (!bizman.InsertFlight(flightNo, date, "", "", "", "", "", "", "", 0, 0, 0, 0, 0, 0, 0m, 0, 0m, 0m, "", ""))
                Console.WriteLine("flight {0} not saved", flightNo);

        foreach (DataRow row in new clsFlight().GetByDate(date).Rows)
        {
            var flight = new clsFlight();
            // GetByDate gives only rows, so each flight is loaded again through its FlightID
            // before its fields are printed.
            flight.FlightID = Convert.ToInt32(row["FlightID"]);
            if (flight.GetByKey())
                Console.WriteLine("flight: {0} {1:yyyy-MM-dd} {2}", flight.FlightNo, flight.FlightDate, flight.Status);
        }

        foreach (DataRow row in bizman.SelectRequest().Rows)
        {
            Console.WriteLine("request: {0}", row["RequestId"]);
            bizman.Tracking(Convert.ToInt32(row["RequestId"]), DateTime.Now, 1);
        }
    }
}
