/*
 * Holds one flight's details in memory and moves them between the object and the Flight table.
 * Each instance makes its own SqlConnection from clsGlobal.connection_string, unlike clsBizman,
 * which shares one. The constructor calls ResetAll to set defaults. A caller then sets FlightID
 * and calls GetByKey, which overwrites the fields from the matching row, or calls GetByDate, which
 * returns a day's rows as a table without touching the fields. Most string setters turn null into
 * an empty string. Failures come back as false or null, with the message written to the console.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace OAP
{
    public class clsFlight
    {
        public SqlConnection cnnCls;
          
        /// <summary>
        /// The key that GetByKey queries on. Set it through FlightID before the call; it is then
        /// overwritten with the value read back from the row.
        /// </summary>
        private int mvarFlightID;

        
        private string mvarFlightNo;

       
        private int mvarLinkedFlight;

       
        /// <summary>
        /// Defaults to "A", and the setter also turns null into "A" rather than an empty string.
        /// </summary>
        private string mvarArrDep;

       
        private DateTime mvarFlightDate;

        
        private string mvarACRegNo;

       
        private string mvarACType;

        
        private string mvarRoute;

        
        private string mvarCodeShare;

        
        private string mvarSeatmap;

        
        /// <summary>
        /// The times here are kept as text. Nothing in this class parses or checks them, unlike
        /// RealScheduledDateTime and RealActualDateTime, which are DateTime values.
        /// </summary>
        private string mvarScheduledTime;

        
        private string mvarEstimatedTime;

        
        private string mvarActualTime;

        
        private string mvarChockTime;

        
        private string mvarCheckinClosedTime;

        
        private string mvarBoardingTime;

         
        private string mvarBoardingStart;

         
        private string mvarBoardingFinish;

        
        private string mvarFlightType;

        
        private string mvarFlightNature;

        
        /// <summary>
        /// ResetAll never sets this, so it is null on a new object until a caller or GetByKey gives
        /// it a value. GetByKey uses "---" for a NULL column.
        /// </summary>
        private string mvarNatureOfFlight;

        
        private string mvarParkingBay;

        
        private string mvarGate;

        
        private string mvarBooking;

        
        private string mvarWCH;

        
        private string mvarSSR;

        
        private string mvarTotal;

        
        private string mvarFinalLoad;

        
        /// <summary>
        /// Starts as "OPN". GetByDate leaves out rows whose Status is XXX or CNX.
        /// </summary>
        private string mvarStatus;

        
        private string mvarRemarks;

        
        private int mvarMaxBoardingNo;

        
        private string mvarSource;

        
        private string mvarExtraInfo;

        
        private string mvarLastModifiedBy;

        
        private DateTime mvarLastModifiedDate;

        
        private bool mvarHasDelayNotice;

        
        private bool mvarHasCancelNotice;

        
        /// <summary>
        /// After ResetAll this holds the local time of the reset, but after GetByKey reads a NULL
        /// it holds a fixed 1970 date, so an unset notice time looks different in the two cases.
        /// </summary>
        private DateTime mvarDelayNoticeTime;

        
        private DateTime mvarCancelNoticeTime;

        
        /// <summary>
        /// Neither ResetAll nor GetByKey sets this, and its setter keeps null, so it stays null
        /// until a caller assigns it.
        /// </summary>
        private string mvarPax;

       
        private int mvarBagPcs;

        
        /// <summary>
        /// Weights are decimal and counts are int, matching the Decimal and Int parameters that
        /// clsBizman.InsertFlight sends.
        /// </summary>
        private decimal mvarBagKgs;

        
        private int mvarCgoPcs;

        
        private decimal mvarCgoKgs;

        
        private int mvarMailPcs;

        
        private decimal mvarMailKgs;

        
        private int mvarINF;

       
        private int mvarCHD;

        
        private int mvarFOC;

        
        /// <summary>
        /// GetByKey never reads TNS, FreeKgs, TotalPax or Y, so these keep whatever a caller last
        /// put in them. TotalPax is not computed from the other counts anywhere in this class.
        /// </summary>
        private int mvarTNS;

        
        private decimal mvarTransferKgs;

        
        private decimal mvarFreeKgs;

        
        private decimal mvarOffloadKgs;

       
        private int mvarTotalPax;

        
        private int mvarF;

        
        private int mvarC;

        
        private int mvarY;

        
        private int mvarADL;

        
        /// <summary>
        /// No method of this class reads or writes this. Only its property sets it.
        /// </summary>
        private DateTime mvarFlightDateTo;

        
        private string mvarACDoorClose;

        
        /// <summary>
        /// Null on a new object because ResetAll skips it, even though the setter maps null to an
        /// empty string.
        /// </summary>
        private String mvarMode;

        
        private string mvarUserId;

        
        private DateTime mvarFlightDateShow;

        
        private DateTime mvarRealScheduledDateTime;

        
        private DateTime mvarRealActualDateTime;

        
        private string mvarGDPath;

        
        private string mvarCkiRows;

        
        private string mvarACDoorTime;

        
        /// <summary>
        /// ADL2, CHD2 and INF2 are read from their own columns and are never combined with ADL, CHD
        /// and INF in this class.
        /// </summary>
        private int mvarADL2;

       
        private int mvarCHD2;

      
        private int mvarINF2;

        
        /// <summary>
        /// Terminal, Lobby and Belt are null on a new object because ResetAll skips them. GetByKey
        /// turns a NULL column into an empty string.
        /// </summary>
        private string mvarTerminal;

        
        private string mvarLobby;

        
        private string mvarBelt;
       
        
        


        /// <summary>
        /// The connection is created here but not opened. GetByKey opens it and closes it again,
        /// and GetByDate leaves the opening to its data adapter.
        /// </summary>
        public clsFlight()
        {
            ResetAll();
            cnnCls = new SqlConnection(clsGlobal.connection_string);

           
        }

        public int FlightID
        {
            get { return mvarFlightID; }
            set { mvarFlightID = value; }
        }

        public string FlightNo
        {
            get { return mvarFlightNo; }
            // Like most string setters here, null becomes an empty string. ArrDep maps null to
            // "A", and Pax, ACDoorClose and UserId store null as given.
            set { mvarFlightNo = (value != null) ? value : ""; }
        }

        public string Mode
        {
            get { return mvarMode; }
            set { mvarMode = (value != null) ? value : ""; }
        }

        public int LinkedFlight
        {
            get { return mvarLinkedFlight; }
            set { mvarLinkedFlight = value; }
        }

        public string ArrDep
        {
            get { return mvarArrDep; }
            set { mvarArrDep = (value != null) ? value : "A"; }
        }

        public DateTime FlightDate
        {
            get { return mvarFlightDate; }
            set { mvarFlightDate = value; }
        }

        public string ACRegNo
        {
            get { return mvarACRegNo; }
            set { mvarACRegNo = (value != null) ? value : ""; }
        }

        public string ACType
        {
            get { return mvarACType; }
            set { mvarACType = (value != null) ? value : ""; }
        }

        public string Route
        {
            get { return mvarRoute; }
            set { mvarRoute = (value != null) ? value : ""; }
        }

        public string CodeShare
        {
            get { return mvarCodeShare; }
            set { mvarCodeShare = (value != null) ? value : ""; }
        }

        public string Seatmap
        {
            get { return mvarSeatmap; }
            set { mvarSeatmap = (value != null) ? value : ""; }
        }

        public string ScheduledTime
        {
            get { return mvarScheduledTime; }
            set { mvarScheduledTime = (value != null) ? value : ""; }
        }

        public string EstimatedTime
        {
            get { return mvarEstimatedTime; }
            set { mvarEstimatedTime = (value != null) ? value : ""; }
        }

        public string ActualTime
        {
            get { return mvarActualTime; }
            set { mvarActualTime = (value != null) ? value : ""; }
        }

        public string ChockTime
        {
            get { return mvarChockTime; }
            set { mvarChockTime = (value != null) ? value : ""; }
        }

        public string CheckinClosedTime
        {
            get { return mvarCheckinClosedTime; }
            set { mvarCheckinClosedTime = (value != null) ? value : ""; }
        }

        public string BoardingTime
        {
            get { return mvarBoardingTime; }
            set { mvarBoardingTime = (value != null) ? value : ""; }
        }

        public string BoardingStart
        {
            get { return mvarBoardingStart; }
            set { mvarBoardingStart = (value != null) ? value : ""; }
        }

        public string BoardingFinish
        {
            get { return mvarBoardingFinish; }
            set { mvarBoardingFinish = (value != null) ? value : ""; }
        }

        public string FlightType
        {
            get { return mvarFlightType; }
            set { mvarFlightType = (value != null) ? value : ""; }
        }

        public string FlightNature
        {
            get { return mvarFlightNature; }
            set { mvarFlightNature = (value != null) ? value : ""; }
        }

        public string NatureOfFlight
        {
            get { return mvarNatureOfFlight; }
            set { mvarNatureOfFlight = (value != null) ? value : ""; }
        }

        public string ParkingBay
        {
            get { return mvarParkingBay; }
            set { mvarParkingBay = (value != null) ? value : ""; }
        }

        public string Gate
        {
            get { return mvarGate; }
            set { mvarGate = (value != null) ? value : ""; }
        }

        public string Booking
        {
            get { return mvarBooking; }
            set { mvarBooking = (value != null) ? value : ""; }
        }

        public string WCH
        {
            get { return mvarWCH; }
            set { mvarWCH = (value != null) ? value : ""; }
        }

        public string SSR
        {
            get { return mvarSSR; }
            set { mvarSSR = (value != null) ? value : ""; }
        }

        public string Total
        {
            get { return mvarTotal; }
            set { mvarTotal = (value != null) ? value : ""; }
        }

        public string FinalLoad
        {
            get { return mvarFinalLoad; }
            set { mvarFinalLoad = (value != null) ? value : ""; }
        }

        public string Status
        {
            get { return mvarStatus; }
            set { mvarStatus = (value != null) ? value : ""; }
        }

        public string Remarks
        {
            get { return mvarRemarks; }
            set { mvarRemarks = (value != null) ? value : ""; }
        }

        public int MaxBoardingNo
        {
            get { return mvarMaxBoardingNo; }
            set { mvarMaxBoardingNo = value; }
        }

        public string Source
        {
            get { return mvarSource; }
            set { mvarSource = (value != null) ? value : ""; }
        }

        public string ExtraInfo
        {
            get { return mvarExtraInfo; }
            set { mvarExtraInfo = (value != null) ? value : ""; }
        }

        public string LastModifiedBy
        {
            get { return mvarLastModifiedBy; }
            set { mvarLastModifiedBy = (value != null) ? value : ""; }
        }

        public DateTime LastModifiedDate
        {
            get { return mvarLastModifiedDate; }
            set { mvarLastModifiedDate = value; }
        }

        public bool HasCancelNotice
        {
            get { return mvarHasCancelNotice; }
            set { mvarHasCancelNotice = value; }
        }

        public bool HasDelayNotice
        {
            get { return mvarHasDelayNotice; }
            set { mvarHasDelayNotice = value; }
        }

        public DateTime DelayNoticeTime
        {
            get { return mvarDelayNoticeTime; }
            set { mvarDelayNoticeTime = value; }
        }

        public DateTime CancelNoticeTime
        {
            get { return mvarCancelNoticeTime; }
            set { mvarCancelNoticeTime = value; }
        }
        /// <summary>
        /// PAX information 
        /// </summary>

        public string Pax
        {
            get { return mvarPax; }
            set { mvarPax = value; }
        }

        public int BagPcs
        {
            get { return mvarBagPcs; }
            set { mvarBagPcs = value; }
        }

        public decimal BagKgs
        {
            get { return mvarBagKgs; }
            set { mvarBagKgs = value; }
        }

        public int CgoPcs
        {
            get { return mvarCgoPcs; }
            set { mvarCgoPcs = value; }
        }

        public decimal CgoKgs
        {
            get { return mvarCgoKgs; }
            set { mvarCgoKgs = value; }
        }

        public int MailPcs
        {
            get { return mvarMailPcs; }
            set { mvarMailPcs = value; }
        }

        public decimal MailKgs
        {
            get { return mvarMailKgs; }
            set { mvarMailKgs = value; }
        }

        public int INF
        {
            get { return mvarINF; }
            set { mvarINF = value; }
        }

        public int CHD
        {
            get { return mvarCHD; }
            set { mvarCHD = value; }
        }

        public int FOC
        {
            get { return mvarFOC; }
            set { mvarFOC = value; }
        }

        public int TNS
        {
            get { return mvarTNS; }
            set { mvarTNS = value; }
        }

        public decimal TransferKgs
        {
            get { return mvarTransferKgs; }
            set { mvarTransferKgs = value; }
        }

        public decimal FreeKgs
        {
            get { return mvarFreeKgs; }
            set { mvarFreeKgs = value; }
        }

        public decimal OffloadKgs
        {
            get { return mvarOffloadKgs; }
            set { mvarOffloadKgs = value; }
        }

        public int TotalPax
        {
            get { return mvarTotalPax; }
            set { mvarTotalPax = value; }
        }

        public int F
        {
            get { return mvarF; }
            set { mvarF = value; }
        }

        public int C
        {
            get { return mvarC; }
            set { mvarC = value; }
        }

        public int Y
        {
            get { return mvarY; }
            set { mvarY = value; }
        }

        public int ADL
        {
            get { return mvarADL; }
            set { mvarADL = value; }
        }

        public DateTime FlightDateTo
        {
            get { return mvarFlightDateTo; }
            set { mvarFlightDateTo = value; }
        }

        public string ACDoorClose
        {
            get { return mvarACDoorClose; }
            // Stores null as given, unlike ACDoorTime, whose setter maps null to an empty string.
            set { mvarACDoorClose = value; }
        }

        public string UserId
        {
            get { return mvarUserId; }
            set { mvarUserId = value; }
        }

        public DateTime FlightDateShow
        {
            get { return mvarFlightDateShow; }
            set { mvarFlightDateShow = value; }
        }

        public DateTime RealScheduledDateTime
        {
            get { return mvarRealScheduledDateTime; }
            set { mvarRealScheduledDateTime = value; }
        }

        public DateTime RealActualDateTime
        {
            get { return mvarRealActualDateTime; }
            set { mvarRealActualDateTime = value; }
        }

        public string GDPath
        {
            get { return mvarGDPath; }
            set { mvarGDPath = (value != null) ? value : ""; }
        }

        public string CkiRows
        {
            get { return mvarCkiRows; }
            set { mvarCkiRows = (value != null) ? value : ""; }
        }

        public string ACDoorTime
        {
            get { return mvarACDoorTime; }
            set { mvarACDoorTime = (value != null) ? value : ""; }
        }

        public int ADL2
        {
            get { return mvarADL2; }
            set { mvarADL2 = value; }
        }

        public int CHD2
        {
            get { return mvarCHD2; }
            set { mvarCHD2 = value; }
        }

        public int INF2
        {
            get { return mvarINF2; }
            set { mvarINF2 = value; }
        }

        public string Terminal
        {
            get { return mvarTerminal; }
            set { mvarTerminal = (value != null) ? value : ""; }
        }

        public string Lobby
        {
            get { return mvarLobby; }
            set { mvarLobby = (value != null) ? value : ""; }
        }

        public string Belt
        {
            get { return mvarBelt; }
            set { mvarBelt = (value != null) ? value : ""; }
        }
        
       


        /// <summary>
        /// Loads the Flight row whose FlightID equals the current FlightID into the fields and
        /// returns true if a row was read. With no match it returns false and leaves every field as
        /// it was. If several rows came back, each would overwrite the previous one, so the fields
        /// would end up holding the last row.
        /// </summary>
        public bool GetByKey()
        {
            SqlDataReader myReader = null;

            try
            {
                string SQL;

                SQL = "SELECT * FROM Flight " +
                        "WHERE FlightID = @FlightID" ;

                SqlCommand myCommand = new SqlCommand(SQL, cnnCls);

                if (cnnCls.State == ConnectionState.Closed) cnnCls.Open();
                SqlParameter paramFlightID = new SqlParameter("@FlightID", SqlDbType.Int);

                // Reads the field directly, so a FlightID of 0 left by ResetAll queries for
                // FlightID 0.
                paramFlightID.Value = mvarFlightID;
                myCommand.Parameters.Add(paramFlightID);

                if (cnnCls.State == ConnectionState.Broken || cnnCls.State == ConnectionState.Closed) cnnCls.Open();
                myReader = myCommand.ExecuteReader();
                int ctr = 0;

                // Columns are looked up by name. A column missing outside the per-field try blocks
                // throws, which ends the whole load with false.
                while (myReader.Read())
                {
                    mvarFlightID = Convert.ToInt32(myReader["FlightID"]);
                    // Only FlightNo is trimmed; the other text columns keep any padding they have.
                    mvarFlightNo = Convert.ToString(myReader["FlightNo"]).Trim();
                    // A NULL link becomes -1 here, while ResetAll uses 0, so code testing for no
                    // linked flight has to allow for both values.
                    if (myReader["LinkedFlight"] != System.DBNull.Value) mvarLinkedFlight = Convert.ToInt32(myReader["LinkedFlight"]); else mvarLinkedFlight = -1;
                    mvarArrDep = Convert.ToString(myReader["ArrDep"]);
                    // Convert.ToDateTime throws on DBNull, so a NULL FlightDate stops the load.
                    // The catch returns false, and the fields set before this line are already
                    // overwritten.
                    mvarFlightDate = Convert.ToDateTime(myReader["FlightDate"]);
                    // Convert.ToString turns DBNull into an empty string, so unguarded text
                    // columns read as "" when they are NULL.
                    mvarACRegNo = Convert.ToString(myReader["ACRegNo"]);
                    mvarACType = Convert.ToString(myReader["ACType"]);
                    mvarRoute = Convert.ToString(myReader["Route"]);
                    mvarCodeShare = Convert.ToString(myReader["CodeShare"]);
                    mvarSeatmap = Convert.ToString(myReader["Seatmap"]);
                    mvarScheduledTime = Convert.ToString(myReader["ScheduledTime"]);  
                    mvarEstimatedTime = Convert.ToString(myReader["EstimatedTime"]);
                    mvarActualTime = Convert.ToString(myReader["ActualTime"]);
                    if (myReader["ChockTime"] != System.DBNull.Value) mvarChockTime = Convert.ToString(myReader["ChockTime"]); else mvarChockTime = "";
                    mvarCheckinClosedTime = Convert.ToString(myReader["CheckinClosedTime"]);
                    mvarBoardingTime = Convert.ToString(myReader["BoardingTime"]);
                    mvarBoardingStart = Convert.ToString(myReader["BoardingStart"]);
                    mvarBoardingFinish = Convert.ToString(myReader["BoardingFinish"]);
                    mvarACDoorClose = Convert.ToString(myReader["ACDoorClose"]);
                    mvarACDoorTime = Convert.ToString(myReader["ACDoorTime"]);
                    mvarFlightType = Convert.ToString(myReader["FlightType"]);

                    
                    // NULL becomes "---", the same default that ResetAll gives.
                    if (myReader["FlightNature"] != System.DBNull.Value) mvarFlightNature = Convert.ToString(myReader["FlightNature"]); else mvarFlightNature = "---";
                    // An error here is ignored, unlike in the fields around it, and NatureOfFlight
                    // then keeps its previous value. On a fresh object that value is null.
                    try 
                    {
                        if (myReader["NatureOfFlight"] != System.DBNull.Value) mvarNatureOfFlight = Convert.ToString(myReader["NatureOfFlight"]); else mvarNatureOfFlight = "---";
                    }
                    catch
                    {

                    }

                    mvarParkingBay = Convert.ToString(myReader["ParkingBay"]);
                    mvarGate = Convert.ToString(myReader["Gate"]);
                    mvarBooking = Convert.ToString(myReader["Booking"]);
                    mvarWCH = Convert.ToString(myReader["WCH"]);
                    mvarTotal = Convert.ToString(myReader["Total"]);
                    mvarFinalLoad = Convert.ToString(myReader["FinalLoad"]);
                    mvarStatus = Convert.ToString(myReader["Status"]);
                    mvarRemarks = Convert.ToString(myReader["Remarks"]);
                    // NULL gives 0, matching ResetAll.
                    if (myReader["MaxBoardingNo"] != System.DBNull.Value) mvarMaxBoardingNo = Convert.ToInt32(myReader["MaxBoardingNo"]); else mvarMaxBoardingNo = 0;
                    mvarSource = Convert.ToString(myReader["Source"]);
                    mvarExtraInfo = Convert.ToString(myReader["ExtraInfo"]);
                    mvarLastModifiedBy = Convert.ToString(myReader["LastModifiedBy"]);
                    // As with FlightDate, a NULL LastModifiedDate throws and aborts the load
                    // partway.
                    mvarLastModifiedDate = Convert.ToDateTime(myReader["LastModifiedDate"]);

                    // A NULL flag reads as false, the same value ResetAll sets.
                    if (myReader["HasCancelNotice"] != System.DBNull.Value) mvarHasCancelNotice = Convert.ToBoolean(myReader["HasCancelNotice"]); else mvarHasCancelNotice = false;
                    if (myReader["HasDelayNotice"] != System.DBNull.Value) mvarHasDelayNotice = Convert.ToBoolean(myReader["HasDelayNotice"]); else mvarHasDelayNotice = false;
                    if (myReader["CancelNoticeTime"] != System.DBNull.Value) mvarCancelNoticeTime = Convert.ToDateTime(myReader["CancelNoticeTime"]); else mvarCancelNoticeTime = new DateTime(1970, 1, 1);
                    if (myReader["DelayNoticeTime"] != System.DBNull.Value) mvarDelayNoticeTime = Convert.ToDateTime(myReader["DelayNoticeTime"]); else mvarDelayNoticeTime = new DateTime(1970, 1, 1); 

                    // The same fixed 1970 date marks NULL for FlightDateShow and the two Real
                    // date-times, which ResetAll does not set at all.
                    if (myReader["FlightDateShow"] != System.DBNull.Value) mvarFlightDateShow = Convert.ToDateTime(myReader["FlightDateShow"]); else mvarFlightDateShow = new DateTime(1970, 1, 1); 
                    if (myReader["RealActualDateTime"] != System.DBNull.Value) mvarRealActualDateTime = Convert.ToDateTime(myReader["RealActualDateTime"]); else mvarRealActualDateTime = new DateTime(1970, 1, 1); 
                    if (myReader["RealScheduledDateTime"] != System.DBNull.Value) mvarRealScheduledDateTime = Convert.ToDateTime(myReader["RealScheduledDateTime"]); else mvarRealScheduledDateTime = new DateTime(1970, 1, 1); 

                    mvarGDPath = Convert.ToString(myReader["GDPath"]);
                    // The column is named CkiRow, without the s of the property.
                    mvarCkiRows = Convert.ToString(myReader["CkiRow"]);
                    
                    // Each count has its own try, so a NULL or missing column sets the field to 0
                    // and the load carries on.
                    try
                    {
                        mvarADL = Convert.ToInt32(myReader["ADL"]);
                    }
                    catch
                    { mvarADL = 0; }

                    try
                    {
                        mvarCHD = Convert.ToInt32(myReader["CHD"]);
                    }
                    catch
                    { mvarCHD = 0; }

                    try
                    {
                        mvarINF = Convert.ToInt32(myReader["INF"]);
                    }
                    catch
                    { mvarINF = 0; }

                    try
                    {
                        mvarF = Convert.ToInt32(myReader["F"]);
                    }
                    catch
                    { mvarF = 0; }

                    try
                    {
                        mvarC = Convert.ToInt32(myReader["C"]);
                    }
                    catch
                    { mvarC = 0; }

                    try
                    {
                        mvarADL2 = Convert.ToInt32(myReader["ADL2"]);
                    }
                    catch
                    { mvarADL2 = 0; }

                    try
                    {
                        mvarCHD2 = Convert.ToInt32(myReader["CHD2"]);
                    }
                    catch
                    { mvarCHD2 = 0; }

                    try
                    {
                        mvarINF2 = Convert.ToInt32(myReader["INF2"]);
                    }
                    catch
                    { mvarINF2 = 0; }

                    try
                    {
                        mvarFOC = Convert.ToInt32(myReader["FOC"]);
                    }
                    catch
                    { mvarFOC = 0; }

                    try
                    {
                        // Weights convert to decimal, so a value such as 12.5 kilograms is kept
                        // exactly as read.
                        mvarBagKgs = Convert.ToDecimal(myReader["BagKgs"]);
                    }
                    catch
                    { mvarBagKgs = 0; }

                    try
                    {
                        mvarBagPcs = Convert.ToInt32(myReader["BagPcs"]);
                    }
                    catch
                    { mvarBagPcs = 0; }

                    try
                    {
                        mvarCgoKgs = Convert.ToDecimal(myReader["CgoKgs"]);
                    }
                    catch
                    { mvarCgoKgs = 0; }

                    try
                    {
                        mvarCgoPcs = Convert.ToInt32(myReader["CgoPcs"]);
                    }
                    catch
                    { mvarCgoPcs = 0; }

                    try
                    {
                        mvarMailKgs = Convert.ToDecimal(myReader["MailKgs"]);
                    }
                    catch
                    { mvarMailKgs = 0; }

                    try
                    {
                        mvarMailPcs = Convert.ToInt32(myReader["MailPcs"]);
                    }
                    catch
                    { mvarMailPcs = 0; }

                    try
                    {
                        mvarTransferKgs = Convert.ToDecimal(myReader["TransferKgs"]);
                    }
                    catch
                    { mvarTransferKgs = 0; }

                    try
                    {
                        mvarOffloadKgs = Convert.ToDecimal(myReader["OffloadKgs"]);
                    }
                    catch
                    { mvarOffloadKgs = 0; }

                    // Terminal, Lobby and Belt are read last and outside any try, so a missing
                    // column here fails the load after every count has already been set.
                    mvarTerminal = Convert.ToString(myReader["Terminal"]);
                    mvarLobby = Convert.ToString(myReader["Lobby"]);
                    mvarBelt = Convert.ToString(myReader["Belt"]);

                    ctr = ctr + 1;
                }

                myCommand.Dispose();
                myReader.Close();

                // ctr counts the rows read, so 0 means no match and gives false.
                return ctr > 0;
            }
            catch (Exception ex)
            {
                // Only the message reaches the console. The caller gets false, the same result as
                // no matching row, so it cannot tell an error from a missing flight.
                Console.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                // The reader may already be closed here. Calling Close a second time has no
                // further effect. The connection goes back to the pool until the next load.
                if (myReader != null) myReader.Close();
                // Closes the instance's own connection after every load, so each GetByKey call
                // opens it again.
                cnnCls.Close();
            }

        }

        /// <summary>
        /// Returns every Flight row for the given date whose Status is not XXX or CNX, or null on
        /// error. The object's fields are not changed.
        /// </summary>
        public DataTable GetByDate(DateTime dte)
        {
            try
            {
                DataTable dt = new DataTable();
                // FlightDate is matched by equality, so the time part of dte counts: a value
                // carrying 14:30 finds only rows stored at 14:30 on that day. Rows with a NULL
                // Status are dropped too, because NULL NOT IN a list is never true in SQL.
                SqlCommand cmd = new SqlCommand("SELECT *  FROM Flight WHERE FlightDate = @FlightDate AND [Status] NOT IN ('XXX','CNX')", cnnCls);

                // SmallDateTime rounds dte to the minute before comparing, so 14:30:40 is sent as
                // 14:31.
                SqlParameter parFlightDate = new SqlParameter("@FlightDate", SqlDbType.SmallDateTime);
                parFlightDate.Value = dte;
                cmd.Parameters.Add(parFlightDate);

                // The adapter opens the closed connection for the fill and closes it afterwards,
                // which is why no Open call appears here.
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
                da.Dispose();

                return dt;
            }
            catch(Exception ex)
            {
                // As in GetByKey, the error goes only to the console and the caller gets null,
                // which it has to tell apart from a table with no rows.
                Console.WriteLine(ex.Message);
                return null;
            }

        }
         
        /// <summary>
        /// Restores the defaults for a blank flight. This does not touch the counts, the load
        /// weights, FlightDateTo, UserId or the other fields not listed, which keep their previous
        /// values.
        /// </summary>
        public void ResetAll()
        {
            // Resetting touches only fields, so cnnCls stays as it is and the object can be
            // cleared and reused.
            mvarFlightID = 0;
            mvarFlightNo = string.Empty;
            mvarLinkedFlight = 0;
            mvarArrDep = "A";
            // FlightDate and LastModifiedDate both get this fixed 1990 date rather than
            // DateTime.MinValue.
            mvarFlightDate = new DateTime(1990, 1, 1);
            mvarACRegNo = string.Empty;
            mvarACType = string.Empty;
            mvarRoute = string.Empty;
            mvarCodeShare = string.Empty;
            mvarSeatmap = string.Empty;
            mvarScheduledTime = string.Empty;
            mvarEstimatedTime = string.Empty;
            mvarActualTime = string.Empty;
            mvarChockTime = string.Empty;
            mvarCheckinClosedTime = string.Empty;
            mvarBoardingTime = string.Empty;
            mvarBoardingStart = string.Empty;
            mvarBoardingFinish = string.Empty;
            // FlightType starts as PAX, Status as OPN and Source as USR, while FlightNature starts
            // as "---".
            mvarFlightType = "PAX";
            mvarFlightNature = "---";
            mvarParkingBay = string.Empty;
            mvarGate = string.Empty;
            mvarBooking = string.Empty;
            mvarWCH = string.Empty;
            mvarSSR = string.Empty;
            mvarTotal = string.Empty;
            mvarFinalLoad = string.Empty;
            mvarStatus = "OPN";
            mvarRemarks = string.Empty;
            mvarMaxBoardingNo = 0;
            mvarSource = "USR";
            mvarExtraInfo = string.Empty;
            mvarLastModifiedBy = string.Empty;
            mvarLastModifiedDate = new DateTime(1990, 1, 1);
            mvarHasDelayNotice = false;
            mvarHasCancelNotice = false;
            // Unlike the fixed dates above, the notice times take the local clock at reset, so two
            // resets give different values.
            mvarDelayNoticeTime = DateTime.Now;
            mvarCancelNoticeTime= DateTime.Now; 

        }
    }
}
