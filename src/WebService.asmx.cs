/*
 * Exposes ASMX operations that each take a request, run one stored procedure on a connection
 * chosen from a school code, and return the result as JSON text. Most published operations
 * deserialize a JSON string into a Staff object, pass its fields positionally to
 * SqlHelper.ExecuteDataset, and serialize either the first result table or the whole DataSet. They
 * then rename the lowercase keys, sometimes strip brackets or rename Menus, and replace the whole
 * reply with a fixed error object unless the first row echoes the caller's mobile number. No state
 * is shared between calls: every method opens its own connection and closes it in finally, so
 * operations can be called in any order.
 */
using AppHelper;
using Helper;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Web;
using System.Web.Services;
using System.Drawing;

namespace StaffAppWebService
{
    /// <summary>
    /// Summary description for MyService
    /// </summary>
    [System.Web.Services.WebService(Namespace = "http://tempuri.org/")]
    [System.Web.Services.WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class MyService : System.Web.Services.WebService
    {
        /// <summary>
        /// Maps a code to a connection key name by its first two characters, compared after
        /// ToUpper: AA gives Server1, BB gives Server2, CC gives Server3, and anything else keeps
        /// the default Server1. For example bb1042 upper-cases to BB and yields Server2. A null
        /// code makes Substring throw, and so does one shorter than two characters. The catch then
        /// returns the default, so this method never throws and every caller gets one of the three
        /// keys.
        /// </summary>
        private string GetKeyName(string ServerCode)
        {

            string KeyName = "Server1";

            try
            {

                // Only the first two characters are read, so AA#17 and AAX route the same way.
                // This is what lets the FullGRNumber methods pass their whole code#number string
                // here.
                if (ServerCode.Substring(0, 2).ToUpper() == "AA")
                {
                    KeyName = "Server1";
                }
                else if (ServerCode.Substring(0, 2).ToUpper() == "BB")
                {
                    KeyName = "Server2";
                }
                else if (ServerCode.Substring(0, 2).ToUpper() == "CC")
                {

                    KeyName = "Server3";
                }

                return KeyName;

            }
            catch (Exception ex)
            {
                return KeyName;
            }
        }

        /// <summary>
        /// Sends the registration OTP request: school code, mobile number, password, IMEI, push
        /// registration ID, app version and the literal Android go to the procedure, and only
        /// Tables[0] comes back as JSON. The reply is passed through only when its first row echoes
        /// the same mobile number. Otherwise, and on any exception inside try, the caller gets the
        /// fixed error object.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string SendOTPForRegistration(string strJSON)
        {

            // Declared outside try so that finally can reach it; it is still null when the failure
            // comes before OpenConnection.
            SqlConnection DBCon = null;

            // Deserialization runs before try, so malformed JSON throws out of the web method as a
            // fault instead of producing the error object.
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                DataSet myDs = new DataSet();

                // The same SchoolCode field picks the connection key through GetKeyName and is
                // also the first procedure argument, so the database chosen and the school queried
                // always come from one value.
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                // Values are given without names in a fixed order; swapping two of them here
                // changes which value each position receives.
                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_Registration_SendOTP]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, "Android");

                CommonFunctions ObjCommon = new CommonFunctions();
                // Only Tables[0] is serialized; any further result sets the procedure returns
                // never reach the reply.
                string ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                // String.Replace is ordinal and case-sensitive, so only the exact lowercase
                // spellings are renamed. It acts on the whole text, keys and values alike, so a
                // column value containing responsemsg changes too.
                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");


                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                // The removal applies to every bracket in the text, including those inside column
                // values: a serialized [{"a":"x[1]"}] becomes {"a":"x1"}.
                ReturnVal = ReturnVal.Replace("]", "");

                // myDs cannot be null here, because Tables[0] was already read above. The
                // effective guard is the row lookup below: an empty Tables[0], or one without a
                // ReturnMobileNo column, throws and sends control to the catch.
                if (myDs != null)
                {
                    // Compares plain strings with no trimming or case folding: a request for 12345
                    // and a returned 012345 differ, so the whole reply is replaced by the error
                    // object.
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        // The mobile number is concatenated without quotes: for MobileNo 12345 the
                        // text is {"ResponseMsg": "Error","ReturnMobileNo":12345}.
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                // Any exception inside try yields the same error object as a mismatched mobile
                // number. This covers opening the connection, the procedure, serialization and the
                // row lookup.
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                // Runs on every path, including when OpenConnection was never reached and DBCon is
                // still null, so the connection opened above is handed back before the reply
                // leaves.
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Calls the same procedure with the same argument list as SendOTPForRegistration and
        /// post-processes the result identically, so at this level a resend and a first send
        /// produce the same request to the database.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ReSendOTPForRegistration(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                DataSet myDs = new DataSet();

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_Registration_SendOTP]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, "Android");

