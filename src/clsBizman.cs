/*
 * Sends requests, flight inserts, tracking entries, link registrations and raw SQL batches through
 * the one SqlConnection held in clsGlobal.bizman. Every clsBizman shares that same connection
 * object, and each method opens it only if it is closed. The four stored-procedure methods leave
 * it open afterwards. ExecuteSQL closes it in its finally, so the next call reopens it. Station,
 * user, computer and Mac values are read from clsGlobal at call time, so they need to be set
 * before these methods run. Each catch turns the error it caught into null or false and keeps no
 * detail.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace OAP
{
    public class clsBizman
    {
        /// <summary>
        /// Holds a reference to the static clsGlobal.bizman object, not a copy, so opening or
        /// closing it here changes its state for every clsBizman and every other user of that
        /// field.
        /// </summary>
        public SqlConnection cnnCls;
        
        public clsBizman()
        {
            cnnCls = clsGlobal.bizman;
        }

        /// <summary>
        /// Runs the SelectRequest procedure for the current base station and returns its first
        /// result set as a table. Any failure, including a failed Open, gives null rather than an
        /// empty table, so callers need a null check before reading rows.
        /// </summary>
        public DataTable SelectRequest()
        {
            try
            {
                if (cnnCls.State == ConnectionState.Closed) cnnCls.Open();
                
                DataTable dt = new DataTable();
                string SQL = "SelectRequest";
                SqlCommand cmd = new SqlCommand(SQL, cnnCls);
                cmd.CommandType = CommandType.StoredProcedure;

                // An unset BaseStation reaches the procedure as an empty string, not as NULL.
                cmd.Parameters.Add("@BaseStation", SqlDbType.VarChar).Value = clsGlobal.BaseStation;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
                da.Dispose();
                
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The times are passed through as strings exactly as given. Passenger and load counts go
        /// in as Int and weights as Decimal, with the station taken from clsGlobal. It returns
        /// false on any error.
        /// </summary>
        public bool InsertFlight(string FlightNo, DateTime FlightDate, string ACRegNo, string ACType, string Route, string ScheduledTime, string ActualTime, string EstimatedTime, string ChockTime, int ADL, int CHD, int INF, int F, int C, int BagPcs, decimal BagKgs, int CgoPcs, decimal CgoKgs, decimal TransferKgs, string ParkingBay, string Gate)
        {
            try
            {
                if (cnnCls.State == ConnectionState.Closed) cnnCls.Open();
                string SQL = "InsertFlight";
                SqlCommand cmd = new SqlCommand(SQL, cnnCls);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@FlightNo", SqlDbType.VarChar).Value = FlightNo;
                // SmallDateTime stores whole minutes only, so any seconds in FlightDate are
                // rounded away, as described in Tracking below.
                cmd.Parameters.Add("@FlightDate", SqlDbType.SmallDateTime).Value = FlightDate;
                cmd.Parameters.Add("@ACRegNo", SqlDbType.VarChar).Value = ACRegNo;
                cmd.Parameters.Add("@ACType", SqlDbType.VarChar).Value = ACType;
                cmd.Parameters.Add("@Route", SqlDbType.VarChar).Value = Route;
                cmd.Parameters.Add("@ScheduledTime", SqlDbType.VarChar).Value = ScheduledTime;
                cmd.Parameters.Add("@ActualTime", SqlDbType.VarChar).Value = ActualTime;
                cmd.Parameters.Add("@EstimatedTime", SqlDbType.VarChar).Value = EstimatedTime;
                cmd.Parameters.Add("@ChockTime", SqlDbType.VarChar).Value = ChockTime;
                cmd.Parameters.Add("@ADL", SqlDbType.Int).Value = ADL;
                cmd.Parameters.Add("@CHD", SqlDbType.Int).Value = CHD;
                cmd.Parameters.Add("@INF", SqlDbType.Int).Value = INF;
                cmd.Parameters.Add("@F", SqlDbType.Int).Value = F;
                cmd.Parameters.Add("@C", SqlDbType.Int).Value = C;
                cmd.Parameters.Add("@BagPcs", SqlDbType.Int).Value = BagPcs;
                cmd.Parameters.Add("@BagKgs", SqlDbType.Decimal).Value = BagKgs;
                cmd.Parameters.Add("@CgoPcs", SqlDbType.Int).Value = CgoPcs;
                cmd.Parameters.Add("@CgoKgs", SqlDbType.Decimal).Value = CgoKgs;
                cmd.Parameters.Add("@TransferKgs", SqlDbType.Decimal).Value = TransferKgs;
                cmd.Parameters.Add("@BaseStation", SqlDbType.VarChar).Value = clsGlobal.BaseStation;
                cmd.Parameters.Add("@ParkingBay", SqlDbType.VarChar).Value = ParkingBay;
                cmd.Parameters.Add("@Gate", SqlDbType.VarChar).Value = Gate;

                // True means only that no exception was raised. The affected-row count is ignored,
                // so a procedure that inserts nothing still reports success.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Records a status entry for a request, tagged with this workstation, the user and the
        /// station from clsGlobal. It returns false on any error.
        /// </summary>
        public bool Tracking(int RequestId, DateTime Date, int Status)
        {
            try
            {
                if (cnnCls.State == ConnectionState.Closed) cnnCls.Open();
                string SQL = "InsertTracking";
                SqlCommand cmd = new SqlCommand(SQL, cnnCls);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@RequestId", SqlDbType.Int).Value = RequestId;
                // SmallDateTime keeps minutes and covers years 1900 to 2079. For example, 10:15:29
                // is stored as 10:15 and 10:15:30 as 10:16. A Date outside that range fails during
                // ExecuteNonQuery, and the method then returns false.
                cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = Date;
                cmd.Parameters.Add("@Computer", SqlDbType.NVarChar).Value = clsGlobal.Computer;
                cmd.Parameters.Add("@UserId", SqlDbType.VarChar).Value = clsGlobal.UserId;
                cmd.Parameters.Add("@Status", SqlDbType.Int).Value = Status;
                cmd.Parameters.Add("@BaseStation", SqlDbType.VarChar).Value = clsGlobal.BaseStation;
               
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs InsertUltraLink with this machine's Mac, computer name and station, and returns the
        /// result set it selects as a table, or null on any error. When the procedure selects
        /// nothing, the table comes back with no rows.
        /// </summary>
        public DataTable UltraLink()
        {
            try
            {
                if (cnnCls.State == ConnectionState.Closed) cnnCls.Open();
                
                DataTable dt = new DataTable();
                string SQL = "InsertUltraLink";
                SqlCommand cmd = new SqlCommand(SQL, cnnCls);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Mac", SqlDbType.NVarChar).Value = clsGlobal.Mac;
                cmd.Parameters.Add("@Computer", SqlDbType.NVarChar).Value = clsGlobal.Computer;
                cmd.Parameters.Add("@BaseStation", SqlDbType.VarChar).Value = clsGlobal.BaseStation;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
                da.Dispose();

                return dt;
            }
            catch(Exception)
            {
                return null;
            }
        }
 
        /// <summary>
        /// Executes the given text as one command in its own transaction and returns true only
        /// after the commit. A failure rolls back whatever the batch had done.
        /// </summary>
        public bool ExecuteSQL(string SQL)
        {
            SqlCommand cmd = new SqlCommand(SQL,cnnCls);
            // CommandTimeout is in seconds, so 9000 lets the batch run 9000 / 60 = 150 minutes
            // before it is cancelled, which lands in the catch and rolls back.
            cmd.CommandTimeout = 9000;
            // Starts null so the catch can tell whether a transaction was begun. When Open itself
            // fails, there is nothing to roll back.
            SqlTransaction trans = null;
            try
            {
                // The shared connection may be open already from another call; it is opened only
                // when closed, as in the other methods.
                if (cnnCls.State == ConnectionState.Closed) cnnCls.Open();
                trans = cnnCls.BeginTransaction();
                // SqlClient refuses to run a command on a connection that has an open local
                // transaction unless the command is enlisted in that transaction.
                cmd.Transaction = trans;

                cmd.ExecuteNonQuery();

                trans.Commit();

                return true;

            }
            catch
            {
                if (trans != null) trans.Rollback();
                return false;
            }
            finally
            {
                // Closes the shared connection even after a commit, so the next stored-procedure
                // call above has to reopen it.
                cnnCls.Close();

            }
        }
    }
}
