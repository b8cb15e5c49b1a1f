-- Stands in for SQL Server's database: the schema, every stored procedure that src/WebService.asmx.cs
-- calls (as MariaDB procedures, reached through the TDS stand-in of Program.cs) and small seed data.
-- Loaded afresh by run.sh as MariaDB's root: mariadb < stubs/staffapp.sql
DROP DATABASE IF EXISTS staffapp;
CREATE DATABASE staffapp CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'staffapp'@'localhost' IDENTIFIED BY 'staffapp';
GRANT ALL ON staffapp.* TO 'staffapp'@'localhost';
USE staffapp;

CREATE TABLE School (
    SchoolCode VARCHAR(20) PRIMARY KEY,
    SchoolName VARCHAR(100) NOT NULL,
    Address VARCHAR(200),
    Phone VARCHAR(20),
    Email VARCHAR(100),
    Website VARCHAR(100),
    TransportHelpline VARCHAR(20)
);

CREATE TABLE Staff (
    StaffID INT AUTO_INCREMENT PRIMARY KEY,
    SchoolCode VARCHAR(20) NOT NULL REFERENCES School (SchoolCode),
    StaffName VARCHAR(100) NOT NULL,
    MobileNo VARCHAR(15) NOT NULL,
    Designation VARCHAR(50),
    Subject VARCHAR(50),
    IsRegistered TINYINT NOT NULL DEFAULT 0,
    Password VARCHAR(50) COLLATE utf8mb4_bin,
    IMEINo VARCHAR(50),
    RegID VARCHAR(255),
    AppVersion VARCHAR(20),
    DeviceType VARCHAR(20),
    -- kept by SendOTP until the OTP is verified
    OTP CHAR(6),
    PendingPassword VARCHAR(50) COLLATE utf8mb4_bin,
    PendingIMEINo VARCHAR(50),
    PendingRegID VARCHAR(255),
    StaffImage LONGBLOB,
    StaffImageBase64 LONGTEXT,
    StaffImageName VARCHAR(100),
    UNIQUE (SchoolCode, MobileNo)
);

CREATE TABLE Class (
    ClassID INT PRIMARY KEY,
    SchoolCode VARCHAR(20) NOT NULL REFERENCES School (SchoolCode),
    ClassName VARCHAR(20) NOT NULL,
    Division VARCHAR(5) NOT NULL
);

CREATE TABLE Student (
    StudentID INT PRIMARY KEY,
    ClassID INT NOT NULL REFERENCES Class (ClassID),
    GRNumber VARCHAR(20) NOT NULL UNIQUE,
    StudentName VARCHAR(100) NOT NULL,
    ParentMobileNo VARCHAR(15) NOT NULL
);

CREATE TABLE Period (
    PeriodID INT AUTO_INCREMENT PRIMARY KEY,
    ClassID INT NOT NULL REFERENCES Class (ClassID),
    StaffID INT NOT NULL REFERENCES Staff (StaffID),
    DayName VARCHAR(10) NOT NULL,
    PeriodNo INT NOT NULL,
    StartTime TIME NOT NULL,
    EndTime TIME NOT NULL,
    Subject VARCHAR(50) NOT NULL
);

CREATE TABLE Menu (
    MenuID INT AUTO_INCREMENT PRIMARY KEY,
    SchoolCode VARCHAR(20) NOT NULL REFERENCES School (SchoolCode),
    MenuName VARCHAR(50) NOT NULL
);

CREATE TABLE FAQ (
    FAQID INT AUTO_INCREMENT PRIMARY KEY,
    Question VARCHAR(200) NOT NULL,
    Answer VARCHAR(500) NOT NULL
);

CREATE TABLE StudentAttd (
    StudentID INT NOT NULL REFERENCES Student (StudentID),
    PeriodID INT NOT NULL,
    AttDate DATE NOT NULL,
    AttdStatus VARCHAR(2) NOT NULL,
    PRIMARY KEY (StudentID, PeriodID, AttDate)
);

