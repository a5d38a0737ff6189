using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.BackgroundAPITasks;

namespace AndroidPrimeDeploy.Services
{
    /// <summary>
    /// Static client for the deploy and signal test services. Every call is synchronous and blocks
    /// its thread until the reply arrives or the 30 second timeout expires. Most methods pass
    /// WebException on to the caller, which covers lost connections, timeouts and error status
    /// codes. They turn any other failure into a fallback value (false, 0, -1, null, an empty list
    /// or an empty object), so callers must handle both the exception and the fallback. Login and
    /// ResetPassword catch everything inside their try and report it as NoWIFI.
    /// </summary>
    public static class APIService
    {
        /// <summary>
        /// Every path below is appended to one of these bases. PRIMEDEPLOY_SERVER can replace the
        /// scheme and host, but the "/primedeploy" or "/signaltestdeploy" path is kept.
        /// </summary>
        private const string URL = @"https://access.loggerportal.example/primedeploy";

        private const string SignalTestURL = @"https://access.loggerportal.example/signaltestdeploy";

        private const string ForgotPasswordURL = @"https://accounts.mobileportal.example/forgotpassword/technician/";

        #region Login Calls
        /// <summary>
        /// Server API Interaction To Login
        /// </summary>
        /// <param name="credentials">Username And Password To Be Verified</param>
        /// <returns>Valid Login, ResetPassword Bool, TechnicianID</returns>
        public static LoginResultModel Login(string credentials)
        {
            // credentials must not be null. The UTF-8 conversion below runs outside the try, so a
            // null value throws ArgumentNullException straight to the caller. On every failure
            // path this result is returned with only result set.
            LoginResultModel loginResult = new LoginResultModel();

            // Base64 Encode The Username And Password
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(credentials);
            // Base64FormattingOptions.None keeps the output on one line however long the input is.
            // For example, the three UTF-8 bytes of "abc" become the four characters "YWJj", and
            // the body sent below is then {"data":"YWJj"}.
            string base64String = System.Convert.ToBase64String(plainTextBytes, System.Base64FormattingOptions.None);

            // Create A Request That Carries The Credentials In Its Body, Not In Its Address
            WebRequest request = CreateWebRequest($"{URL}/login/", "POST");
            request.ContentType = "application/json";
            // The body is a JSON object whose only key is "data", written as UTF-8 without a byte
            // order mark.
            byte[] postByteArray = new UTF8Encoding().GetBytes(JsonConvert.SerializeObject(new { data = base64String }));

            // Only the exchange with the server sits inside the try. Building the request and
            // encoding the credentials above do not.
            try
            {
                // Send The Query To The Server, And Get A Response
                Stream newStream = request.GetRequestStream();
                // The whole body is written and the stream closed before GetResponse, which
                // completes the request and waits for the reply.
                newStream.Write(postByteArray, 0, postByteArray.Length);
                newStream.Close();
                // A reply with an error status such as 401 or 500 makes GetResponse throw
                // WebException. Here it is therefore reported as NoWIFI, exactly like a lost
                // connection or a timeout.
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                LoginModel loginModel = JsonConvert.DeserializeObject<LoginModel>(responseFromServer);

                // Ensure The Login Was Successfull
                loginResult.result = LoginResult.OK;
                // A body of null leaves loginModel null, and the NullReferenceException that
                // follows is caught below and reported as NoWIFI. A TechnicianID of Guid.Empty
                // marks a rejected login, but UserID and ResetPassword are still copied across.
                if (loginModel.TechnicianID == Guid.Empty)
                    loginResult.result = LoginResult.InvalidLogin;

                loginResult.TechnicianId = loginModel.TechnicianID;
                loginResult.UserID = loginModel.UserID;
                loginResult.ResetPassword = loginModel.ResetPassword;

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return loginResult;
            }
            catch (WebException)
            {
                // Login never rethrows: a failed connection, an error status and unreadable JSON
                // all come back as NoWIFI. Most calls below instead rethrow WebException.
                loginResult.result = LoginResult.NoWIFI;
                return loginResult;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                loginResult.result = LoginResult.NoWIFI;
                return loginResult;
            }
        }
        
