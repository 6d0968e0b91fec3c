-- The OAP database: the tables and stored procedures that clsBizman and clsFlight name.
CREATE TABLE Flight (
    FlightID int IDENTITY(1,1) PRIMARY KEY,
    FlightNo varchar(20),
    LinkedFlight int NULL,
    ArrDep varchar(1) DEFAULT 'A',
    FlightDate smalldatetime,
    ACRegNo varchar(20),
    ACType varchar(20),
    Route varchar(50),
    CodeShare varchar(50),
    Seatmap varchar(50),
    ScheduledTime varchar(20),
    EstimatedTime varchar(20),
    ActualTime varchar(20),
    ChockTime varchar(20),
    CheckinClosedTime varchar(20),
    BoardingTime varchar(20),
    BoardingStart varchar(20),
    BoardingFinish varchar(20),
    ACDoorClose varchar(20),
    ACDoorTime varchar(20),
    FlightType varchar(10) DEFAULT 'PAX',
    FlightNature varchar(10) DEFAULT '---',
    NatureOfFlight varchar(10),
    ParkingBay varchar(10),
    Gate varchar(10),
    Booking varchar(50),
    WCH varchar(50),
    Total varchar(50),
    FinalLoad varchar(50),
    Status varchar(3) DEFAULT 'OPN',
    Remarks varchar(500),
    MaxBoardingNo int,
    Source varchar(3) DEFAULT 'USR',
    ExtraInfo varchar(500),
    LastModifiedBy varchar(50),
    LastModifiedDate datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
    HasCancelNotice bit,
    HasDelayNotice bit,
    CancelNoticeTime datetime,
    DelayNoticeTime datetime,
    FlightDateShow datetime,
    RealActualDateTime datetime,
    RealScheduledDateTime datetime,
    GDPath varchar(255),
    CkiRow varchar(50),
    ADL int, CHD int, INF int, F int, C int, ADL2 int, CHD2 int, INF2 int, FOC int,
    BagKgs decimal(10,2), BagPcs int, CgoKgs decimal(10,2), CgoPcs int,
    MailKgs decimal(10,2), MailPcs int, TransferKgs decimal(10,2), OffloadKgs decimal(10,2),
    Terminal varchar(10),
    Lobby varchar(10),
    Belt varchar(10),
    BaseStation varchar(10)
)
GO
CREATE TABLE Request (
    RequestId int IDENTITY(1,1) PRIMARY KEY,
    BaseStation varchar(10)
)
GO
CREATE TABLE Tracking (
    TrackingId int IDENTITY(1,1) PRIMARY KEY,
    RequestId int,
    [Date] smalldatetime,
    Computer nvarchar(50),
    UserId varchar(50),
    Status int,
    BaseStation varchar(10)
)
GO
CREATE TABLE UltraLink (
    Mac nvarchar(50),
    Computer nvarchar(50),
    BaseStation varchar(10)
)
GO
CREATE PROCEDURE SelectRequest @BaseStation varchar(10)
AS
SELECT * FROM Request WHERE BaseStation = @BaseStation
GO
CREATE PROCEDURE InsertFlight @FlightNo varchar(20), @FlightDate smalldatetime, @ACRegNo varchar(20),
    @ACType varchar(20), @Route varchar(50), @ScheduledTime varchar(20), @ActualTime varchar(20),
    @EstimatedTime varchar(20), @ChockTime varchar(20), @ADL int, @CHD int, @INF int, @F int, @C int,
    @BagPcs int, @BagKgs decimal(10,2), @CgoPcs int, @CgoKgs decimal(10,2), @TransferKgs decimal(10,2),
    @BaseStation varchar(10), @ParkingBay varchar(10), @Gate varchar(10)
AS
INSERT INTO Flight (FlightNo, FlightDate, ACRegNo, ACType, Route, ScheduledTime, ActualTime, EstimatedTime,
    ChockTime, ADL, CHD, INF, F, C, BagPcs, BagKgs, CgoPcs, CgoKgs, TransferKgs, BaseStation, ParkingBay, Gate)
VALUES (@FlightNo, @FlightDate, @ACRegNo, @ACType, @Route, @ScheduledTime, @ActualTime, @EstimatedTime,
    @ChockTime, @ADL, @CHD, @INF, @F, @C, @BagPcs, @BagKgs, @CgoPcs, @CgoKgs, @TransferKgs, @BaseStation, @ParkingBay, @Gate)
GO
CREATE PROCEDURE InsertTracking @RequestId int, @Date smalldatetime, @Computer nvarchar(50), @UserId varchar(50),
    @Status int, @BaseStation varchar(10)
AS
INSERT INTO Tracking (RequestId, [Date], Computer, UserId, Status, BaseStation)
VALUES (@RequestId, @Date, @Computer, @UserId, @Status, @BaseStation)
GO
CREATE PROCEDURE InsertUltraLink @Mac nvarchar(50), @Computer nvarchar(50), @BaseStation varchar(10)
AS
INSERT INTO UltraLink (Mac, Computer, BaseStation)
SELECT @Mac, @Computer, @BaseStation WHERE NOT EXISTS (SELECT 1 FROM UltraLink WHERE Mac = @Mac);
SELECT * FROM UltraLink WHERE Mac = @Mac
GO