CREATE TABLE StaffAttd (
    StaffID INT NOT NULL REFERENCES Staff (StaffID),
    AttDate DATE NOT NULL,
    Latitude VARCHAR(20),
    Longitude VARCHAR(20),
    PRIMARY KEY (StaffID, AttDate)
);

CREATE TABLE SMSSummary (
    SMSSummaryID INT AUTO_INCREMENT PRIMARY KEY,
    StaffID INT NOT NULL REFERENCES Staff (StaffID),
    SMSMessage VARCHAR(500) NOT NULL,
    SMSDateTime DATETIME,
    AppSrNo INT
);

-- What an SMS gateway would send: OTPs, passwords and bulk messages wait here.
CREATE TABLE SMSOutbox (
    SMSID INT AUTO_INCREMENT PRIMARY KEY,
    MobileNo VARCHAR(15) NOT NULL,
    Message VARCHAR(500) NOT NULL,
    SMSSummaryID INT REFERENCES SMSSummary (SMSSummaryID),
    StudentID INT REFERENCES Student (StudentID),
    QueuedAt DATETIME NOT NULL DEFAULT NOW(),
    Delivered TINYINT NOT NULL DEFAULT 0,
    DeliveredAt DATETIME
);

CREATE TABLE Package (
    PackageType VARCHAR(20) PRIMARY KEY,
    Amount DECIMAL(10, 2) NOT NULL
);

CREATE TABLE Payment (
    PaymentID INT AUTO_INCREMENT PRIMARY KEY,
    GRNumber VARCHAR(20) NOT NULL,
    MobileNo VARCHAR(15) NOT NULL,
    IMEINo VARCHAR(50),
    PackageType VARCHAR(20),
    Amount DECIMAL(10, 2),
    PaidAt DATETIME NOT NULL DEFAULT NOW()
);

CREATE VIEW vw_Period AS
SELECT p.PeriodID, p.DayName, p.PeriodNo, TIME_FORMAT(p.StartTime, '%H:%i') AS StartTime,
       TIME_FORMAT(p.EndTime, '%H:%i') AS EndTime, c.ClassID, c.ClassName, c.Division, p.Subject,
       s.StaffID, s.StaffName, c.SchoolCode
FROM Period p JOIN Class c USING (ClassID) JOIN Staff s ON s.StaffID = p.StaffID;

CREATE VIEW vw_Student AS
SELECT st.StudentID, st.GRNumber, st.StudentName, st.ParentMobileNo, c.ClassID, c.ClassName, c.Division,
       sc.SchoolCode, sc.SchoolName, sc.TransportHelpline
FROM Student st JOIN Class c USING (ClassID) JOIN School sc USING (SchoolCode);

DELIMITER //

-- The registered staff member of that school with that password, or NULL.
CREATE FUNCTION fn_StaffID(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50)) RETURNS INT
READS SQL DATA
RETURN (SELECT StaffID FROM Staff WHERE SchoolCode = pSchoolCode AND MobileNo = pMobileNo AND IsRegistered = 1
        AND Password = pPassword) //

-- A refusal: one row saying why, with an empty ReturnMobileNo.
CREATE PROCEDURE sp_Refuse(pMessage VARCHAR(100))
SELECT pMessage AS ResponseMsg, '' AS ReturnMobileNo //

CREATE PROCEDURE sp_Header(pMobileNo VARCHAR(15))
SELECT 'Success' AS ResponseMsg, pMobileNo AS ReturnMobileNo //

-- Staff fields, then the school's menus.
CREATE PROCEDURE sp_Login(pStaffID INT)
BEGIN
    SELECT 'Success' AS ResponseMsg, s.MobileNo AS ReturnMobileNo, s.StaffID, s.StaffName, s.Designation,
           s.SchoolCode, sc.SchoolName
    FROM Staff s JOIN School sc USING (SchoolCode) WHERE s.StaffID = pStaffID;
    SELECT m.MenuID, m.MenuName FROM Menu m JOIN Staff s USING (SchoolCode) WHERE s.StaffID = pStaffID ORDER BY m.MenuID;