        /// <summary>
        /// Reset Password And Login
        /// </summary>
        /// <param name="credentials">Credentials To Be Validated</param>
        /// <returns>Valid Login</returns>
        public static LoginResultModel ResetPassword(string credentials)
        {
            // Base64 Encode The Username And Password
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(credentials);
            string base64String = System.Convert.ToBase64String(plainTextBytes, System.Base64FormattingOptions.None);

            // Create A Request That Carries The Credentials In Its Body, Not In Its Address
            WebRequest request = CreateWebRequest($"{URL}/passwordresetandlogin/", "POST");
            request.ContentType = "application/json";
            byte[] postByteArray = new UTF8Encoding().GetBytes(JsonConvert.SerializeObject(new { data = base64String }));

            // Create The Return Result
            LoginResultModel loginResult = new LoginResultModel();

            try
            {
                // Send The Query To The Server, And Get A Response
                Stream newStream = request.GetRequestStream();
                newStream.Write(postByteArray, 0, postByteArray.Length);
                newStream.Close();
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                // This reply is a JSON array of Guids, not an object like the Login reply. Element
                // 0 is the technician ID and element 1 is the user ID.
                List<Guid> loginModel = JsonConvert.DeserializeObject<List<Guid>>(responseFromServer);

                // Ensure The Login Was Successfull
                loginResult.result = LoginResult.OK;
                // The array must hold at least two elements even when the login is rejected. A
                // shorter array throws ArgumentOutOfRangeException at one of these indexes, and a
                // body of null throws NullReferenceException; both end below as NoWIFI.
                // ResetPassword on the result is never set in this method, so it keeps its
                // default.
                if (loginModel[0] == Guid.Empty)
                    loginResult.result = LoginResult.InvalidLogin;

                loginResult.TechnicianId = loginModel[0];
                loginResult.UserID = loginModel[1];

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return loginResult;
            }
            catch (WebException)
            {
                loginResult.result = LoginResult.NoWIFI;
                return loginResult;
            }
            catch (Exception)
            {
                loginResult.result = LoginResult.NoWIFI;
                return loginResult;
            }
        }

