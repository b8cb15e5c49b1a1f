/*
 * Holds a flat set of text values that are passed around together: each public property reads and
 * writes its own private backing field with no checks, conversion or side effects. Every field
 * starts as null until it is set. No property depends on another, so they can be set in any order
 * and any of them can stay unset. Numbers, coordinates, dates and encoded data are all kept as
 * plain strings, so parsing and validation are left to the code that reads them.
 */
namespace StaffAppWebService
{
    public class Staff
    {
        /// <summary>
        /// Each backing field is used only by its matching property, and a field that is never
        /// assigned reads back as null.
        /// </summary>
        private string _FullGRNumber;
        private string _MobileNo;
        private string _Password;
        private string _IMEINo;
        private string _RegID_PushNotification;
        private string _AppVersion;
        private string _OTP;
        private string _SchoolCode;
        private string _ClassID;
        /// <summary>
        /// Latitude and Longitude are stored as text, so whatever number format a caller supplies
        /// is kept exactly as given and no range is checked here.
        /// </summary>
        private string _Latitude;
        private string _Longitude;
        /// <summary>
        /// AttDate and SMSDateTime carry no enforced format, so two callers can store the same
        /// moment as different strings.
        /// </summary>
        private string _AttDate;
        private string _PeriodID;
        /// <summary>
        /// The value is stored exactly as passed, and nothing in this class decodes it or checks
        /// that it is valid Base64.
        /// </summary>
        private string _base64String;
        /// <summary>
        /// This is a single string, so any way of packing several students and their statuses into
        /// it depends on the code that builds and reads it.
        /// </summary>
        private string _StudentIDsWithAttStatus;
        private string _SMSMessage;
        private string _ClassIDs;
        private string _SMSDateTime;
        private string _MessageTypeID;
        /// <summary>
        /// Year and Month are unchecked text, so an out-of-range or non-numeric value is accepted
        /// and returned unchanged.
        /// </summary>
        private string _Year;
        private string _Month;
        private string _SMSSummaryID;
        private string _StaffID;
        private string _DayName;

        public string FullGRNumber
        {
            get { return _FullGRNumber; }
            set { _FullGRNumber = value; }
        }

        public string MobileNo
        {
            get { return _MobileNo; }
            set { _MobileNo = value; }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public string IMEINo
        {
            get { return _IMEINo; }
            set { _IMEINo = value; }
        }

        public string RegID_PushNotification
        {
            get { return _RegID_PushNotification; }
            set { _RegID_PushNotification = value; }
        }

        public string AppVersion
        {
            get { return _AppVersion; }
            set { _AppVersion = value; }
        }

        public string OTP
        {
            get { return _OTP; }
            set { _OTP = value; }
        }

        public string SchoolCode
        {
            get { return _SchoolCode; }
            set { _SchoolCode = value; }
        }

        public string ClassID
        {
            get { return _ClassID; }
            set { _ClassID = value; }
        }

        public string Latitude
        {
            get { return _Latitude; }
            set { _Latitude = value; }
        }

        public string Longitude
        {
            get { return _Longitude; }
            set { _Longitude = value; }
        }

        public string AttDate
        {
            get { return _AttDate; }
            set { _AttDate = value; }
        }

        public string PeriodID
        {
            get { return _PeriodID; }
            set { _PeriodID = value; }
        }

        public string base64String
        {
            get { return _base64String; }
            set { _base64String = value; }
        }

        public string StudentIDsWithAttStatus
        {
            get { return _StudentIDsWithAttStatus; }
            set { _StudentIDsWithAttStatus = value; }
        }

        public string SMSMessage
        {
            get { return _SMSMessage; }
            set { _SMSMessage = value; }
        }

        public string ClassIDs
        {
            get { return _ClassIDs; }
            set { _ClassIDs = value; }
        }

        public string SMSDateTime
        {
            get { return _SMSDateTime; }
            set { _SMSDateTime = value; }
        }

        public string MessageTypeID
        {
            get { return _MessageTypeID; }
            set { _MessageTypeID = value; }
        }

        public string Year
        {
            get { return _Year; }
            set { _Year = value; }
        }

        public string Month
        {
            get { return _Month; }
            set { _Month = value; }
        }

        public string SMSSummaryID
        {
            get { return _SMSSummaryID; }
            set { _SMSSummaryID = value; }
        }

        public string StaffID
        {
            get { return _StaffID; }
            set { _StaffID = value; }
        }

        public string DayName
        {
            get { return _DayName; }
            set { _DayName = value; }
        }
    }
}