END //

-- The class's students with their status on that date and period.
CREATE PROCEDURE sp_ClassAttd(pSchoolCode VARCHAR(20), pClassID INT, pPeriodID INT, pAttDate DATE)
SELECT st.StudentID, st.GRNumber, st.StudentName, a.AttdStatus
FROM vw_Student st
LEFT JOIN StudentAttd a ON a.StudentID = st.StudentID AND a.PeriodID = pPeriodID AND a.AttDate = pAttDate
WHERE st.ClassID = pClassID AND st.SchoolCode = pSchoolCode ORDER BY st.StudentID //

CREATE PROCEDURE usp_StaffApp_Registration_SendOTP(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pDeviceType VARCHAR(20))
BEGIN
    DECLARE vStaffID INT DEFAULT (SELECT StaffID FROM Staff WHERE SchoolCode = pSchoolCode AND MobileNo = pMobileNo);
    DECLARE vOTP CHAR(6) DEFAULT LPAD(FLOOR(RAND() * 1000000), 6, '0');
    IF vStaffID IS NULL THEN CALL sp_Refuse('Mobile number not found');
    ELSE
        UPDATE Staff SET OTP = vOTP, PendingPassword = pPassword, PendingIMEINo = pIMEINo, PendingRegID = pRegID
        WHERE StaffID = vStaffID;
        INSERT INTO SMSOutbox (MobileNo, Message) VALUES (pMobileNo, CONCAT('Your OTP is ', vOTP));
        SELECT 'OTP sent' AS ResponseMsg, pMobileNo AS ReturnMobileNo;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_Registration_VerifyOTP_ForMenu(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pDeviceType VARCHAR(20), pOTP VARCHAR(10))
BEGIN
    DECLARE vStaffID INT DEFAULT (SELECT StaffID FROM Staff WHERE SchoolCode = pSchoolCode AND MobileNo = pMobileNo AND OTP = pOTP);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid OTP');
    ELSE
        UPDATE Staff SET IsRegistered = 1, Password = PendingPassword, IMEINo = PendingIMEINo, RegID = PendingRegID,
            AppVersion = pAppVersion, DeviceType = pDeviceType, OTP = NULL
        WHERE StaffID = vStaffID;
        CALL sp_Login(vStaffID);
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_DoLogin_ForMenu(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20))
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolCode, pMobileNo, pPassword);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid mobile number or password');
    ELSEIF NOT EXISTS (SELECT 1 FROM Staff WHERE StaffID = vStaffID AND IMEINo = pIMEINo) THEN
        CALL sp_Refuse('Registered on another device');
    ELSE CALL sp_Login(vStaffID);
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetMenuSchoolWise(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pIMEINo VARCHAR(50),
    pDeviceType VARCHAR(20))
SELECT MenuID, MenuName FROM Menu WHERE SchoolCode = pSchoolCode ORDER BY MenuID //

CREATE PROCEDURE usp_StaffApp_GetStaffDetail(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20))
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolCode, pMobileNo, pPassword);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        SELECT 'Success' AS ResponseMsg, s.MobileNo AS ReturnMobileNo, s.StaffID, s.StaffName, s.Designation, s.Subject,
               sc.SchoolName, s.StaffImageName
        FROM Staff s JOIN School sc USING (SchoolCode) WHERE s.StaffID = vStaffID;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_UpdateStaffDetail(pSchoolAppCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersionNo VARCHAR(20), pImageData LONGBLOB, pStaffImageBase64 LONGTEXT,
    pStaffImageName VARCHAR(100))
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolAppCode, pMobileNo, pPassword);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        UPDATE Staff SET StaffImage = pImageData, StaffImageBase64 = pStaffImageBase64, StaffImageName = pStaffImageName
        WHERE StaffID = vStaffID;
        SELECT 'Profile updated' AS ResponseMsg, pMobileNo AS ReturnMobileNo, pStaffImageName AS StaffImageName;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetPassword(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pIMEINo VARCHAR(50))