        /// <summary>
        /// Sends A Request To Forgot Password Serice
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="email">Email</param>
        /// <returns>Status.</returns>
        public static bool ForgotPassword(string username, string email)
        {
            ForgotPasswordEmail model = new ForgotPasswordEmail();
            model.username = username;
            model.email = email;

            var json = JsonConvert.SerializeObject(model);

            // The request goes straight to this address, trailing slash included, with no path
            // appended.
            WebRequest request = CreateWebRequest(ForgotPasswordURL, "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(json);
            // Opening and writing the request stream happen outside the try, so a failure to
            // connect throws to the caller from here. The same holds in every method below that
            // writes a body before its try.
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {

                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool valid = JsonConvert.DeserializeObject<bool>(responseFromServer);


                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return valid;
            }
            catch (WebException ex)
            {
                // WebException, which includes error status codes and timeouts, goes to the
                // caller. Only other failures, such as a body that is not a JSON boolean, become
                // false.
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The lower-case property names are the JSON keys, because Newtonsoft writes property
        /// names as declared. The body therefore reads {"username":"...","email":"..."}.
        /// </summary>
        private class ForgotPasswordEmail
        {
            public string username { get; set; }

            public string email { get; set; }
        }

        #endregion

        #region Note Calls
        
        /// <summary>
        /// Gets The Notes For The Logger.
        /// </summary>
        /// <returns>The Notes For The Logger.</returns>
        /// <param name="logger">APILoggerID Object</param>
        public static List<NoteModel> GetLoggerNotes(APILoggerID logger)
        {
            // The APILoggerID object is serialized as the whole JSON body. Each POST below sends
            // its argument the same way, with no wrapper.
            string params_string = JsonConvert.SerializeObject(logger);

            WebRequest request = CreateWebRequest($"{URL}/getloggernotes", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();

                // The list starts empty, but a body of null deserializes to null and replaces it.
                // Callers can therefore receive null from here as well as from the catch below.
                List<NoteModel> notes = new List<NoteModel>();
                if(responseFromServer != null)
                    notes = JsonConvert.DeserializeObject<List<NoteModel>>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return notes;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // A failure other than WebException returns null rather than an empty list.
                // GetAssignedDMAs and GetUndeployedLoggers return an empty list in the same case.
                return null;
            }
        }

        /// <summary>
        /// Deletes the notes identified by notesId. It returns true only when the server answers
        /// with a JSON true, and false for a reply that is not a JSON boolean. WebException goes to
        /// the caller.
        /// </summary>
        public static bool DeleteLoggerNotes(APINoteID notesId)
        {
            string params_string = JsonConvert.SerializeObject(notesId);

            WebRequest request = CreateWebRequest($"{URL}/deleteloggernotes", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Logger Calls
        
        /// <summary>
        /// Gets The Logger.
        /// </summary>
        /// <returns>A Deploy Logger Object.</returns>
        /// <param name="logger">APILoggerID Object</param>
        public static DeployLogger GetLogger(APILoggerID logger)
        {
            string params_string = JsonConvert.SerializeObject(logger);

            WebRequest request = CreateWebRequest($"{URL}/getlogger", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                DeployLogger selectedLogger = JsonConvert.DeserializeObject<DeployLogger>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return selectedLogger;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Reached only after a failure other than WebException, because the try either returns
            // or rethrows.
            return null;
        }

        /// <summary>
        /// Finds The Logger.
        /// </summary>
        /// <returns>The Found Logger.</returns>
        /// <param name="serial">Logger Serial Serial Object</param>
        public static FoundLogger FindLogger(APILoggerSerial serial)
        {
            string params_string = JsonConvert.SerializeObject(serial);

            WebRequest request = CreateWebRequest($"{URL}/findlogger", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                FoundLogger selectedLogger = JsonConvert.DeserializeObject<FoundLogger>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return selectedLogger;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Reached only after a failure other than WebException, so null here means the reply
            // could not be read.
            return null;
        }

        /// <summary>
        /// Gets a list of assigned dmas
        /// </summary>
        /// <param name="userID">Associated UserID</param>
        public static List<DmaListItem> GetAssignedDMAs(Guid userID)
        {
            // A Guid formats as 32 hex digits in hyphenated groups, which needs no escaping in a
            // query string.
            WebRequest request = CreateWebRequest($"{URL}/assigneddma/?id={userID}", "GET");

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                List<DmaListItem> dmas = JsonConvert.DeserializeObject<List<DmaListItem>>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return dmas;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // A failure other than WebException gives an empty list, the same as a user with no
            // assigned DMAs. A body of null still returns null from inside the try.
            return new List<DmaListItem>();
        }

        /// <summary>
        /// Gets a list of assigned surveys for signal technicians
        /// </summary>
        /// <param name="TechnicianID">ID Of The Technician</param>
        public static List<DmaListItem> GetAssignedSurveys(Guid TechnicianID)
        {
            // This call uses the signal test service, but its reply is read into the same
            // DmaListItem type as the DMA list.
            WebRequest request = CreateWebRequest($"{SignalTestURL}/assigneddma/?id={TechnicianID}", "GET");

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                List<DmaListItem> surveys = JsonConvert.DeserializeObject<List<DmaListItem>>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return surveys;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return new List<DmaListItem>();
        }

        #endregion

        #region DMA Calls

        /// <summary>
        /// Gets the DMA and relative logger.
        /// </summary>
        /// <returns>The DMA And Relative Logger.</returns>
        /// <param name="dma">APIDMAID Object</param>
        public static DeployDma GetDMALoggers(APIDMAID dma)
        {
            string params_string = JsonConvert.SerializeObject(dma);

            WebRequest request = CreateWebRequest($"{URL}/getdma", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                DeployDma dmaLogger = JsonConvert.DeserializeObject<DeployDma>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return dmaLogger;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Unlike GetLogger, a failure here returns a new empty DeployDma rather than null, so
            // callers get an object either way.
            return new DeployDma();
        }

        /// <summary>
        /// Gets the logger names for a dma.
        /// </summary>
        /// <returns>The logger names.</returns>
        /// <param name="dma">APIDMAID Object</param>
        public static List<DisplayLogger> GetLoggerNamesForDMA(APIDMAID dma)
        {
            string params_string = JsonConvert.SerializeObject(dma);

            WebRequest request = CreateWebRequest($"{URL}/getloggernames", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                List<DisplayLogger> loggers = JsonConvert.DeserializeObject<List<DisplayLogger>>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return loggers;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // The same DMA request as GetDMALoggers, but this one returns null rather than an
            // empty object on failure.
            return null;
        }

        /// <summary>
        /// Gets The Loggers Not Attached To A DMA
        /// </summary>
        /// <param name="UserID">Associated UserID With The Technician</param>
        /// <returns>A List Of Logger Names In DisplayLogger Objects</returns>
        public static List<DisplayLogger> GetUndeployedLoggers(Guid UserID)
        {
            // Create A Request To Get The Loggers And Send It
            WebRequest request = CreateWebRequest($"{URL}/getloggers/?id={UserID}", "GET");

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                List<DisplayLogger> loggers = JsonConvert.DeserializeObject<List<DisplayLogger>>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return loggers;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Failure gives an empty list, the same as a user with no undeployed loggers.
            return new List<DisplayLogger>();
        }

        /// <summary>
        /// Deletes A DMA.
        /// </summary>
        /// <returns>Status.</returns>
        /// <param name="id">APIDMAID Object</param>
        public static bool DeleteDMA(APIDMAID id)
        {
            string params_string = JsonConvert.SerializeObject(id);

            WebRequest request = CreateWebRequest($"{URL}/deletedma", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a new DMA and returns its ID.
        /// </summary>
        /// <returns>DMA ID</returns>
        public static int CreateDMA(APICreateDMA dma)
        {
            string params_string = JsonConvert.SerializeObject(dma);

            WebRequest request = CreateWebRequest($"{URL}/createdma", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                // The reply is the new DMA ID as a bare JSON number, such as 42. It is not wrapped
                // in an object.
                int status = JsonConvert.DeserializeObject<int>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                // 0 means the reply could not be read. SetTestNewPoint and AddNotes use -1 for the
                // same case.
                return 0;
            }
        }

        /// <summary>
        /// Changes The Name Of The DMA.
        /// </summary>
        /// <returns>Status.</returns>
        /// <param name="dmaName">APIDMAName Object</param>
        public static bool ChangeDMAName(APIDMAName dmaName)
        {
            string params_string = JsonConvert.SerializeObject(dmaName);

            WebRequest request = CreateWebRequest($"{URL}/changedmaname", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets The DMA Status
        /// </summary>
        /// <returns>Overall Operation Status</returns>
        /// <param name="dmaStatus">APIDMAStatus Object</param>
        public static bool SetDMAStatus(APIDMAStatus dmaStatus)
        {
            string params_string = JsonConvert.SerializeObject(dmaStatus);

            WebRequest request = CreateWebRequest($"{URL}/setdmastatus", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads A Picture Of The Logger.
        /// </summary>
        /// <returns>Status.</returns>
        /// <param name="image">UploadImageModel Object</param>
        public static bool UploadImage(UploadImageModel image)
        {
            string params_string = JsonConvert.SerializeObject(image);

            WebRequest request = CreateWebRequest($"{URL}/uploadimage", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Emails The DMA To The Client.
        /// </summary>
        /// <returns>Operation Status</returns>
        /// <param name="DMAID">ID Of The DMA</param>
        /// <param name="email">Email Of The Client</param>
        public static bool Email(int DMAID, string email)
        {
            // Build The Restful Query
            WebRequest request = CreateWebRequest($"{URL}/email/?id={DMAID}&email={Uri.EscapeDataString(email ?? string.Empty)}", "POST");
            request.ContentLength = 0;

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch(Exception)
            {
                return false;
            }
        }

        #endregion

        #region Deployment

        /// <summary>
        /// Decommisions the logger.
        /// </summary>
        /// <returns>Status.</returns>
        /// <param name="logger">APILogger Decommision Object</param>
        public static bool Decommission(APILoggerDecommision logger)
        {
            string params_string = JsonConvert.SerializeObject(logger);

            WebRequest request = CreateWebRequest($"{URL}/decommissionlogger", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the deployment.
        /// </summary>
        /// <returns>The deployment ID.</returns>
        /// <param name="deployment">APIDeploymentCreate Object</param>
        public static long CreateDeployment(APIDeploymentCreate deployment)
        {
            string params_string = JsonConvert.SerializeObject(deployment);

            WebRequest request = CreateWebRequest($"{URL}/createdeployment", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                // The ID is read as a long, so a reply above 2147483647 still fits. CreateDMA
                // reads an int instead and would fail on such a number.
                long ID = JsonConvert.DeserializeObject<long>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return ID;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                // 0 means the reply could not be read.
                return 0;
            }
        }

        /// <summary>
        /// Adds loggers to a DMA
        /// </summary>
        /// <returns>Status.</returns>
        /// <param name="dma">APILoggersForDMA Object</param>
        public static bool AddLoggersToDMA(APILoggersForDMA dma)
        {
            string params_string = JsonConvert.SerializeObject(dma);

            WebRequest request = CreateWebRequest($"{URL}/addtodma", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds An Unassigned Logger To The Desired DMA
        /// </summary>
        /// <returns>Display Logger Of Added Logger</returns>
        /// <param name="dma">APISerialDMA Object</param>
        public static DisplayLogger AddUnassignedLoggerToDMA(APISerialDMA dma)
        {
            string params_string = JsonConvert.SerializeObject(dma);

            WebRequest request = CreateWebRequest($"{URL}/addunassignedtodma", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                DisplayLogger logger = JsonConvert.DeserializeObject<DisplayLogger>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return logger;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                // null here means the reply could not be read; a body of null gives null as well.
                return null;
            }
        }

        /// <summary>
        /// Removes a single logger from the selected DMA
        /// </summary>
        /// <returns>Return Status Of The Operation</returns>
        /// <param name="dma">APILoggerDMA Object</param>
        public static bool RemoveSingleLoggerFromDMA(APILoggerDMA dma)
        {
            string params_string = JsonConvert.SerializeObject(dma);

            WebRequest request = CreateWebRequest($"{URL}/removeloggerfromdma", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Updates The Position Number for a single logger in the selected DMA
        /// </summary>
        /// <returns>Return Status Of The Operation</returns>
        /// <param name="LoggerPos">APILoggerPosition Object</param>
        public static bool UpdateLoggerPosition(APILoggerPosition LoggerPos)
        {
            string params_string = JsonConvert.SerializeObject(LoggerPos);

            WebRequest request = CreateWebRequest($"{URL}/updateposition", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region SignalTest

        /// <summary>
        /// Gets a workspace for a signal survey
        /// </summary>
        /// <param name="group">Model with AssignedTo and DMAID properties</param>
        public static SignalTestModelList GetSignalTestsAndSurveys(APITestPointGroupID group)
        {
            string params_string = Newtonsoft.Json.JsonConvert.SerializeObject(group);

            WebRequest request = CreateWebRequest($"{SignalTestURL}/getall", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                SignalTestModelList workSpace = JsonConvert.DeserializeObject<SignalTestModelList>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return workSpace;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                // null here means the reply could not be read; a body of null gives null as well.
                return null;
            }
        }

        /// <summary>
        /// Get the asset details.
        /// </summary>
        public static AssetModel GetAssetDetails(APIAssetID asset)
        {
            string params_string = Newtonsoft.Json.JsonConvert.SerializeObject(asset);

            WebRequest request = CreateWebRequest($"{SignalTestURL}/getassetdetails", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                AssetModel assetDetails = JsonConvert.DeserializeObject<AssetModel>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return assetDetails;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                // null here means the reply could not be read; a body of null gives null as well.
                return null;
            }
        }

        /// <summary>
        /// Tell the server to run a test.
        /// </summary>
        public static bool RunTest(APIRunTest RunTestModel)
        {
            string params_string = JsonConvert.SerializeObject(RunTestModel);

            WebRequest request = CreateWebRequest($"{SignalTestURL}/runtest", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks asset serial to see if it is valid 
        /// </summary>
        public static bool IsValidSerial(string Serial, string UserID)
        {
            // Create A Request To Validate The Serial
            WebRequest request = CreateWebRequest($"{SignalTestURL}/isvalidserial/?serial={Uri.EscapeDataString(Serial ?? string.Empty)}&userid={Uri.EscapeDataString(UserID ?? string.Empty)}", "GET");

            // Both values are escaped into the query string, so "A/1 2" is sent as "A%2F1%202". A
            // null Serial or UserID is sent as an empty value. No body is written, so
            // ContentLength is zero.
            request.ContentLength = 0;

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Change survey point to unavailable for use by anyone else
        /// </summary>
        public static bool MakeUnavailable(APIAssetID asset)
        {
            string params_string = Newtonsoft.Json.JsonConvert.SerializeObject(asset);

            WebRequest request = CreateWebRequest($"{SignalTestURL}/unavailable", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Calls the server to record a new survey point.
        /// </summary>
        public static int SetTestNewPoint(SignalTestModel model)
        {
            string params_string = Newtonsoft.Json.JsonConvert.SerializeObject(model);

            WebRequest request = CreateWebRequest($"{SignalTestURL}/settestpoint", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                // The reply is the new point ID as a bare JSON number.
                int response_id = JsonConvert.DeserializeObject<int>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return response_id;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                // -1 on a failure other than WebException, unlike the 0 returned by CreateDMA and
                // CreateDeployment.
                return -1;
            }
        }

        /// <summary>
        /// Deletes a test point or survey
        /// </summary>
        /// <param name="asset">APIAssetID Object</param>
        public static bool DeleteTestPoint(APIAssetID asset)
        {
            string params_string = JsonConvert.SerializeObject(asset);

            WebRequest request = CreateWebRequest($"{SignalTestURL}/deletesignaltest", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);


                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Update the asset notes
        /// </summary>
        public static bool UpdateSignalTestNotes(APIUpdateAssetNote note)
        {
            string params_string = JsonConvert.SerializeObject(note);

            WebRequest request = CreateWebRequest($"{SignalTestURL}/updatenotes", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                bool status = JsonConvert.DeserializeObject<bool>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Add notes to a particular asset
        /// </summary>
        public static int AddNotes(NoteModel notesModel)
        {
            string params_string = JsonConvert.SerializeObject(notesModel); 
            // This call posts to the deploy service under URL, not to SignalTestURL, even though
            // it sits with the signal test calls.
            WebRequest request = CreateWebRequest($"{URL}/addnotes", "POST");
            request.ContentType = "application/json";

            // Encode The String To Byte
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] postByteArray = utf8Encoding.GetBytes(params_string);
            Stream newStream = request.GetRequestStream();
            newStream.Write(postByteArray, 0, postByteArray.Length);
            newStream.Close();

            try
            {
                // Get The Resposne From The Server
                WebResponse response = request.GetResponse();

                // Deserialize The Returned JSON Object
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                int status = JsonConvert.DeserializeObject<int>(responseFromServer);

                // Clean Up The Streams And The Response
                response.Close();
                reader.Close();

                return status;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                // -1 means the reply could not be read.
                return -1;
            }
        }

        #endregion

        /// <summary>
        /// Every call builds a fresh request here, and the method defaults to GET. A POST caller
        /// must pass "POST" and set ContentType, and then either write a body or set ContentLength
        /// to zero.
        /// </summary>
        private static WebRequest CreateWebRequest(string request_string, string method = "GET")
        {
            // The Setting PRIMEDEPLOY_SERVER (e.g. http://127.0.0.1:5080) Replaces The Scheme And Host Of Every Address
            string server = Environment.GetEnvironmentVariable("PRIMEDEPLOY_SERVER");
            if (!string.IsNullOrEmpty(server))
                request_string = server.TrimEnd('/') + new Uri(request_string).PathAndQuery;

            // WebRequest.Create throws UriFormatException for an address it cannot parse, such as
            // a PRIMEDEPLOY_SERVER value without a scheme. Every public method calls this before
            // its try block, so that exception reaches the caller even in Login and ResetPassword,
            // which otherwise never let an exception out.
            WebRequest request = WebRequest.Create(request_string);
            // The default credentials of the process are sent only when the server challenges for
            // integrated authentication. Login and ResetPassword carry their own credentials in
            // the JSON body instead.
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Method = method;
            // A Server That Stops Answering Ends The Call After 30 Seconds, As When There Is No Network
            request.Timeout = 30000;
            // Timeout is in milliseconds and bounds GetRequestStream and GetResponse. Reading the
            // body afterwards with ReadToEnd falls under the separate read/write timeout, which is
            // left at its default here.
            return request;
        }
    }
}
