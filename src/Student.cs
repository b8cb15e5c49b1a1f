/*
 * Pairs one student identifier with an attendance status, both held as plain strings through
 * unchecked properties that start as null.
 */
namespace StaffAppWebService
{
    public class Student
    {
        private string _StudentID;
        private string _AttdStatus;

        public string StudentID
        {
            get { return _StudentID; }
            set { _StudentID = value; }
        }

        public string AttdStatus
        {
            get { return _AttdStatus; }
            set { _AttdStatus = value; }
        }
    }
}