BEGIN
    DECLARE vPassword VARCHAR(50) DEFAULT (SELECT Password FROM Staff WHERE SchoolCode = pSchoolCode AND MobileNo = pMobileNo
                                           AND IsRegistered = 1 AND IMEINo = pIMEINo);
    IF vPassword IS NULL THEN CALL sp_Refuse('Mobile number not registered on this device');
    ELSE
        INSERT INTO SMSOutbox (MobileNo, Message) VALUES (pMobileNo, CONCAT('Your password is ', vPassword));
        SELECT 'Password sent' AS ResponseMsg, pMobileNo AS ReturnMobileNo;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetClassDiv(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20))
BEGIN
    IF fn_StaffID(pSchoolCode, pMobileNo, pPassword) IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        SELECT ClassID, ClassName, Division FROM Class WHERE SchoolCode = pSchoolCode ORDER BY ClassID;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetStudentbyCLSID(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pClassID INT, pPeriodID INT)
BEGIN
    IF fn_StaffID(pSchoolCode, pMobileNo, pPassword) IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        CALL sp_ClassAttd(pSchoolCode, pClassID, pPeriodID, CURDATE());
    END IF;
END //

-- pStudentIDsWithAttStatus packs StudentID#Status pairs separated by commas: 101#P,102#A
CREATE PROCEDURE usp_StaffApp_MarkStudentAttd(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pStudentIDsWithAttStatus TEXT, pPeriodID INT,
    pAttDate DATE, pClassID INT)
BEGIN
    DECLARE vItem VARCHAR(50);
    IF fn_StaffID(pSchoolCode, pMobileNo, pPassword) IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        WHILE pStudentIDsWithAttStatus <> '' DO
            SET vItem = SUBSTRING_INDEX(pStudentIDsWithAttStatus, ',', 1),
                pStudentIDsWithAttStatus = SUBSTRING(pStudentIDsWithAttStatus, CHAR_LENGTH(vItem) + 2);
            INSERT INTO StudentAttd (StudentID, PeriodID, AttDate, AttdStatus)
            SELECT StudentID, pPeriodID, pAttDate, SUBSTRING_INDEX(vItem, '#', -1) FROM vw_Student
            WHERE StudentID = SUBSTRING_INDEX(vItem, '#', 1) AND ClassID = pClassID AND SchoolCode = pSchoolCode
            ON DUPLICATE KEY UPDATE AttdStatus = VALUES(AttdStatus);
        END WHILE;
        SELECT 'Attendance saved' AS ResponseMsg, pMobileNo AS ReturnMobileNo;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_MarkStaffAttd(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pLatitude VARCHAR(20), pLongitude VARCHAR(20),
    pAttDate DATE)
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolCode, pMobileNo, pPassword);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        INSERT INTO StaffAttd (StaffID, AttDate, Latitude, Longitude) VALUES (vStaffID, pAttDate, pLatitude, pLongitude)
        ON DUPLICATE KEY UPDATE Latitude = pLatitude, Longitude = pLongitude;
        SELECT 'Attendance saved' AS ResponseMsg, pMobileNo AS ReturnMobileNo;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetTimeTableStaffWise(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20))
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolCode, pMobileNo, pPassword);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        SELECT * FROM vw_Period WHERE StaffID = vStaffID ORDER BY PeriodID;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetTimeTableStaffWiseByStaffID(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pStaffID INT)
BEGIN
    IF fn_StaffID(pSchoolCode, pMobileNo, pPassword) IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        SELECT * FROM vw_Period WHERE StaffID = pStaffID AND SchoolCode = pSchoolCode ORDER BY PeriodID;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetStaff(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20))
