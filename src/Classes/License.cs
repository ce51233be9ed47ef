/*
 * Handles sign-up, login and subscription checks against a remote licensing HTTP API, and caches
 * the login ticket and the subscription as files under EnVar.AppDataPath. Signup, password login
 * and OTP login each call the API; on a 200 response they store the body as the ticket through
 * SaveLoginTicket. Each public network method returns a SuccessDTO instead of throwing.
 * EnVar.LoginTicket is set in this class only by CheckTicketAsync, and DownloadSubscriptionAsync
 * sends it, so a ticket check is expected to succeed before CheckSubscriptionAsync. The last write
 * times of the ticket and subscription files act as the clocks for how long each may go unchecked
 * online.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DeviceId;

namespace lorvonex.Classes
{
    public class LicenseHelper
    {
        /// <summary>
        /// One client is shared by every request in this class and is never disposed or
        /// reconfigured here, so all calls use its default timeout and headers.
        /// </summary>
        static HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Read once when the type initializes. Paths such as "/api/login" are appended directly,
        /// so a value ending in "/" would produce a double slash in every request URL.
        /// </summary>
        static string ApiEndPoint = Environment.GetEnvironmentVariable("LORVONEX_LICENSE_API") ?? "https://licensing.example";

        public bool Result = false;
        public string Message = "Not implemented";

        /// <summary>
        /// Serialized with JObject.FromObject, so each field name, ipaddres included, is sent
        /// exactly as spelled; renaming a field changes the JSON the server receives.
        /// </summary>
        private class SignupRequestDTO
        {
            public string clientname;
            public string salutation;
            public string contactname;
            public long mobile;
            public string email;
            public string password;
            public string ipaddres;
        }

        /// <summary>
        /// Field names become the JSON property names of the login request body.
        /// </summary>
        public class LoginRequestDTO
        {
            public string username;
            public string password;
            public string ipaddress;
        }

        /// <summary>
        /// Used to parse 400 response bodies; Json.NET matches the "Message" property without
        /// regard to case by default.
        /// </summary>
        public class ErrorDTO
        {
            public string Message;
        }

        /// <summary>
        /// Result returned to callers; message stays null on plain success, except for the
        /// near-expiry warning set by CheckSubscriptionAsync.
        /// </summary>
        public class SuccessDTO
        {
            public bool success;
            public string message;
        }

        /// <summary>
        /// Parsed from the cached license.dto file; CheckSubscriptionAsync reads only validtill and
        /// istrial from it.
        /// </summary>
        public class SubscriptionDTO
        {
            public string clientid;
            public string clientname;
            public DateTime validtill;
            public bool istrial;
            public string authkey;
            public string contactname;
            public bool isadmin;
            public int userid;
            public string username;
            public string fullname;
            public string profilepic;
            public bool firstlogin;
        }

        /// <summary>
        /// Posts the sign-up form as JSON and treats the whole body of a 200 response as the new
        /// login ticket. A 400 yields the server's own message, other statuses append the raw body
        /// to a fixed text, and exceptions are logged and replaced with a generic message.
        /// </summary>
        public static async Task<SuccessDTO> SignupAsync(string client, string contact, long mobile, string email, string password)
        {
            var result = new SuccessDTO();

            try
            {
                SignupRequestDTO data = new SignupRequestDTO()
                {
                    salutation = "", clientname = client, contactname = contact, mobile = mobile,
                    email = email, password = password, ipaddres = ""
                };
                // StringContent defaults to text/plain, so the content type is replaced with
                // application/json before sending.
                HttpContent content = new StringContent(Newtonsoft.Json.Linq.JObject.FromObject(data).ToString());
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await httpClient.PostAsync(ApiEndPoint+"/api/signup", content);
                // Only exactly 200 counts as success; a 201 or 204 falls into the failure branch.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var ticket = await response.Content.ReadAsStringAsync();
                    // If the file write fails here, the server has already accepted the sign-up
                    // but no local session exists.
                    if (SaveLoginTicket(ticket))
                    {
                        result.success = true;
                    }
                    else
                    {
                        result.success = false;
                        result.message = "License acquired but could not be saved. Please try again.";
                    }
                }
                else
                {
                    result.success = false;
                    if(response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        var resp = await response.Content.ReadAsStringAsync();
                        // A body that is not JSON makes DeserializeObject throw, which lands in
                        // the catch with the generic message; an empty body deserializes to null,
                        // so the raw text is shown instead.
                        var dto = JsonConvert.DeserializeObject<ErrorDTO>(resp);
                        if (dto is not null)
                            result.message = dto.Message;
                        else
                            result.message = resp;                            
                    }
                    else
                    {
                        var resp = await response.Content.ReadAsStringAsync();
                        result.message = "License could not be obtained. Please try again or contact support. " + resp;
                    }
                }
            }
            catch (Exception ex)
            {                
                Logger.LogIt("error", "LicenseHelper | SignupAsync | " + ex.Message);
                result.success = false;
                result.message = "A problem occured. License could not be obtained. Please try again.";
            }
            return result;
        }

        /// <summary>
        /// Same flow as SignupAsync against the login endpoint, except that non-400 failures report
        /// the status name rather than the body.
        /// </summary>
        public static async Task<SuccessDTO> LoginAsync(string username, string password)
        {
            var result = new SuccessDTO();
            try
            {
                LoginRequestDTO data = new LoginRequestDTO()
                {
                    username = username,
                    password = password,
                    ipaddress = ""
                };
                HttpContent content = new StringContent(Newtonsoft.Json.Linq.JObject.FromObject(data).ToString());
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await httpClient.PostAsync(ApiEndPoint + "/api/login", content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var ticket = await response.Content.ReadAsStringAsync();
                    if (SaveLoginTicket(ticket))
                    {
                        result.success = true;
                    }
                    else
                    {
                        result.success = false;
                        result.message = "Login successful but login session could not be created. Please try again.";
                    }
                }
                else
                {
                    result.success = false;
                    if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        var resp = await response.Content.ReadAsStringAsync();
                        var dto = JsonConvert.DeserializeObject<ErrorDTO>(resp);
                        if (dto is not null)
                            result.message = dto.Message;
                        else
                            result.message = resp;
                    }
                    else
                    {
                        // StatusCode.ToString gives the enum name, e.g. "Unauthorized" for a 401.
                        result.message = "Login was not successful. Server response: " + response.StatusCode.ToString();
                    }
                }
            }
            catch(Exception ex)
            {
                result.success = false;
                result.message = "A problem occured while attempting to login. Please try again.";
                Logger.LogIt("error", "LicenseHelper | LoginAsync | " + ex.Message);
            }

            return result;
        }



        /// <summary>
        /// Asks the server to send a one-time code to the given mobile number; only the status code
        /// matters, a 200 body is ignored and no ticket is stored.
        /// </summary>
        public static async Task<SuccessDTO> SendOtpAsync(long mobile)
        {
            var result = new SuccessDTO();
            try
            {
                HttpResponseMessage response = await httpClient.GetAsync(ApiEndPoint + "/api/sendotp?mobile=" + mobile.ToString());

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    result.success = true;
                }
                else
                {
                    result.success = false;
                    if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        var resp = await response.Content.ReadAsStringAsync();
                        var dto = JsonConvert.DeserializeObject<ErrorDTO>(resp);
                        if (dto is not null)
                            result.message = dto.Message;
                        else
                            result.message = resp;
                    }
                    else
                    {
                        result.message = "Could not send OTP. Server response: " + response.StatusCode.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = "A problem occured while attempting to login. Please try again.";
                Logger.LogIt("error", "LicenseHelper | LoginWithOtpAsync | " + ex.Message);
            }

            return result;
        }



        /// <summary>
        /// Completes the flow started by SendOtpAsync; mobile and otp go in the query string as
        /// given, and a 200 body is stored as the ticket just as in LoginAsync.
        /// </summary>
        public static async Task<SuccessDTO> LoginWithOtpAsync(long mobile, string otp)
        {
            var result = new SuccessDTO();
            try
            {
                HttpResponseMessage response = await httpClient.GetAsync(ApiEndPoint + "/api/loginwithotp?mobile=" + mobile.ToString() + "&otp=" + otp);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var ticket = await response.Content.ReadAsStringAsync();
                    if (SaveLoginTicket(ticket))
                    {
                        result.success = true;
                    }
                    else
                    {
                        result.success = false;
                        result.message = "Login successful but login session could not be created. Please try again.";
                    }
                }
                else
                {
                    result.success = false;
                    if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        var resp = await response.Content.ReadAsStringAsync();
                        var dto = JsonConvert.DeserializeObject<ErrorDTO>(resp);
                        if (dto is not null)
                            result.message = dto.Message;
                        else
                            result.message = resp;
                    }
                    else
                    {
                        result.message = "OTP Login was not successful. Server response: " + response.StatusCode.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = "A problem occured while attempting to login. Please try again.";
                Logger.LogIt("error", "LicenseHelper | LoginWithOtpAsync | " + ex.Message);
            }

            return result;
        }

        
        /// <summary>
        /// Decides whether the locally stored ticket is usable. A missing or blank ticket fails. A
        /// ticket file written within 15 days is accepted without contacting the server. Otherwise
        /// the server is asked, and when the request throws (e.g. no network), a file under 45 days
        /// old is still accepted. Example: a file 20 days old with the server unreachable passes,
        /// but at 50 days it fails.
        /// </summary>
        public static async Task<SuccessDTO> CheckTicketAsync()
        {
            var result = new SuccessDTO();
            var ticket = GetLoginTicket();
            if (string.IsNullOrWhiteSpace(ticket))
            {
                result.success = false;
                result.message = "Login session not found";
                return result;
            }

            //if ticket is checked in last 15 days, no need to check
            if(GetDaysSinceLastTicketCheck() <= 15)
            {
                // Set on this offline path too, so that DownloadSubscriptionAsync has a ticket to
                // send.
                EnVar.LoginTicket = ticket;
                result.success = true;
                return result;
            }

            try
            {
                HttpResponseMessage response = await httpClient.GetAsync(ApiEndPoint + "/api/checkticket?ticket=" + ticket);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The counter is the ticket file's LastWriteTime, which rewriting the same
                    // text updates; the bool result is not checked.
                    SaveLoginTicket(ticket);  //this will reset the counter
                    EnVar.LoginTicket = ticket;
                    result.success = true;
                }
                else
                {
                    // On a 400, success keeps its default of false and EnVar.LoginTicket is not
                    // set, so the session is treated as invalid.
                    if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        var resp = await response.Content.ReadAsStringAsync();
                        var dto = JsonConvert.DeserializeObject<ErrorDTO>(resp);
                        if (dto is not null)
                            result.message = dto.Message;
                        else
                            result.message = resp;
                    }
                    else
                    {
                        result.success = false;
                        result.message = "Login check failed. " + response.StatusCode.ToString();
                    }
                    
                }
            }
            catch
            {
                // Only exceptions reach this grace period; a non-200 answer from the server never
                // gets it. A missing file reads as 999 days and fails.
                if(GetDaysSinceLastTicketCheck()<45)
                {
                    EnVar.LoginTicket = ticket;
                    result.success = true;
                }
                else
                {
                    result.success = false;
                    result.message = "A problem occured while verifying login session. Please make sure you are connected to internet.";
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the subscription from the cached license.dto, downloading it when absent. It
        /// refreshes when fewer than 7 days remain or the cache is over 15 days old, then decides
        /// expiry and publishes validtill and istrial to EnVar.
        /// </summary>
        public static async Task<SuccessDTO> CheckSubscriptionAsync()
        {
            var result = new SuccessDTO();

            try
            {
                //read existing dto from file, if available
                var dto = ReadSubscriptionAsync();
                if(dto == null)  //attempt to download for the first time, if not downloaded yet
                {
                    // The first download needs EnVar.LoginTicket, which a successful
                    // CheckTicketAsync sets.
                    var downloadResult = await DownloadSubscriptionAsync();
                    if(!downloadResult.success)  //if login ticket is invalid
                    {
                        // A failed first download removes the ticket file, so the next
                        // CheckTicketAsync reports that no session exists and forces a new login.
                        DeleteTicket();  //delete old login ticket, if any
                        return downloadResult;
                    }

                    // Re-reads the file that the successful download just wrote.
                    dto = ReadSubscriptionAsync();
                }
                
                if (dto == null)
                {
                    result.success = false;
                    result.message = "License could not be verified. Please try again.";
                    return result;
                }

                //redownload the subscription after 15 days, or if it will expire in next 7 days.
                var days = (dto.validtill - DateTime.Now).Days;
                // TimeSpan.Days truncates toward zero: a validtill 6.9 days away gives 6 and
                // triggers a refresh, and an already passed date gives a negative value and also
                // refreshes.
                if( days < 7 || GetDaysSinceLastSubscriptionCheck() > 15)
                {
                    var downloadResult = await DownloadSubscriptionAsync();
                    // When the refresh fails, dto keeps the cached copy, so the decision below
                    // uses the older validtill.
                    if(downloadResult.success) {
                        dto = ReadSubscriptionAsync();
                    }
                    if(dto == null) {
                        result.success = false;
                        result.message = "License could not be verified. Please try again.";
                        return result;
                    }                    
                }

                result.success = true;
                // Recomputed because the refresh may have replaced dto with a newer validtill.
                days = (dto.validtill - DateTime.Now).Days;
                if (days < 7)
                    result.message = "Your subscription is set to expire in next " + days.ToString() + " day(s). \n\nPlease renew before expiry to continue using the service.";

                // A license counts as expired when less than one day remains, e.g. validtill 20
                // hours away gives success false and overwrites any near-expiry warning.
                if (dto.validtill < DateTime.Now.AddDays(1))
                {
                    result.success = false;
                    result.message = "Your subscription has expired. \n\nPlease visit https://portal.example to renew your license or contact support.";
                }

                // Published even when expired, so other code can show the date.
                EnVar.ValidTill = dto.validtill;
                EnVar.IsTrial = dto.istrial;
            }
            catch(Exception ex)
            {
                Logger.LogIt("error", "LicenseHelper | CheckSubscriptionAsync | " + ex.Message);
                result.success = false;
                result.message = "A problem occurred while trying to verify subscription. Please try again or contact support.";
            }

            return result;
        }

        /// <summary>
        /// Requests the subscription for the current ticket, the fixed product sku and this
        /// machine's hardware key, and on 200 overwrites license.dto with the raw body. The file's
        /// new write time then resets the 15-day refresh clock in CheckSubscriptionAsync.
        /// </summary>
        private static async Task<SuccessDTO> DownloadSubscriptionAsync()
        {
            var result = new SuccessDTO();
            try
            {
                HttpResponseMessage response = await httpClient.GetAsync(ApiEndPoint + "/api/checksubscription?ticket=" + EnVar.LoginTicket + "&productsku=lorvonex&hwkey=" + GetHardwareKey());

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    //create a backup
                    string responseData = await response.Content.ReadAsStringAsync();                    
                    // Parsing before writing means a body that is not valid JSON throws into the
                    // catch and leaves the cached file unchanged.
                    var dto = JsonConvert.DeserializeObject<SubscriptionDTO>(responseData);
                    string filename = Path.Combine(EnVar.AppDataPath, "license.dto");
                    using (StreamWriter writer = new StreamWriter(filename, false, Encoding.UTF8))
                    {
                        await writer.WriteAsync(responseData);
                    }                    
                    result.success = true;
                }
                else
                {                    
                    // On a 400, success stays at its default of false and the server message is
                    // passed back.
                    if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        var resp = await response.Content.ReadAsStringAsync();
                        var dto = JsonConvert.DeserializeObject<ErrorDTO>(resp);
                        if (dto is not null)
                            result.message = dto.Message;
                        else
                            result.message = resp;
                    }
                    else
                    {                        
                        result.success = false;
                        result.message = "License download failed. " + response.StatusCode.ToString();
                        return result;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "LicenseHelper | DownloadSubscriptionAsync | " + ex.Message);
                result.success = false;
                // Unlike the public methods, this message includes the exception text.
                result.message = "A problem occurred while downloading license. " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Builds an identifier from the processor id and the motherboard serial number using the
        /// DeviceId library, so the key changes if either of those values changes.
        /// </summary>
        private static string GetHardwareKey()
        {
            var deviceId = new DeviceIdBuilder()
                .AddProcessorId()
                .AddMotherboardSerialNumber();
            var d = deviceId.ToString();
            return d;
        }

        /// <summary>
        /// Writes the ticket as the single line of ticket.dto after stripping at most one leading
        /// and one trailing double quote, e.g. a body of "abc" wrapped in quotes is stored as abc.
        /// A body made of a single quote character leaves an empty string whose last-character
        /// check throws, so the method returns false.
        /// </summary>
        private static bool SaveLoginTicket(string ticket)
        {
            try
            {
                if (!System.String.IsNullOrEmpty(ticket))  //clean any leading and trailing double quotes
                {
                    if (ticket.Substring(0, 1) == "\"") ticket = ticket.Substring(1, ticket.Length - 1);
                    if (ticket.Substring(ticket.Length - 1, 1) == "\"") ticket = ticket.Substring(0, ticket.Length - 1);
                }
                string filename = Path.Combine(EnVar.AppDataPath, "ticket.dto");
                using (StreamWriter outputFile = new StreamWriter(filename, false, Encoding.UTF8))
                {
                    // GetLoginTicket reads back only the first line, so any text after a line
                    // break inside the ticket would be lost.
                    outputFile.WriteLine(ticket);  //write to this first line
                    outputFile.Close();
                    outputFile.Dispose();
                }
                return true;
            }
            catch(Exception ex)
            {
                Logger.LogIt("error", "LicenseHelper | SaveLoginTicket | " + ex.Message);
                return false;
            }

            
        }

        /// <summary>
        /// Removes ticket.dto if present; failures are only logged, so callers continue either way.
        /// </summary>
        private static void DeleteTicket()
        {
            try
            {
                string filename = Path.Combine(EnVar.AppDataPath, "ticket.dto");
                if (File.Exists(filename)) File.Delete(filename);
            }
            catch(Exception ex)
            {
                Logger.LogIt("error", "LicenseHelper | DeleteTicket | " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first line of ticket.dto: "" when the file is missing or unreadable, and
        /// null when the file is empty. CheckTicketAsync treats all of these as no session.
        /// </summary>
        private static string GetLoginTicket()
        {
            try
            {
                string filename = Path.Combine(EnVar.AppDataPath, "ticket.dto");
                if (File.Exists(filename))
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        string ticket = sr.ReadLine();  //read from this first line
                        return ticket;

                    }

                return "";     //no read, return empty string                
            }
            catch(Exception ex)
            {
                Logger.LogIt("error", "LicenseHelper | GetLoginTicket | " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Uses the ticket file's LastWriteTime as the time of the last successful check. It
        /// returns 999 when the file is missing or its time cannot be read, which exceeds both the
        /// 15 and 45 day limits in CheckTicketAsync.
        /// </summary>
        private static double GetDaysSinceLastTicketCheck()
        {
            try
            {
                string filename = Path.Combine(EnVar.AppDataPath, "ticket.dto");
                if (File.Exists(filename))
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(filename);
                    TimeSpan ts = DateTime.Now - fileInfo.LastWriteTime;
                    return ts.TotalDays;
                }

                return 999;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "LicenseHelper | GetDaysSinceLastLicenseCheck | " + ex.Message);
                return 999;
            }
        }

        /// <summary>
        /// Same measure for license.dto; 999 always exceeds 15, so CheckSubscriptionAsync
        /// refreshes.
        /// </summary>
        private static double GetDaysSinceLastSubscriptionCheck()
        {
            try
            {
                string filename = Path.Combine(EnVar.AppDataPath, "license.dto");
                if (File.Exists(filename))
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(filename);
                    TimeSpan ts = DateTime.Now - fileInfo.LastWriteTime;
                    return ts.TotalDays;
                }

                return 999;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "LicenseHelper | GetDaysSinceLastSubscriptionCheck | " + ex.Message);
                return 999;
            }
        }



        /// <summary>
        /// Reads and parses license.dto synchronously, returning null when the file is missing,
        /// unreadable or not valid JSON, or when it holds the JSON literal null.
        /// </summary>
        public static SubscriptionDTO ReadSubscriptionAsync()
        {
            try
            {
                string filename = Path.Combine(EnVar.AppDataPath, "license.dto");
                if (File.Exists(filename) == false) return null;
                using (StreamReader sr = new StreamReader(filename))
                {
                    var data = sr.ReadToEnd();
                    var dto = JsonConvert.DeserializeObject<SubscriptionDTO>(data);
                    return dto;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


    }
}