                CommonFunctions ObjCommon = new CommonFunctions();
                // As in the send step, only the first result table is serialized before the key
                // renaming and bracket removal.
                string ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");



                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {

                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";

            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Checks an OTP by sending the same seven values as the send step plus ObjRequest.OTP as
        /// an eighth argument. It serializes the entire DataSet with CustomDataSetConverter and
        /// indented formatting, not only Tables[0]. No brackets are stripped, so the converter's
        /// structure reaches the client intact. Its error object carries an extra ErrNo field set
        /// to "1", shared by DoLogin and DoLoginForMenu.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string VerifyOTPForRegistration(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                DataSet myDs = new DataSet();

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_Registration_VerifyOTP_ForMenu]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, "Android", ObjRequest.OTP);

                // A fresh settings object per call registers CustomDataSetConverter, which takes
                // over how the DataSet is written; Indented only adds line breaks and spacing.
                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                string ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                // The renaming runs on the text the converter produced, so it covers keys from
                // every table in the DataSet, not just the first.
                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                if (myDs != null)
                {
                    // The check still reads only the first row of Tables[0], even though every
                    // table was serialized.
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ErrNo\": \"1\",\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ErrNo\": \"1\",\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Logs in with the six request values, without the platform literal, and returns Tables[0]
        /// through SerializeToJson with the lowercase keys renamed. Unlike the OTP methods it keeps
        /// the square brackets, so the client receives the serializer's output shape unchanged. Its
        /// error object includes ErrNo.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string DoLogin(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                DataSet myDs = new DataSet();

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_DoLogin_ForMenu]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion);

                CommonFunctions ObjCommon = new CommonFunctions();
                // Brackets are kept here, unlike SendOTPForRegistration, so a client parsing both
                // replies must accept two shapes.
                string ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ErrNo\": \"1\",\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ErrNo\": \"1\",\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Same procedure and arguments as DoLogin, but every result set is serialized through
        /// CustomDataSetConverter instead of only the first table. Failures return the ErrNo
        /// variant of the error object.
        /// </summary>
        [WebMethod(EnableSession = true)] // Uses JSON Converter
        public string DoLoginForMenu(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;
                DataSet myDs = new DataSet();

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_DoLogin_ForMenu]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                // ReturnVal starts empty and is only filled here; any exception before this line
                // skips straight to the catch.
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ErrNo\": \"1\",\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ErrNo\": \"1\",\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Fetches school menus, passing only school code, mobile number, IMEI and the literal
        /// Android. The reply is the raw SerializeToJson text of Tables[0]: no key renaming, no
        /// bracket removal and no ReturnMobileNo check. An empty first table is therefore
        /// serialized and returned rather than turned into the error object.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetSchoolWiseMenus_JSON(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetMenuSchoolWise]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.IMEINo, "Android");

                CommonFunctions ObjCommon = new CommonFunctions();
                // Returned exactly as the serializer produced it, lowercase keys included.
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Reads the staff profile with the standard six request values. It returns Tables[0] as a
        /// bracket-free, key-renamed JSON text, gated by the first-row mobile check like
        /// SendOTPForRegistration.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetStaffProfile(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetStaffDetail]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion);

                CommonFunctions ObjCommon = new CommonFunctions();
                // Only Tables[0] is serialized, so a procedure that returns more than one result
                // set loses the rest here.
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Stores a new profile picture in two steps. First Base64ToImage decodes base64String and
        /// writes it as a file under ProfilePics. Then the update procedure runs with the raw
        /// bytes, the base64 text and the file name. Text that does not decode, or is not an image,
        /// returns the error object before any connection is opened. The file is written before the
        /// database call, so it stays on disk even when the procedure fails afterwards.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string UpdateStaffProfilePic(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;
                // The name is the mobile number, an underscore and the current local time to the
                // millisecond as 17 digits, in the form yyyyMMddHHmmssfff. Path.GetFileName then
                // keeps only the text after the last directory separator.
                string imageName = Path.GetFileName(ObjRequest.MobileNo + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                Image image;

                // The inner try only makes bad image data return early. The reply is the same
                // error object as for any other failure, and the outer finally still runs with
                // DBCon null.
                try
                {
                    image = Base64ToImage(ObjRequest.base64String, imageName);
                }
                catch (Exception ex)
                {
                    return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                }
                // Only the saved file is needed afterwards, so the returned Image is disposed at
                // once to release its GDI+ resources.
                image.Dispose();


                DataSet myDs = new DataSet();

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                // The same text was already decoded successfully inside Base64ToImage, so this
                // second decode cannot fail at this point.
                Byte[] imageBytes = Convert.FromBase64String(ObjRequest.base64String);


                // Opens the connection only if OpenConnection handed it back closed; an open one
                // is used as it is.
                if (DBCon.State == ConnectionState.Closed)
                    DBCon.Open();

                // This call builds its own SqlCommand instead of going through
                // SqlHelper.ExecuteDataset, so parameters here are bound by name and their order
                // does not matter.
                SqlCommand cmd = new SqlCommand("usp_StaffApp_UpdateStaffDetail", DBCon);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SchoolAppCode", ObjRequest.SchoolCode);
                cmd.Parameters.AddWithValue("@MobileNo", ObjRequest.MobileNo);
                cmd.Parameters.AddWithValue("@Password", ObjRequest.Password);
                cmd.Parameters.AddWithValue("@IMEINo", ObjRequest.IMEINo);
                cmd.Parameters.AddWithValue("@RegID_PushNotification", ObjRequest.RegID_PushNotification);
                cmd.Parameters.AddWithValue("@AppVersionNo", ObjRequest.AppVersion);
                // The bytes get an explicit SqlDbType.Image type, while the other values use
                // AddWithValue and have their SQL types inferred from the .NET values.
                cmd.Parameters.Add("@ImageData", SqlDbType.Image).Value = imageBytes;

                cmd.Parameters.AddWithValue("@StaffImageBase64", ObjRequest.base64String);
                // The stored name gets the same .Jpeg suffix that Base64ToImage adds to the file,
                // so the name in the database and the file name on disk match.
                cmd.Parameters.AddWithValue("@StaffImageName", imageName + ".Jpeg");


                // Fill runs the procedure and loads its result sets into myDs. Because the
                // connection is already open, Fill leaves it open and the finally below closes it.
                SqlDataAdapter oDA = new SqlDataAdapter(cmd);

                oDA.Fill(myDs);


                CommonFunctions ObjCommon = new CommonFunctions();
                // From here on the method follows the common pattern: Tables[0] only, keys
                // renamed, brackets removed, then the first-row mobile check.
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Decodes a base64 string, builds a System.Drawing Image from the bytes, and saves it as
        /// FileName plus .Jpeg in ProfilePics. The folder is resolved through Server.MapPath, so it
        /// needs a current request. Invalid base64 throws FormatException and bytes that are not a
        /// readable image make Image.FromStream throw; UpdateStaffProfilePic relies on both to
        /// return early. The caller owns the returned Image and must dispose it.
        /// </summary>
        private Image Base64ToImage(string base64String, string FileName)
        {
            // Convert Base64 String to byte[]
            byte[] imageBytes = Convert.FromBase64String(base64String);


            using (MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
            {
                ms.Write(imageBytes, 0, imageBytes.Length);
                // The second argument true asks GDI+ to apply the colour-management information
                // embedded in the image data.
                Image image = Image.FromStream(ms, true);


                //Save image to file
                string savePath = System.IO.Path.Combine(Server.MapPath("~/ProfilePics"), FileName + ".Jpeg");

                image.Save(savePath);
                return image;

            }



        }

        /// <summary>
        /// Calls usp_StaffApp_GetPassword with only school code, mobile number and IMEI, with no
        /// password or app version. The reply follows the common single-table pattern: keys
        /// renamed, brackets removed, and the error object whenever the first row's ReturnMobileNo
        /// differs from the request.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetPassword(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetPassword]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.IMEINo);

                CommonFunctions ObjCommon = new CommonFunctions();
                // As elsewhere, only the first result table is serialized.
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// Lists classes for the caller: the whole DataSet goes through CustomDataSetConverter, and
        /// every occurrence of the text Menus is then renamed to ClassSection. GetStudentList, the
        /// timetable methods, GetAllStaff, GetFAQ and the SMS and attendance reports apply the same
        /// step with their own names.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetClassSection(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetClassDiv]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification, ObjRequest.AppVersion);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // The Replace is case-sensitive and global: it also changes Menus inside column
                // values, and a key such as SubMenus would become SubClassSection.
                ReturnVal = ReturnVal.Replace("Menus", "ClassSection");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Lists students for ObjRequest.ClassID, optionally narrowed by PeriodID. The result is
        /// the converter's DataSet JSON with Menus renamed to StudentList and the usual first-row
        /// mobile check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetStudentList(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                // The conditional's result type is SqlString, so a null PeriodID reaches the
                // procedure as SqlString.Null, a database NULL, rather than as a .NET null.
                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetStudentbyCLSID]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.ClassID,
                                                        ObjRequest.PeriodID != null ? ObjRequest.PeriodID : SqlString.Null);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                // Serialized before the mobile check, so the work is discarded whenever the check
                // fails.
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                ReturnVal = ReturnVal.Replace("Menus", "StudentList");


                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Records student attendance. StudentIDsWithAttStatus is passed through as one value
        /// without parsing here, followed by PeriodID, AttDate and the class number. The reply is
        /// the bracket-free, key-renamed Tables[0] text, gated by the first-row mobile check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string MarkStudAttd(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;
                int CLSID;

                // A null ClassID becomes 0. Otherwise Convert.ToInt16 converts it, so 42 gives 42,
                // while a value beyond 32767 or a non-numeric text throws and ends in the error
                // object.
                if (ObjRequest.ClassID == null)
                    CLSID = 0;
                else
                    CLSID = Convert.ToInt16(ObjRequest.ClassID);

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_MarkStudentAttd]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.StudentIDsWithAttStatus,
                                                        ObjRequest.PeriodID, ObjRequest.AttDate, CLSID);

                CommonFunctions ObjCommon = new CommonFunctions();
                // Only the first result table is serialized for the reply.
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Marks attendance for the caller with Latitude, Longitude and AttDate after the six
        /// standard values. The coordinates are passed as received, with no range check in this
        /// method.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string MarkStaffAttd(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                // The last three values are latitude, longitude and date in that order; the
                // procedure receives them positionally.
                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_MarkStaffAttd]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.Latitude,
                                                        ObjRequest.Longitude, ObjRequest.AttDate);

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Returns the caller's timetable as converter JSON for the whole DataSet, with Menus
        /// renamed to Periods. GetStaffTimeTable calls the same procedure with the same arguments
        /// but returns only Tables[0] without brackets.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetStaffWiseTimeTable(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetTimeTableStaffWise]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification, ObjRequest.AppVersion);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                ReturnVal = ReturnVal.Replace("Menus", "Periods");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Same steps as GetStaffWiseTimeTable, but ObjRequest.StaffID goes as a seventh argument
        /// to a separate procedure. The mobile check still compares against the caller's mobile
        /// number, not the requested staff member's.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetStaffWiseTimeTableByStaffID(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetTimeTableStaffWiseByStaffID]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.StaffID);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                ReturnVal = ReturnVal.Replace("Menus", "Periods");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Lists staff through the converter; Menus is renamed to StaffList and the usual first-row
        /// mobile check applies.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetAllStaff(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetStaff]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification, ObjRequest.AppVersion);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Runs after the lowercase renaming, so the two steps cannot interfere.
                ReturnVal = ReturnVal.Replace("Menus", "StaffList");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }



        /// <summary>
        /// Timetable for ObjRequest.ClassID as full DataSet JSON, with Menus renamed to Periods.
        /// GetClassTimeTable calls the same procedure with the same arguments and returns the
        /// bracket-free Tables[0] form instead.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetClassWiseTimeTable(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetTimeTableClassWise]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.ClassID);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                ReturnVal = ReturnVal.Replace("Menus", "Periods");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// Sends school code, mobile number, password, IMEI and push registration ID to
        /// usp_StaffApp_ChangeDevice, but no app version. It returns the common single-table reply.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ChangeDevice(string strJSON)
        {
            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_ChangeDevice]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification);

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Builds an in-memory table with one RegNo column and one row holding GRNumber, and
        /// returns its SerializeToJson text, so no database is touched. It has no WebMethod
        /// attribute, so ASMX does not publish it. MobileNo only appears in the error object.
        /// </summary>
        public string TestSMS(string GRNumber, string MobileNo)
        {
            try
            {
                DataTable MyTable = new DataTable();
                MyTable.Columns.Add("RegNo", typeof(string));

                DataRowCollection DrCollection = MyTable.Rows;
                // Add with a value list creates a new row from the values in column order; here
                // that is the single RegNo value.
                DrCollection.Add(GRNumber);


                CommonFunctions ObjCommon = new CommonFunctions();
                string ReturnVal = ObjCommon.SerializeToJson(MyTable);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
            }
        }


        /// <summary>
        /// Takes a FullGRNumber of the form code#number and routes the connection by its first two
        /// characters. Only the number part, the mobile number and the app version go to
        /// USP_BusApp_GetStudentDetails. The reply is the Tables[0] text from SerializeToJson with
        /// no renaming or bracket removal, gated by the first-row mobile check. It has no WebMethod
        /// attribute, so ASMX does not publish it.
        /// </summary>
        public string GetStudentDetails_V2_JSON(string FullGRNumber, string MobileNo, string AppVersionNo, string RegID_PushNotification)
        {
            SqlConnection DBCon = null;
            try
            {
                string SchoolCode = string.Empty;
                string GRNumber = string.Empty;
                string[] char_sep = FullGRNumber.Split('#');
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();

                // IndexOf > 0 requires a '#' that is not the first character. AB#1234 splits into
                // AB and 1234. With no '#', or with '#' first as in #1234, GRNumber keeps its
                // initial value and that is what the procedure receives. Anything after a second
                // '#' is ignored.
                if (FullGRNumber.IndexOf('#') > 0)
                {
                    SchoolCode = char_sep[0];
                    GRNumber = char_sep[1];
                }

                // Forces a full garbage collection on every call before the query; the reply does
                // not depend on it.
                System.GC.Collect();

                myDs = new DataSet();
                // The whole FullGRNumber goes to GetKeyName; only its first two characters count,
                // which are the first two of the code part.
                DBCon = SqlHelper.OpenConnection(GetKeyName(FullGRNumber));
                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[USP_BusApp_GetStudentDetails]", GRNumber, MobileNo, AppVersionNo);

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
                    }
                }

                // Clear empties the tables after the JSON string was already built, so it does not
                // change the reply.
                myDs.Clear();
                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// Calls usp_StaffApp_GetPortalDetail with the six standard values and returns the common
        /// single-table reply, keys renamed and brackets stripped.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetAboutSchool(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
              
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetPortalDetail]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion);

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// The procedure receives only MobileNo; SchoolCode is used solely to choose the
        /// connection. The converter output has Menus renamed to FAQs and goes through the usual
        /// first-row mobile check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetFAQ(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {

                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                // A single positional argument, unlike the six-value calls elsewhere.
                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetFAQ]", ObjRequest.MobileNo);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                string ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                ReturnVal = ReturnVal.Replace("Menus", "FAQs");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// Passes ClassIDs, SMSMessage and SMSDateTime after the six standard values, plus a fixed
        /// final argument, to usp_StaffApp_SendStudentBulkSMS. The message text and time go through
        /// as received. The reply is the common bracket-free Tables[0] form, so brackets in any
        /// message text returned by the procedure are removed as well.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string SendBulkSMS(string strJSON)
        {
            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_SendStudentBulkSMS]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.ClassIDs,
                                                ObjRequest.SMSMessage, ObjRequest.SMSDateTime, 7); // Student Portal APPSRNO - 7

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Lists bulk SMS summaries for the caller as converter JSON, with Menus renamed to
        /// SMSMessages and the usual mobile check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetBulkSMSSummary(string strJSON)
        {
            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetBulkSMSSummary]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                ReturnVal = ReturnVal.Replace("Menus", "SMSMessages");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Report for ObjRequest.SMSSummaryID passed as a seventh argument. Menus becomes Students,
        /// the same name GetStudentAttReport uses, so a client parsing both sees the same key.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetBulkSMSReport(string strJSON)
        {
            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetBulkSMSReport]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.SMSSummaryID);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");
                // Follows the lowercase renaming directly; order between the three Replace calls
                // does not matter since none of the names overlap.
                ReturnVal = ReturnVal.Replace("Menus", "Students");


                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Attendance report passing PeriodID, AttDate and ClassID in that order. In MarkStudAttd
        /// the class number comes last and is converted to Int16 first; here ClassID is passed as
        /// received.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetStudentAttReport(string strJSON)
        {
            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_StudentAttdRPT]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.PeriodID,
                                                ObjRequest.AttDate, ObjRequest.ClassID);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                ReturnVal = ReturnVal.Replace("Menus", "Students");


                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// Staff attendance for ObjRequest.Month and Year, returned as converter JSON with Menus
        /// renamed to StaffAttd.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetStaffAttd(string strJSON)
        {
            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetStaffAttd]",
                                                        ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                        ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.Month,
                                                        ObjRequest.Year);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                ReturnVal = ReturnVal.Replace("Menus", "StaffAttd");


                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Single-table form of GetStaffWiseTimeTable: same procedure and arguments, but only
        /// Tables[0] is serialized, keys renamed and brackets stripped, so further result sets do
        /// not reach the client.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetStaffTimeTable(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetTimeTableStaffWise]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion);

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Periods for ObjRequest.ClassID on ObjRequest.DayName, returned as converter JSON with
        /// Menus renamed to Periods.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetClassPeriods(string strJSON)
        {

            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetPeriodDetail]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.ClassID,
                                                ObjRequest.DayName);

                var Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new CustomDataSetConverter());
                Settings.Formatting = Formatting.Indented;
                ReturnVal = JsonConvert.SerializeObject(myDs, Settings);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");
                // Converter output keys named Menus become Periods here, matching the timetable
                // methods.
                ReturnVal = ReturnVal.Replace("Menus", "Periods");
                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }
        /// <summary>
        /// Same procedure and arguments as GetClassWiseTimeTable, but replies with the
        /// single-table, bracket-free form. It has no WebMethod attribute, so ASMX does not publish
        /// it.
        /// </summary>
        public string GetClassTimeTable(string strJSON)
        {
            SqlConnection DBCon = null;

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Staff ObjRequest = serializer.Deserialize<Staff>(strJSON);

            try
            {
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(ObjRequest.SchoolCode));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_StaffApp_GetTimeTableClassWise]",
                                                ObjRequest.SchoolCode, ObjRequest.MobileNo, ObjRequest.Password, ObjRequest.IMEINo,
                                                ObjRequest.RegID_PushNotification, ObjRequest.AppVersion, ObjRequest.ClassID);

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                ReturnVal = ReturnVal.Replace("responsemsg", "ResponseMsg");
                ReturnVal = ReturnVal.Replace("returnmobileno", "ReturnMobileNo");

                // Remove square brackets '[' ']'
                ReturnVal = ReturnVal.Replace("[", "");
                ReturnVal = ReturnVal.Replace("]", "");

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != ObjRequest.MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + ObjRequest.MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// Splits FullGRNumber at '#' like GetStudentDetails_V2_JSON and passes the number part and
        /// mobile number to USP_BusApp_GetSchoolAttd. The reply is raw Tables[0] JSON gated by the
        /// first-row mobile check. It is not marked as a WebMethod.
        /// </summary>
        public string GetStudentSchoolAttd_JSON(string FullGRNumber, string MobileNo)
        {
            SqlConnection DBCon = null;
            try
            {
                string SchoolCode = string.Empty;
                string GRNumber = string.Empty;
                string[] char_sep = FullGRNumber.Split('#');
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();

                if (FullGRNumber.IndexOf('#') > 0)
                {
                    SchoolCode = char_sep[0];
                    GRNumber = char_sep[1];
                }

                myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(FullGRNumber));
                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[USP_BusApp_GetSchoolAttd]", GRNumber, MobileNo);

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// The one published operation that takes separate string parameters instead of a JSON
        /// request. It splits FullGRNumber at '#', routes by its first two characters, and passes
        /// the number part, mobile number and IMEI to USP_BusApp_GetUserInfo. Because nothing is
        /// deserialized first, a null FullGRNumber throws inside try at Split and returns the error
        /// object instead of a fault.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetUserInfo_JSON(string FullGRNumber, string MobileNo, string IMEINo)
        {
            SqlConnection DBCon = null;

            try
            {
                string SchoolCode = string.Empty;
                string GRNumber = string.Empty;
                string[] char_sep = FullGRNumber.Split('#');
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();

                if (FullGRNumber.IndexOf('#') > 0)
                {
                    SchoolCode = char_sep[0];
                    GRNumber = char_sep[1];
                }

                myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(FullGRNumber));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[USP_BusApp_GetUserInfo]", GRNumber, MobileNo, IMEINo);

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// The GRNumber is not split here: it is used whole, both for routing and as the procedure
        /// argument. PackageType and Amount are passed as strings. The reply is Tables[0] as
        /// produced, with no mobile check, so an empty result table is serialized rather than
        /// reported as an error.
        /// </summary>
        public string GetUpdatePaymentStatus_JSON(string GRNumber, string MobileNo, string IMEINo, string PackageType, string Amount)
        {
            SqlConnection DBCon = null;
            try
            {
                DBCon = SqlHelper.OpenConnection(GetKeyName(GRNumber));

                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[USP_BusApp_UpdatePaymentStatus]", GRNumber, MobileNo, IMEINo,
                                                        PackageType, Amount);


                CommonFunctions ObjCommon = new CommonFunctions();
                string ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// Passes the number part of FullGRNumber with mobile number, IMEI, push registration ID,
        /// SMSID and ReceiveDateTime to USP_BusApp_UpdateDeliveryReport. The reply is the raw
        /// Tables[0] JSON without a mobile check.
        /// </summary>
        public string SendDeliveryReport_JSON(string FullGRNumber, string MobileNo, string IMEINo, string RegID_PushNotification, string SMSID, string ReceiveDateTime)
        {
            SqlConnection DBCon = null;
            try
            {
                string GRNumber = string.Empty;
                string SchoolCode = string.Empty;
                string[] char_sep = FullGRNumber.Split('#');
                
                if (FullGRNumber.IndexOf('#') > 0)
                {
                    SchoolCode = char_sep[0];
                    GRNumber = char_sep[1];                    
                }

                DBCon = SqlHelper.OpenConnection(GetKeyName(FullGRNumber));

                DataSet myDs = new DataSet();
                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[USP_BusApp_UpdateDeliveryReport]", GRNumber, MobileNo, IMEINo, RegID_PushNotification,
                                                SMSID, ReceiveDateTime);


                CommonFunctions ObjCommon = new CommonFunctions();
                string ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

        /// <summary>
        /// Needs no input: it always connects with the Server1 key and returns the first result
        /// table of USP_BusApp_GetPackageTypes. Its error object has no ReturnMobileNo, since there
        /// is no mobile number to report.
        /// </summary>
        public string GetPackageTypes_JSON()
        {
            SqlConnection DBCon = null;
            try
            {
                DBCon = SqlHelper.OpenConnection("Server1");
                DataSet myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[USP_BusApp_GetPackageTypes]");

                CommonFunctions ObjCommon = new CommonFunctions();
                string ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\"}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }


        /// <summary>
        /// Same split-and-route steps as GetStudentSchoolAttd_JSON, calling
        /// usp_BusApp_GetTransportInfo with the number part and mobile number. The reply is raw
        /// Tables[0] JSON gated by the first-row mobile check.
        /// </summary>
        public string GetTransportHelplineInfo_JSON(string FullGRNumber, string MobileNo, string IMEINo)
        {
            SqlConnection DBCon = null;

            try
            {
                string SchoolCode = string.Empty;
                string GRNumber = string.Empty;
                string[] char_sep = FullGRNumber.Split('#');
                string ReturnVal = string.Empty;

                DataSet myDs = new DataSet();

                if (FullGRNumber.IndexOf('#') > 0)
                {
                    SchoolCode = char_sep[0];
                    GRNumber = char_sep[1];
                }

                myDs = new DataSet();
                DBCon = SqlHelper.OpenConnection(GetKeyName(FullGRNumber));

                myDs = SqlHelper.ExecuteDataset(DBCon, null, "[dbo].[usp_BusApp_GetTransportInfo]", GRNumber, MobileNo);

                CommonFunctions ObjCommon = new CommonFunctions();
                ReturnVal = ObjCommon.SerializeToJson(myDs.Tables[0]);

                if (myDs != null)
                {
                    if (myDs.Tables[0].Rows[0]["ReturnMobileNo"].ToString() != MobileNo)
                    {
                        ReturnVal = "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
                    }
                }

                return ReturnVal;

            }
            catch (Exception ex)
            {
                return "{\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":" + MobileNo + "}";
            }
            finally
            {
                SqlHelper.CloseConnection(DBCon);
            }
        }

    }


}