BEGIN
    IF fn_StaffID(pSchoolCode, pMobileNo, pPassword) IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        SELECT StaffID, StaffName, Designation, Subject, MobileNo FROM Staff WHERE SchoolCode = pSchoolCode ORDER BY StaffID;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetTimeTableClassWise(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pClassID INT)
BEGIN
    IF fn_StaffID(pSchoolCode, pMobileNo, pPassword) IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        SELECT * FROM vw_Period WHERE ClassID = pClassID AND SchoolCode = pSchoolCode ORDER BY PeriodID;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_ChangeDevice(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255))
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolCode, pMobileNo, pPassword);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid mobile number or password');
    ELSE
        UPDATE Staff SET IMEINo = pIMEINo, RegID = pRegID WHERE StaffID = vStaffID;
        SELECT 'Device changed' AS ResponseMsg, pMobileNo AS ReturnMobileNo;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetPortalDetail(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20))
BEGIN
    IF fn_StaffID(pSchoolCode, pMobileNo, pPassword) IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        SELECT 'Success' AS ResponseMsg, pMobileNo AS ReturnMobileNo, SchoolName, Address, Phone, Email, Website
        FROM School WHERE SchoolCode = pSchoolCode;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetFAQ(pMobileNo VARCHAR(15))
BEGIN
    IF EXISTS (SELECT 1 FROM Staff WHERE MobileNo = pMobileNo) THEN CALL sp_Header(pMobileNo);
    ELSE CALL sp_Refuse('Mobile number not found');
    END IF;
    SELECT FAQID, Question, Answer FROM FAQ ORDER BY FAQID;
END //

-- pClassIDs: class IDs separated by commas.
CREATE PROCEDURE usp_StaffApp_SendStudentBulkSMS(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pClassIDs VARCHAR(200), pSMSMessage VARCHAR(500),
    pSMSDateTime DATETIME, pAppSrNo INT)
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolCode, pMobileNo, pPassword);
    DECLARE vSummaryID INT;
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        INSERT INTO SMSSummary (StaffID, SMSMessage, SMSDateTime, AppSrNo) VALUES (vStaffID, pSMSMessage, pSMSDateTime, pAppSrNo);
        SET vSummaryID = LAST_INSERT_ID();
        INSERT INTO SMSOutbox (MobileNo, Message, SMSSummaryID, StudentID)
        SELECT ParentMobileNo, pSMSMessage, vSummaryID, StudentID FROM vw_Student
        WHERE SchoolCode = pSchoolCode AND FIND_IN_SET(ClassID, REPLACE(pClassIDs, ' ', ''))
        ORDER BY StudentID;
        SELECT 'SMS queued' AS ResponseMsg, pMobileNo AS ReturnMobileNo, vSummaryID AS SMSSummaryID, ROW_COUNT() AS SMSCount;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetBulkSMSSummary(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20))
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolCode, pMobileNo, pPassword);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        SELECT s.SMSSummaryID, s.SMSMessage, s.SMSDateTime, COUNT(o.SMSID) AS SMSCount
        FROM SMSSummary s LEFT JOIN SMSOutbox o USING (SMSSummaryID)
        WHERE s.StaffID = vStaffID GROUP BY s.SMSSummaryID ORDER BY s.SMSSummaryID DESC;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetBulkSMSReport(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pSMSSummaryID INT)
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolCode, pMobileNo, pPassword);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        SELECT o.SMSID, st.GRNumber, st.StudentName, o.MobileNo, IF(o.Delivered, 'Delivered', 'Queued') AS DeliveryStatus
        FROM SMSOutbox o JOIN SMSSummary s USING (SMSSummaryID) JOIN Student st USING (StudentID)
        WHERE s.SMSSummaryID = pSMSSummaryID AND s.StaffID = vStaffID ORDER BY o.SMSID;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_StudentAttdRPT(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pPeriodID INT, pAttDate DATE, pClassID INT)
