/*
 * Runs the staff app's web methods against the live service through Service.Call and checks the
 * JSON answers, then the rules behind them: device binding, password checks, school routing and
 * error answers. Expected names, counts and IDs come from the seed data, so they change with it.
 * Each test that changes state (OTP, attendance, pictures, device, bulk SMS) uses its own seeded
 * staff member, so the tests do not depend on each other's order. Queued SMS text is read straight
 * from the database outbox through Service.Sms.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static StaffAppWebService.Tests.Service;

namespace StaffAppWebService.Tests;

/// <summary>
/// One test a job, through the running service, then the rules the jobs rest on. Tests that change
/// state use seeded staff members of their own.
/// </summary>
public class StaffAppTests
{
    /// <summary>
    /// Shared by tests that only read, or whose calls are refused, so no test changes what another
    /// sees through her.
    /// </summary>
    static readonly Dictionary<string, string?> Asha = Staff("9876500001", "pass1", "IMEI-AA-1");

    /// <summary>
    /// The ! only silences the compiler: a missing node gives a NullReferenceException, and a node
    /// that is not a JSON string makes GetValue throw, so either case fails the test.
    /// </summary>
    static string Text(JsonNode? node) => node!.GetValue<string>();

    /// <summary>
    /// The service's failure answer is an object whose ResponseMsg is "Error"; some tests also
    /// check its ErrNo.
    /// </summary>
    static void AssertError(JsonNode answer) => Assert.Equal("Error", Text(answer["ResponseMsg"]));

    /// <summary>
    /// Reads the newest outbox message for the number. An empty outbox throws, and a last message
    /// that is not an OTP gives "", because a failed match has an empty group.
    /// </summary>
    static string Otp(string mobileNo) => Regex.Match(Sms(mobileNo)[^1], @"^Your OTP is (\d{6})$").Groups[1].Value;

    /// <summary>An uncompressed 24-bit bitmap, large enough to reach the database in several TDS packets.</summary>
    static string Bitmap(int width, int height)
    {
        // Each row of width*3 bytes is padded to a multiple of 4. For 48 by 48 that is 144 bytes a
        // row, so 6912 + 54 = 6966 bytes, or 9288 base64 characters.
        int size = 54 + (width * 3 + 3) / 4 * 4 * height;
        var bitmap = new byte[size];
        "BM"u8.CopyTo(bitmap);
        BitConverter.TryWriteBytes(bitmap.AsSpan(2), size);
        BitConverter.TryWriteBytes(bitmap.AsSpan(10), 54);
        BitConverter.TryWriteBytes(bitmap.AsSpan(14), 40);
        BitConverter.TryWriteBytes(bitmap.AsSpan(18), width);
        BitConverter.TryWriteBytes(bitmap.AsSpan(22), height);
        BitConverter.TryWriteBytes(bitmap.AsSpan(26), (short)1);
        BitConverter.TryWriteBytes(bitmap.AsSpan(28), (short)24);
        return Convert.ToBase64String(bitmap);
    }

    [Fact]
    public void SendOTP_and_ReSendOTP_each_queue_a_new_OTP_by_SMS()
    {
        var arjun = Staff("9876500005", "new5", "IMEI-NEW-5");
        Assert.Equal("9876500005", Text(Call("SendOTPForRegistration", arjun)["ReturnMobileNo"]));
        Assert.Equal("9876500005", Text(Call("ReSendOTPForRegistration", arjun)["ReturnMobileNo"]));
        // Assert.Collection needs exactly two messages, one for each call, so the outbox must hold
        // nothing else for this number.
        Assert.Collection(Sms("9876500005"),
            first => Assert.Matches(@"^Your OTP is \d{6}$", first),
            second => Assert.Matches(@"^Your OTP is \d{6}$", second));
    }

    [Fact]
    public void VerifyOTP_registers_with_the_OTP_from_the_SMS_and_refuses_a_wrong_one()
    {
        var meena = Staff("9876500004", "new4", "IMEI-NEW-4");
        // The number cannot log in before registration.
        AssertError(Call("DoLogin", meena));
        Call("SendOTPForRegistration", meena);
        string otp = Otp("9876500004");

        // Picks a code that surely differs from the real OTP: 000001 when the OTP happens to be
        // 000000, else 000000.
        var refused = Call("VerifyOTPForRegistration", meena, ("OTP", otp == "000000" ? "000001" : "000000"));
        AssertError(refused);
        Assert.Equal("1", Text(refused["ErrNo"]));

        var registered = Call("VerifyOTPForRegistration", meena, ("OTP", otp));
        Assert.Equal("Meena Iyer", Text(registered["staffname"]));
        // Registration answers with one object carrying five menus, while DoLogin answers with an
        // array, hence the index 0.
        Assert.Equal(5, registered["Menus"]!.AsArray().Count);
        Assert.Equal("Meena Iyer", Text(Call("DoLogin", meena)[0]!["staffname"]));
    }

    [Fact]
    public void Login_gives_the_staff_fields_lower_cased_and_the_menus()
    {
        // DoLogin gives an array of one object without Menus; DoLoginForMenu below gives a single
        // object with the school name and the menus.
        var login = Call("DoLogin", Asha).AsArray().Single()!;
        Assert.Equal("Success", Text(login["ResponseMsg"]));
        Assert.Equal("9876500001", Text(login["ReturnMobileNo"]));
        Assert.Equal("Asha Rao", Text(login["staffname"]));
        Assert.Null(login["Menus"]);

        var withMenus = Call("DoLoginForMenu", Asha);
        Assert.Equal("Green Valley School", Text(withMenus["schoolname"]));
        Assert.Equal(["Attendance", "Timetable", "Bulk SMS", "Staff Attendance", "Profile"],
            withMenus["Menus"]!.AsArray().Select(menu => Text(menu!["menuname"])));
    }

    [Fact]
    public void A_wrong_password_gives_the_Error_JSON()
    {
        // Only the password's case differs from the seeded pass1, so the refusal shows the
        // password is compared case-sensitively.
        var wrong = Staff("9876500001", "PASS1", "IMEI-AA-1");
        Assert.Equal("1", Text(Call("DoLoginForMenu", wrong)["ErrNo"]));
        AssertError(Call("GetClassSection", wrong));
        AssertError(Call("GetStaffProfile", wrong));
    }

    [Fact]
    public void A_school_whose_code_starts_BB_is_served_through_Server2()
    {
        // The BB01 school's data differ from AA01's (Blue Hill School, classes 3 and 4), so a call
        // answered from the wrong school's data shows up as a wrong name or wrong class IDs.
        var lata = Staff("9876500021", "pass21", "IMEI-BB-21", "BB01");
        Assert.Equal("Blue Hill School", Text(Call("DoLoginForMenu", lata)["schoolname"]));
        Assert.Equal(["3", "4"], Call("GetClassSection", lata)["ClassSection"]!.AsArray().Select(c => Text(c!["classid"])));
    }

    [Fact]
    public void School_menus_come_as_an_array()
    {
        var menus = Call("GetSchoolWiseMenus_JSON", Asha).AsArray();
        Assert.Equal("Attendance", Text(menus[0]!["menuname"]));
        Assert.Equal(5, menus.Count);
    }

    [Fact]
    public void An_uploaded_profile_picture_is_saved_and_named_in_the_profile()
    {
        var rahul = Staff("9876500007", "pass7", "IMEI-AA-7");
        // Needs Rahul to have no picture yet, as seeded; after an upload this first check would no
        // longer hold.
        Assert.Equal("", Text(Call("GetStaffProfile", rahul)["staffimagename"]));

        var updated = Call("UpdateStaffProfilePic", rahul, ("base64String", Bitmap(48, 48)));
        Assert.Equal("9876500007", Text(updated["ReturnMobileNo"]));
        var profile = Call("GetStaffProfile", rahul);
        Assert.Equal("Rahul Verma", Text(profile["staffname"]));
        string name = Text(profile["staffimagename"]);
        // The saved name is the mobile number, an underscore, 17 digits and .Jpeg.
        Assert.Matches(@"^9876500007_\d{17}\.Jpeg$", name);
        // The file is looked for in src/ProfilePics, so the service must write into the folder
        // these tests can see.
        Assert.True(File.Exists(Path.Combine(ProfilePics, name)));
    }

    [Fact]
    public void A_broken_base64_image_gives_the_Error_JSON()
    {
        AssertError(Call("UpdateStaffProfilePic", Asha, ("base64String", "not an image")));
        // The first string is not valid base64; the second is, so its refusal must come from
        // reading the bytes as an image.
        AssertError(Call("UpdateStaffProfilePic", Asha, ("base64String", "aGVsbG8=")));
    }

    [Fact]
    public void GetPassword_sends_the_password_by_SMS_to_the_registered_device_only()
    {
        // GetPassword needs no password, only the registered IMEI. The exact one-message check
        // below also proves the refused call queued nothing.
        AssertError(Call("GetPassword", Staff("9876500008", "", "IMEI-OTHER")));
        Assert.Equal("9876500008", Text(Call("GetPassword", Staff("9876500008", "", "IMEI-AA-8"))["ReturnMobileNo"]));
        Assert.Equal(["Your password is pass8"], Sms("9876500008"));
    }

    [Fact]
    public void Classes_come_under_ClassSection()
    {
        var classes = Call("GetClassSection", Asha)["ClassSection"]!.AsArray();
        Assert.Equal(["V A", "V B"], classes.Select(c => Text(c!["classname"]) + " " + Text(c!["division"])));
    }

    [Fact]
    public void Students_of_a_class_come_under_StudentList()
    {
        // Assert.Equal on the sequence checks the order as well as the names.
        var students = Call("GetStudentList", Asha, ("ClassID", "1"))["StudentList"]!.AsArray();
        Assert.Equal(["Aarav Patil", "Diya Kulkarni", "Kabir Shinde"], students.Select(s => Text(s!["studentname"])));
    }

    [Fact]
    public void Marked_student_attendance_is_read_back_in_the_report_and_todays_student_list()
    {
        var nikhil = Staff("9876500009", "pass9", "IMEI-AA-9");
        // GetStudentList takes no AttDate, so attendance is marked for today in order to show up
        // in the student list.
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        // Each entry is a student ID and a status joined by '#', with entries separated by commas;
        // the report returns them in the order 104, 105, 106.
        var marked = Call("MarkStudAttd", nikhil, ("StudentIDsWithAttStatus", "104#P,105#A,106#P"), ("PeriodID", "2"),
            ("AttDate", today), ("ClassID", "2"));
        Assert.Equal("9876500009", Text(marked["ReturnMobileNo"]));

        var report = Call("GetStudentAttReport", nikhil, ("PeriodID", "2"), ("AttDate", today), ("ClassID", "2"));
        Assert.Equal(["P", "A", "P"], report["Students"]!.AsArray().Select(s => Text(s!["attdstatus"])));
        var list = Call("GetStudentList", nikhil, ("ClassID", "2"), ("PeriodID", "2"));
        Assert.Equal(["P", "A", "P"], list["StudentList"]!.AsArray().Select(s => Text(s!["attdstatus"])));
        // Period 6 was not marked, so every student comes back with an empty status.
        var otherPeriod = Call("GetStudentAttReport", nikhil, ("PeriodID", "6"), ("AttDate", today), ("ClassID", "2"));
        Assert.All(otherPeriod["Students"]!.AsArray(), s => Assert.Equal("", Text(s!["attdstatus"])));
    }

    [Fact]
    public void Marked_staff_attendance_is_read_back_in_GetStaffAttd()
    {
        var divya = Staff("9876500010", "pass10", "IMEI-AA-10");
        // November 2026 is read back below, and December 2026 must stay empty.
        var marked = Call("MarkStaffAttd", divya, ("Latitude", "18.52"), ("Longitude", "73.85"), ("AttDate", "2026-11-03"));
        Assert.Equal("9876500010", Text(marked["ReturnMobileNo"]));

        // Single needs Divya to have exactly one attendance day in that month.
        var days = Call("GetStaffAttd", divya, ("Month", "11"), ("Year", "2026"))["StaffAttd"]!.AsArray().Single()!;
        Assert.Equal("2026-11-03", Text(days["attdate"]));
        Assert.Equal("73.85", Text(days["longitude"]));
        Assert.Empty(Call("GetStaffAttd", divya, ("Month", "12"), ("Year", "2026"))["StaffAttd"]!.AsArray());
    }

    [Fact]
    public void Staff_timetable_own_and_by_staff_ID_come_under_Periods()
    {
        var own = Call("GetStaffWiseTimeTable", Asha)["Periods"]!.AsArray();
        // Ten periods, all of Asha's subject, as seeded.
        Assert.Equal(10, own.Count);
        Assert.All(own, p => Assert.Equal("Mathematics", Text(p!["subject"])));

        var ravis = Call("GetStaffWiseTimeTableByStaffID", Asha, ("StaffID", "2"))["Periods"]!.AsArray();
        Assert.Equal(10, ravis.Count);
        Assert.All(ravis, p => Assert.Equal("Ravi Kumar", Text(p!["staffname"])));

        var header = Call("GetStaffTimeTable", Asha, ("ClassID", "1"));
        Assert.Equal("Success", Text(header["ResponseMsg"]));
        Assert.Equal("9876500001", Text(header["ReturnMobileNo"]));
    }

    [Fact]
    public void Staff_list_comes_under_StaffList()
    {
        var staff = Call("GetAllStaff", Asha)["StaffList"]!.AsArray();
        // Eleven staff members in the seed data; the count changes if the seed changes.
        Assert.Equal(11, staff.Count);
        Assert.Contains(staff, s => Text(s!["staffname"]) == "Ravi Kumar");
    }

    [Fact]
    public void Class_timetable_comes_under_Periods()
    {
        var week = Call("GetClassWiseTimeTable", Asha, ("ClassID", "1"))["Periods"]!.AsArray();
        Assert.Equal(15, week.Count);
        Assert.All(week, p => Assert.Equal("1", Text(p!["classid"])));
    }

    [Fact]
    public void A_days_class_periods_come_under_Periods()
    {
        var monday = Call("GetClassPeriods", Asha, ("ClassID", "1"), ("DayName", "Monday"))["Periods"]!.AsArray();
        // Periods come back in period order.
        Assert.Equal(["1", "2", "3"], monday.Select(p => Text(p!["periodno"])));
        Assert.All(monday, p => Assert.Equal("Monday", Text(p!["dayname"])));
    }

    [Fact]
    public void Login_from_another_device_is_refused_until_ChangeDevice()
    {
        // Kavya is seeded with IMEI-AA-6, so a new IMEI is refused, and so is a device change with
        // a wrong password.
        var kavyaNewPhone = Staff("9876500006", "pass6", "IMEI-NEW-6");
        AssertError(Call("DoLoginForMenu", kavyaNewPhone));
        AssertError(Call("ChangeDevice", Staff("9876500006", "wrong", "IMEI-NEW-6")));

        Assert.Equal("9876500006", Text(Call("ChangeDevice", kavyaNewPhone)["ReturnMobileNo"]));
        Assert.Equal("Kavya Menon", Text(Call("DoLoginForMenu", kavyaNewPhone)["staffname"]));
        // After the change the old IMEI is refused, so only one device is bound at a time.
        AssertError(Call("DoLoginForMenu", Staff("9876500006", "pass6", "IMEI-AA-6")));
    }

    [Fact]
    public void About_school_gives_the_schools_details()
    {
        var school = Call("GetAboutSchool", Asha);
        Assert.Equal("Green Valley School", Text(school["schoolname"]));
        Assert.Equal("greenvalley.example", Text(school["website"]));
    }

    [Fact]
    public void FAQ_comes_under_FAQs_for_a_staff_mobile_only()
    {
        Assert.Equal(3, Call("GetFAQ", Asha)["FAQs"]!.AsArray().Count);
        // An unknown mobile number with an empty password gets the Error answer.
        AssertError(Call("GetFAQ", Staff("9000000000", "", "")));
    }

    [Fact]
    public void Bulk_SMS_is_queued_for_the_classes_given_and_seen_in_summary_and_report()
    {
        var sanjay = Staff("9876500011", "pass11", "IMEI-AA-11");
        // Classes 1 and 2 hold six students together, giving smscount 6 and one queued message for
        // each parent mobile.
        var sent = Call("SendBulkSMS", sanjay, ("ClassIDs", "1,2"), ("SMSMessage", "Holiday on Friday"), ("SMSDateTime", "2026-12-14 10:30"));
        Assert.Equal("6", Text(sent["smscount"]));
        Assert.Equal(["Holiday on Friday"], Sms("9812300006"));

        // Single needs this to be Sanjay's only bulk SMS, which is why the test uses its own staff
        // member.
        var summary = Call("GetBulkSMSSummary", sanjay)["SMSMessages"]!.AsArray().Single()!;
        Assert.Equal("Holiday on Friday", Text(summary["smsmessage"]));
        Assert.Equal("2026-12-14 10:30:00", Text(summary["smsdatetime"]));
        var report = Call("GetBulkSMSReport", sanjay, ("SMSSummaryID", Text(summary["smssummaryid"])))["Students"]!.AsArray();
        Assert.Equal(["9812300001", "9812300002", "9812300003", "9812300004", "9812300005", "9812300006"],
            report.Select(s => Text(s!["mobileno"])));
        Assert.All(report, s => Assert.Equal("Queued", Text(s!["deliverystatus"])));
    }

    [Fact]
    public void A_database_error_gives_the_Error_JSON()
    {
        // The month is an integer parameter, so the database refuses a month's name.
        AssertError(Call("GetStaffAttd", Asha, ("Month", "November"), ("Year", "2026")));
    }

    [Fact]
    public void Parent_user_info_is_found_by_GR_number_and_parent_mobile()
    {
        // This method takes plain SOAP parameters rather than strJSON, so it uses the second Call
        // overload. The GR number joins school code AA01 and 1001 with '#'.
        var info = Call("GetUserInfo_JSON", ("FullGRNumber", "AA01#1001"), ("MobileNo", "9812300001"), ("IMEINo", "IMEI-P1")).AsArray().Single()!;
        Assert.Equal("Aarav Patil", Text(info["studentname"]));
        Assert.Equal("9812300001", Text(info["returnmobileno"]));
        // The same GR number with a different parent mobile is refused.
        AssertError(Call("GetUserInfo_JSON", ("FullGRNumber", "AA01#1001"), ("MobileNo", "9812300002"), ("IMEINo", "IMEI-P1")));
    }
}