BEGIN
    IF fn_StaffID(pSchoolCode, pMobileNo, pPassword) IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        CALL sp_ClassAttd(pSchoolCode, pClassID, pPeriodID, pAttDate);
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetStaffAttd(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pMonth INT, pYear INT)
BEGIN
    DECLARE vStaffID INT DEFAULT fn_StaffID(pSchoolCode, pMobileNo, pPassword);
    IF vStaffID IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        SELECT AttDate, Latitude, Longitude FROM StaffAttd
        WHERE StaffID = vStaffID AND MONTH(AttDate) = pMonth AND YEAR(AttDate) = pYear ORDER BY AttDate;
    END IF;
END //

CREATE PROCEDURE usp_StaffApp_GetPeriodDetail(pSchoolCode VARCHAR(20), pMobileNo VARCHAR(15), pPassword VARCHAR(50),
    pIMEINo VARCHAR(50), pRegID VARCHAR(255), pAppVersion VARCHAR(20), pClassID INT, pDayName VARCHAR(10))
BEGIN
    IF fn_StaffID(pSchoolCode, pMobileNo, pPassword) IS NULL THEN CALL sp_Refuse('Invalid login');
    ELSE
        CALL sp_Header(pMobileNo);
        SELECT * FROM vw_Period WHERE ClassID = pClassID AND DayName = pDayName AND SchoolCode = pSchoolCode ORDER BY PeriodNo;
    END IF;
END //

-- The parents' app: GRNumber is the part after '#' of SchoolCode#GR.
CREATE PROCEDURE USP_BusApp_GetUserInfo(pGRNumber VARCHAR(20), pMobileNo VARCHAR(15), pIMEINo VARCHAR(50))
IF EXISTS (SELECT 1 FROM Student WHERE GRNumber = pGRNumber AND ParentMobileNo = pMobileNo) THEN
    SELECT 'Success' AS ResponseMsg, ParentMobileNo AS ReturnMobileNo, GRNumber, StudentName, SchoolCode, SchoolName
    FROM vw_Student WHERE GRNumber = pGRNumber;
ELSE CALL sp_Refuse('Student not found');
END IF //

CREATE PROCEDURE USP_BusApp_GetStudentDetails(pGRNumber VARCHAR(20), pMobileNo VARCHAR(15), pAppVersion VARCHAR(20))
IF EXISTS (SELECT 1 FROM Student WHERE GRNumber = pGRNumber AND ParentMobileNo = pMobileNo) THEN
    SELECT 'Success' AS ResponseMsg, ParentMobileNo AS ReturnMobileNo, GRNumber, StudentName, ClassName, Division,
           SchoolCode, SchoolName
    FROM vw_Student WHERE GRNumber = pGRNumber;
ELSE CALL sp_Refuse('Student not found');
END IF //

CREATE PROCEDURE USP_BusApp_GetSchoolAttd(pGRNumber VARCHAR(20), pMobileNo VARCHAR(15))
SELECT 'Success' AS ResponseMsg, st.ParentMobileNo AS ReturnMobileNo, a.AttDate, a.PeriodID, a.AttdStatus
FROM Student st JOIN StudentAttd a USING (StudentID)
WHERE st.GRNumber = pGRNumber AND st.ParentMobileNo = pMobileNo ORDER BY a.AttDate, a.PeriodID //

CREATE PROCEDURE USP_BusApp_UpdatePaymentStatus(pGRNumber VARCHAR(40), pMobileNo VARCHAR(15), pIMEINo VARCHAR(50),
    pPackageType VARCHAR(20), pAmount DECIMAL(10, 2))
BEGIN
    DECLARE vGRNumber VARCHAR(20) DEFAULT SUBSTRING_INDEX(pGRNumber, '#', -1);
    IF EXISTS (SELECT 1 FROM Student WHERE GRNumber = vGRNumber AND ParentMobileNo = pMobileNo) THEN
        INSERT INTO Payment (GRNumber, MobileNo, IMEINo, PackageType, Amount) VALUES (vGRNumber, pMobileNo, pIMEINo, pPackageType, pAmount);
        SELECT 'Payment recorded' AS ResponseMsg, pMobileNo AS ReturnMobileNo, LAST_INSERT_ID() AS PaymentID;
    ELSE CALL sp_Refuse('Student not found');
    END IF;
END //

CREATE PROCEDURE USP_BusApp_UpdateDeliveryReport(pGRNumber VARCHAR(20), pMobileNo VARCHAR(15), pIMEINo VARCHAR(50),
    pRegID VARCHAR(255), pSMSID INT, pReceiveDateTime DATETIME)
BEGIN
    UPDATE SMSOutbox SET Delivered = 1, DeliveredAt = pReceiveDateTime WHERE SMSID = pSMSID AND MobileNo = pMobileNo;
    IF ROW_COUNT() > 0 THEN SELECT 'Delivered' AS ResponseMsg, pMobileNo AS ReturnMobileNo;
    ELSE CALL sp_Refuse('SMS not found');
    END IF;
END //

CREATE PROCEDURE USP_BusApp_GetPackageTypes()
SELECT PackageType, Amount FROM Package ORDER BY Amount //

CREATE PROCEDURE usp_BusApp_GetTransportInfo(pGRNumber VARCHAR(20), pMobileNo VARCHAR(15))
IF EXISTS (SELECT 1 FROM Student WHERE GRNumber = pGRNumber AND ParentMobileNo = pMobileNo) THEN
    SELECT 'Success' AS ResponseMsg, ParentMobileNo AS ReturnMobileNo, SchoolName, TransportHelpline
    FROM vw_Student WHERE GRNumber = pGRNumber;
ELSE CALL sp_Refuse('Student not found');
END IF //

DELIMITER ;

-- Seed data: schools AA01 and BB01.
INSERT INTO School VALUES
    ('AA01', 'Green Valley School', '12 Lake Road, Pune', '2024567890', 'office@greenvalley.example', 'greenvalley.example', '9822000001'),
    ('BB01', 'Blue Hill School', '4 Hill Street, Nashik', '2534567890', 'office@bluehill.example', 'bluehill.example', '9822000002');

INSERT INTO Staff (StaffID, SchoolCode, StaffName, MobileNo, Designation, Subject, IsRegistered, Password, IMEINo) VALUES
    (1, 'AA01', 'Asha Rao', '9876500001', 'Teacher', 'Mathematics', 1, 'pass1', 'IMEI-AA-1'),
    (2, 'AA01', 'Ravi Kumar', '9876500002', 'Teacher', 'Science', 1, 'pass2', 'IMEI-AA-2'),
    (3, 'AA01', 'Sunita Das', '9876500003', 'Teacher', 'English', 1, 'pass3', 'IMEI-AA-3'),
    (4, 'AA01', 'Meena Iyer', '9876500004', 'Teacher', NULL, 0, NULL, NULL),
    (5, 'AA01', 'Arjun Nair', '9876500005', 'Clerk', NULL, 0, NULL, NULL),
    (6, 'AA01', 'Kavya Menon', '9876500006', 'Teacher', NULL, 1, 'pass6', 'IMEI-AA-6'),
    (7, 'AA01', 'Rahul Verma', '9876500007', 'Teacher', NULL, 1, 'pass7', 'IMEI-AA-7'),
    (8, 'AA01', 'Pooja Singh', '9876500008', 'Librarian', NULL, 1, 'pass8', 'IMEI-AA-8'),
    (9, 'AA01', 'Nikhil Joshi', '9876500009', 'Teacher', NULL, 1, 'pass9', 'IMEI-AA-9'),
    (10, 'AA01', 'Divya Pillai', '9876500010', 'Teacher', NULL, 1, 'pass10', 'IMEI-AA-10'),
    (11, 'AA01', 'Sanjay Gupta', '9876500011', 'Principal', NULL, 1, 'pass11', 'IMEI-AA-11'),
    (12, 'BB01', 'Lata Bose', '9876500021', 'Teacher', 'Mathematics', 1, 'pass21', 'IMEI-BB-21'),
    (13, 'BB01', 'Mohan Lal', '9876500022', 'Teacher', 'Science', 1, 'pass22', 'IMEI-BB-22'),
    (14, 'BB01', 'Farah Khan', '9876500023', 'Teacher', 'English', 1, 'pass23', 'IMEI-BB-23'),
    (15, 'BB01', 'Imran Ali', '9876500024', 'Teacher', NULL, 0, NULL, NULL);

INSERT INTO Class VALUES (1, 'AA01', 'V', 'A'), (2, 'AA01', 'V', 'B'), (3, 'BB01', 'VI', 'A'), (4, 'BB01', 'VI', 'B');

INSERT INTO Student VALUES
    (101, 1, '1001', 'Aarav Patil', '9812300001'), (102, 1, '1002', 'Diya Kulkarni', '9812300002'),
    (103, 1, '1003', 'Kabir Shinde', '9812300003'), (104, 2, '1004', 'Isha More', '9812300004'),
    (105, 2, '1005', 'Vihaan Jadhav', '9812300005'), (106, 2, '1006', 'Anika Pawar', '9812300006'),
    (201, 3, '2001', 'Reyansh Sen', '9812300011'), (202, 3, '2002', 'Myra Ghosh', '9812300012'),
    (203, 4, '2003', 'Advik Roy', '9812300013'), (204, 4, '2004', 'Saanvi Dutta', '9812300014');

-- A week of three periods a day for each class; each subject teacher takes one of them, at a different
-- hour in each class of the school.
INSERT INTO Period (ClassID, StaffID, DayName, PeriodNo, StartTime, EndTime, Subject)
SELECT c.ClassID, s.StaffID, d.DayName, 1 + (s.StaffID + c.ClassID) % 3,
       ADDTIME('08:00', SEC_TO_TIME(3600 * ((s.StaffID + c.ClassID) % 3))),
       ADDTIME('08:45', SEC_TO_TIME(3600 * ((s.StaffID + c.ClassID) % 3))), s.Subject
FROM Class c
JOIN Staff s ON s.SchoolCode = c.SchoolCode AND s.Subject IS NOT NULL
CROSS JOIN (SELECT 1 AS DayNo, 'Monday' AS DayName UNION ALL SELECT 2, 'Tuesday' UNION ALL SELECT 3, 'Wednesday'
            UNION ALL SELECT 4, 'Thursday' UNION ALL SELECT 5, 'Friday') d
ORDER BY d.DayNo, 1 + (s.StaffID + c.ClassID) % 3, c.ClassID;

INSERT INTO Menu (SchoolCode, MenuName)
SELECT sc.SchoolCode, m.MenuName FROM School sc
CROSS JOIN (SELECT 'Attendance' AS MenuName UNION ALL SELECT 'Timetable' UNION ALL SELECT 'Bulk SMS'
            UNION ALL SELECT 'Staff Attendance' UNION ALL SELECT 'Profile') m;

INSERT INTO FAQ (Question, Answer) VALUES
    ('How do I register?', 'Enter your mobile number and a password, then the OTP sent to you by SMS.'),
    ('I forgot my password.', 'Use Forgot Password on the registered phone: the password comes by SMS.'),
    ('I have a new phone.', 'Use Change Device with your mobile number and password.');

INSERT INTO Package VALUES ('Monthly', 100.00), ('Quarterly', 270.00), ('Yearly', 1000.00);
