/*
 * Holds the app's shared global state as static members of one class: references to screens,
 * colours and layout sizes, the logged-in session in cash, and data fetched from a web service.
 * Every network method builds a request object, serializes it to JSON, posts it as a single form
 * field named Content to a service URL plus an operation name, then reduces the XML-wrapped reply
 * with GetJson before deserializing it. Most requests read the user, company and database names
 * from cash, so cash and cash.user must be set before calling them. Failures become null, false, a
 * default value or an unchanged field rather than exceptions. Small helpers cover date formatting,
 * email checks, fonts, distance and local saving of cash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Geolocator;
using System.Net.Http;
using System.Threading.Tasks;

namespace norroRex
{
    public class Settings
    {
        #region Pages
        /// <summary>
        /// Static slots for screen instances, so any code can reach a page through Settings; each
        /// field stays null until something assigns it.
        /// </summary>
        public static Cash cash;
        public static HomePage homePage;
        public static SplashScreen splashScreen;
        public static MainPage mainPage;
        public static LogInScreen logIn;
        public static ControlPanel controlPanel;
        public static ResetPassword resetPassword;
        public static ImageCropper imageCropper;
        public static ReceiveCode receiveCode;
        public static SendCodeScreen sendCode;
        public static ForgotPassword forgotPassword;
        public static AccountSettings accountSettings;
        public static SendRequestScreen sendRequest;
        public static RequestScreen requestScreen;
        public static NotificationScreen notificationScreen;
        public static AttachPhotosScreen attachPhotosScreen;
        public static ViewImageScreen viewImageScreen;
        public static LeaseAgreementsScreen leaseAgreementsScreen;
        public static LeaseRecieptScreen leaseRecieptScreen;
        public static DashboardScreen dashboardScreen;
        public static RateEmployeeScreen rateEmployeeScreen;
        //Menu Panel
        public static AboutUs aboutUs;
        public static ContactUs contactUs;
        //End Menu Panel
        public static SignatureScreen signatureScreen;
        public static AssetScreen assetScreen;
        public static UpdateAsset updateAsset;
        public static UpdateRequestScreen updateRequestScreen;
        public static EmployeesLocationScreen employeesLocationScreen;
        public static MaterialScreen materialScreen;
        /// <summary>
        /// Popup shown by ShowSBSaving and removed by HideSBSaving around ExecuteReader; it must be
        /// assigned before ExecuteReader runs.
        /// </summary>
        public static SavingPopup SPSaving;
        public static UpdateMaterial updateMaterial;
        public static CheckListScreen checkListScreen;
        public static SendServiceRequestScreen sendServiceRequestScreen;
        public static UpdateWorkingHours updateWorkingHours;
        public static WorkingHoursScreen workingHoursScreen;
        public static FAQScreen FAQScreen;
        public static AboutScreen AboutScreen;
        public static RulesScreen RulesScreen;
        public static PRELetters PRELetters;
        public static WebViewPage WebViewPage;
        public static SurveyScreen SurveyScreen;
        #endregion
        #region Colors
        /// <summary>
        /// Used only by SelectCompanyAsync; every other request uses cash.WebServiceUrl instead.
        /// </summary>
        public static string BaseWebServiceUrl = "http://service.example:9000/norroRexWebService.asmx";
        public static Color MainColor = Color.White;
        public static Color AppColor = Color.FromRgb(27, 33, 76);
        public static Color DarkColor = Color.Gray;
        /// <summary>
        /// The Color constructor takes components from 0 to 1, so 0.6 gives a mid grey.
        /// </summary>
        public static Color UnFocusColor = new Color(0.6, 0.6, 0.6);
        /// <summary>
        /// Byte values are divided by 255.0 to turn them into the 0 to 1 range the Color
        /// constructor expects.
        /// </summary>
        public static Color LightShadowColor = new Color(235.0 / 255.0, 235.0 / 255.0, 224.0 / 255.0);
        public static Color ShadowColor = new Color(225.0 / 255.0, 225.0 / 255.0, 208.0 / 255.0);
        public static Color LightGreyColor = Color.FromRgb(223, 223, 223);
        #endregion 

        /// <summary>
        /// Resolved once through DependencyService when the class is first used; the Message setter
        /// depends on it being non-null.
        /// </summary>
        public static IMyToast myToast = DependencyService.Get<IMyToast>();
        private static string message = "";
        public static string Message
        {
            get { return message; }
            // Setting Message also shows it as a toast, so assigning a value has a visible side
            // effect, not just storage.
            set
            {
                message = value;
                // Null or empty values are stored without a toast, which allows clearing the
                // message silently.
                if (value != null && value != "")
                {
                    myToast.MakeText(value, false);
                }
            }
        }
        /// <summary>
        /// Measured view sizes shared between screens; all start at 0, including AssetViewWidth and
        /// AssetViewHeight, which get the default double value.
        /// </summary>
        public static double RequestViewWidth = 0, RequestViewHeight = 0, NotificationViewWidth = 0, NotificationViewHeight = 0, SelectImageViewWidth = 0, SelectImageViewHeight = 0,
            LeaseReceiptViewWidth = 0, LeaseReceiptViewHeight = 0, RequestSummaryViewWidth = 0, RequestSummaryViewHeight = 0, AssetViewWidth, AssetViewHeight;
        public static int EmployeesLocationViewHeight = 0, EmployeesLocationViewWidth = 0;

        /// <summary>
        /// Shared stack of views that screens can push and pop to track what is shown.
        /// </summary>
        public static Stack<View> PageStack = new Stack<View>();
        /// <summary>
        /// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order; here
        /// all three are 13.
        /// </summary>
        public static double FontSize = Device.OnPlatform<double>(13, 13, 13);
        public static string Text;
        public static double ButtonHeight = 45;
        public static double CustomLabelheight = 23;
        /// <summary>
        /// Each platform gets its own font reference string, so a font file path added or renamed
        /// on one platform does not affect the others.
        /// </summary>
        public static string EnglishFontFamily = Device.OnPlatform<string>("Arial Black", "arial-unicode-ms.ttf#Droid Arabic Kufi", "Assets/Fonts/arial-unicode-ms.ttf#Droid Arabic Kufi");
        /// <summary>
        /// A single shared AbsoluteLayout; since a view can have only one parent, placing it in a
        /// second container moves it.
        /// </summary>
        public static View EmptyView = new AbsoluteLayout() { BackgroundColor = MainColor };
        public static string AppKey = "YOUR_APP_KEY";
        #region Responsive
        public static double width, height;
        #endregion
        #region Data
        public static Company[] CompanyList;
        /// <summary>
        /// Filled by LoadCustomerDataAsync; stays null until that call succeeds.
        /// </summary>
        public static CustomerData CustomerData { get; set; }
        /// <summary>
        /// Null means not yet loaded; CheckSettingAsync uses that to decide whether to fetch it.
        /// </summary>
        public static AppData AppData = null;
        /// <summary>
        /// Deserialized from the same JSON text as AppData, so only the fields named in SettingData
        /// are picked out of that reply.
        /// </summary>
        public static SettingData settingData;
        public static double MaterialViewWidth;
        public static double MaterialViewHeight;
        #endregion
        public static double WorkingHoursViewWidth;
        public static double WorkingHoursViewHeight;


        public static bool IsValidEmail(string Email)
        {
            if (Email == "")
            {
                return true;
            }
            else if (!Email.Contains("@") || !Email.Contains("."))
            {
                return false;
            }
            else
            {
                if (Email.IndexOf("@") < Email.LastIndexOf("."))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Shared lists of views built by screens; they start empty and are never reset here.
        /// </summary>
        public static List<EmployeesLocationView> EmployeesLocationViewItems = new List<EmployeesLocationView>();
        public static List<MultiSelectView> MultiSelectViewList = new List<MultiSelectView>();
        /// <summary>
        /// Strips the XML wrapper from a service reply, leaving the text between the last '&gt;'
        /// before the closing tag and the end.
        /// </summary>
        public static string GetJson(string ServerResult)
        {
            // The closing tag is removed first so LastIndexOf finds the end of the opening string
            // tag; for "<string x=\"1\">[1,2]</string>" the last '>' is at 13, so Substring(14)
            // yields "[1,2]</string>". The indexes match the original string because the removed
            // tag lies after that position. This relies on the payload itself containing no '>'.
            ServerResult = ServerResult.Substring(ServerResult.Replace("</string>", "").LastIndexOf('>') + 1);
            return ServerResult.Replace("</string>", "");
        }
        /// <summary>
        /// Makes a deep copy by a JSON round trip, so only members Json.NET serializes survive and
        /// reference identity between parts of the object is not kept.
        /// </summary>
        public static T JsonClone<T>(T source)
        {
            var serialized = JsonConvert.SerializeObject(source);
            return JsonConvert.DeserializeObject<T>(serialized);
        }
        /// <summary>
        /// Replaced by LoadTechnicianList when the reply is not "false"; null until then.
        /// </summary>
        public static Technicain[] TechnicianList = null;


        /// <summary>
        /// Built by LoadEngineerList from a technician reply; null until that call gets one.
        /// </summary>
        public static List<RequestTechnician> EngineerList = null;

        /// <summary>
        /// Pushes the SPSaving popup onto homePage's navigation, so both homePage and SPSaving must
        /// be set.
        /// </summary>
        private static async Task ShowSBSaving()
        {
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(homePage.Navigation, SPSaving);
        }

        /// <summary>
        /// Shared client for nearly all requests, with a 40 second timeout; LoadAppDataAsync uses
        /// its own client with a longer one.
        /// </summary>
        public static HttpClient httpClient = new HttpClient() { Timeout = new System.TimeSpan(0, 0, 40) };
        /// <summary>
        /// Reads the whole stream into memory and returns it as Base64; the bytes themselves are
        /// not altered, so the string is about four thirds the stream length. The stream must
        /// support Length.
        /// </summary>
        public static string CompressImage(Stream source)
        {
            var streamLength = source.Length;
            var storedData = new byte[streamLength];
            // Reads Length bytes from the current position, so a stream not positioned at its
            // start ends early and ReadExactly throws.
            source.ReadExactly(storedData, 0, (int)streamLength);
            return System.Convert.ToBase64String(storedData);
        }
        /// <summary>
        /// Fetches app data for the current user and fills AppData and settingData; any failure
        /// leaves both as they were.
        /// </summary>
        public static async Task LoadAppDataAsync()
        {
            try
            {
                using HttpClient httpClient = new HttpClient();
                // A separate client with a 150 second timeout, created and disposed per call, so
                // this slower request does not hit the shared 40 second limit.
                httpClient.Timeout = new System.TimeSpan(0,0,150);
                var GetAppDataRequest = new GetAppData() { UserName = cash.user.UserName, AppKey = AppKey, CompanyId = cash.user.CompanyId, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetAppDataRequest);
                // The service takes one form field, Content, holding the whole request as JSON.
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetAppData"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                // The service answers with the text "false" when it has no data, which leaves the
                // fields unchanged.
                if (json != "false")
                {
                    Settings.AppData = JsonConvert.DeserializeObject<AppData>(json);
                    // Failure here is ignored so that AppData stays set even when the reply does
                    // not match SettingData.
                    try
                    {
                        settingData = JsonConvert.DeserializeObject<SettingData>(json);
                    }
                    catch
                    {
                    }
                }

            }
            catch (Exception ex)
            { var Message = ex.Message; }
        }
        /// <summary>
        /// Loads CustomerData for cash.user.UserId; on error the catch only assigns a local that
        /// shadows the Message property, so no toast appears and CustomerData keeps its earlier
        /// value.
        /// </summary>
        public static async Task LoadCustomerDataAsync()
        {
            try
            {
                var GetCustomerDataRequest = new GetCustomerData() { AppKey = AppKey, CustomerId = cash.user.UserId, CompanyId = cash.user.CompanyId, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetCustomerDataRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetCustomerData"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                if (json != "false")
                {
                    Settings.CustomerData = JsonConvert.DeserializeObject<CustomerData>(json);
                }
            }
            catch (Exception ex)
            { var Message = ex.Message; }
        }
        /// <summary>
        /// Posts to GetTechnicians and replaces TechnicianList with the array when the reply is not
        /// "false"; errors leave the list unchanged.
        /// </summary>
        public static async Task LoadTechnicianList()
        {
            try
            {
                var GetTechniciansData = new GetTechnicians() { UserId = cash.user.UserId, UserRole = cash.user.UserRole, CompanyId = cash.user.CompanyId, AppKey = AppKey, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetTechniciansData);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetTechnicians"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                if (json != "false")
                {
                    Settings.TechnicianList = JsonConvert.DeserializeObject<Technicain[]>(json);
                }
            }
            catch (Exception ex)
            { var Message = ex.Message; }
        }
        /// <summary>
        /// Returns the detailed request for one task record id, or null when the request fails or
        /// the reply cannot be read as a DetailedRequest.
        /// </summary>
        public static async Task<DetailedRequest> GetDetailedRequestAsync(string taskRecordId)
        {
            try
            {
                var GetDetailedRequestRequest = new GetDetailedRequest() { AppKey = AppKey, UserType = cash.user.UserType, CompanyId = cash.user.CompanyId, CustomerNo = cash.user.UserId, CustomerName = cash.user.UserName, TaskRecordId = taskRecordId, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetDetailedRequestRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetDetailedRequest"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                string json = GetJson(ServerResult);
                // The inner catch covers replies such as "false" that are not valid JSON for this
                // type, turning them into null as well.
                try
                {
                    return JsonConvert.DeserializeObject<DetailedRequest>(json);
                }
                catch
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Reports whether the named setting is switched on: True only when it is found with the
        /// value "1", False when it is missing, has another value or no settings were loaded, and
        /// Exception when app data cannot be loaded or anything throws.
        /// </summary>
        public static async Task<ReturnStatus> CheckSettingAsync(string Setting)
        {
            try
            {
                // Loads app data lazily on first use, so later calls reuse the cached AppData and
                // settingData.
                if (AppData == null)
                {
                    await LoadAppDataAsync();
                }
                // Still null after loading means the request failed or returned "false".
                if (AppData == null)
                {
                    return ReturnStatus.Exception;
                }
                if (settingData != null)
                {
                    // Stops at the first entry with a matching name, so with duplicate names only
                    // the first one counts.
                    for (int i = 0; i < settingData.SettingList.Length; i++)
                    {
                        if (settingData.SettingList[i].Name == Setting)
                        {
                            if (settingData.SettingList[i].Value == "1")
                            {
                                return ReturnStatus.True;
                            }
                            else
                            {
                                return ReturnStatus.False;
                            }
                        }
                    }
                    // The name was not in the list.
                    return ReturnStatus.False;
                }
                // AppData loaded but settingData did not, for example when the SettingData
                // deserialization was swallowed.
                return ReturnStatus.False;
            }
            catch (Exception ex)
            {
                return ReturnStatus.Exception;
            }
        }
        /// <summary>
        /// Checks a dynamic reply shaped as an array whose first element has a Result field; null
        /// gives false, "true" gives true, and any other result text is shown as a toast and gives
        /// false.
        /// </summary>
        public static bool IsValidObject(dynamic Result)
        {
            if (Result == null)
            {
                return false;
            }
            try
            {
                // Indexing a dynamic value that is not shaped like this throws, which the catch
                // below turns into true.
                if (Result[0]["Result"] == "true")
                {
                    return true;
                }
                else
                {
                    // Assigning Message triggers the toast through its setter.
                    Message = Result[0]["Result"];
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any reply whose first element cannot be indexed by Result, such as an empty
                // array, counts as valid.
                return true;
            }
        }
        /// <summary>
        /// Builds EngineerList from the GetTechnicianList operation, mapping each technician to a
        /// RequestTechnician with empty Remarks and Status.
        /// </summary>
        public static async Task LoadEngineerList()
        {
            try
            {
                var GetTechniciansRequest = new GetTechnicians() { AppKey = AppKey, UserId = cash.user.UserId, UserRole = cash.user.UserRole, CompanyId = cash.user.CompanyId, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetTechniciansRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetTechnicianList"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = Settings.GetJson(ServerResult);
                if (json != "false")
                {
                    Technicain[] localTechs = JsonConvert.DeserializeObject<Technicain[]>(json);
                    // The list is created only after deserialization succeeds, so a bad reply
                    // keeps the previous EngineerList.
                    EngineerList = new List<RequestTechnician>();
                    for (int i = 0; i < localTechs.Length; i++)
                    {
                        EngineerList.Add(new RequestTechnician()
                        {
                            Id = localTechs[i].TechnicainId,
                            Name = localTechs[i].TechnicainName,
                            Remarks = "",
                            Status = ""
                        });
                    }
                }
            }
            catch (Exception ex)
            { var Message = ex.Message; }
        }

        /// <summary>
        /// Sends the point and the user's identity to the service; X and Y are sent as text from
        /// p.X and p.Y.
        /// </summary>
        public static async Task UpdateLocation(Point p)
        {
            try
            {
                var UpdateLocationRequest = new UpdateLocation() { X = p.X.ToString(), Y = p.Y.ToString(), AppKey = AppKey, FullName = cash.user.FullName, UserId = cash.user.UserId, UserName = cash.user.UserName, UserType = cash.user.UserType, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(UpdateLocationRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/UpdateLocation"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                // The reply is read but not checked, so this call reports nothing to its caller.
                var json = GetJson(ServerResult);
            }
            catch (Exception ex)
            { var Message = ex.Message; }
        }
        /// <summary>
        /// Looks up one company by id against BaseWebServiceUrl and reads nothing from cash, so it
        /// can run before cash.user is set; returns null for a "false" reply or any error.
        /// </summary>
        public static async Task<Company> SelectCompanyAsync(string CompanyId)
        {
            try
            {
                var GetCompanyRequest = new GetCompany() { AppKey = Settings.AppKey, CompanyId = CompanyId };
                var data = JsonConvert.SerializeObject(GetCompanyRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                // Uses the fixed base URL rather than the per-session cash.WebServiceUrl.
                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.BaseWebServiceUrl + "/GetCompany"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = Settings.GetJson(ServerResult);
                if (json != "false")
                {
                    return JsonConvert.DeserializeObject<Company>(json);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches assets, passing LastAsset as RecordId, and returns the array or null on any
        /// failure.
        /// </summary>
        public static async Task<AssetDetails[]> GetLastAssetsAsync(string LastAsset)
        {
            try
            {
                // A null LastAsset is sent as an empty RecordId.
                var GetAssetsRequest = new GetAssets() { AppKey = AppKey, RecordId = LastAsset ?? "", CompanyId = cash.user.CompanyId, UserName = cash.user.UserName, UserRole = cash.user.UserRole, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetAssetsRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetAssets"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                try
                {
                    return JsonConvert.DeserializeObject<AssetDetails[]>(json);
                }
                catch
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Formats a date as year-month-day with two-digit day and month; day 5 of month 3 gives
        /// "05" and "03".
        /// </summary>
        public static string ToMysqlDate(DateTime Date)
        {
            string Day = Date.Day.ToString();
            // Pads only single-digit values, which covers every day and month number.
            if (Day.Length < 2) Day = "0" + Day;
            string Month = Date.Month.ToString();
            if (Month.Length < 2) Month = "0" + Month;
            string Year = Date.Year.ToString();
            return Year + "-" + Month + "-" + Day;
        }
        /// <summary>
        /// Appends hour, minute and second without zero padding, so 9 hours 5 minutes 3 seconds is
        /// written as "9:5:3".
        /// </summary>
        public static string ToMysqlTime(DateTime time)
        {
            return ToMysqlDate(time) + " " + time.Hour.ToString() + ":" + time.Minute.ToString() + ":" + time.Second.ToString();
        }
        /// <summary>
        /// Parses "M/D/Y h:m:s AM" or "PM" text split on spaces and slashes; a string without the
        /// third AM or PM token throws IndexOutOfRangeException.
        /// </summary>
        public static DateTime ToSystemDateTime(string Time)
        {
            string[] ParsedTime = Time.Split(new char[] { ' ' });
            string[] ParsedDate = ParsedTime[0].Split(new char[] { '/' });
            string Month = ParsedDate[0];
            string Day = ParsedDate[1];
            string Year = ParsedDate[2];
            string[] ParsedSpanTime = ParsedTime[1].Split(new char[] { ':' });
            // 12 is reset to 0 for both AM and PM so the PM step below gives 12 PM as hour 12 and
            // 12 AM as hour 0.
            if (ParsedTime[2] == "PM" && ParsedSpanTime[0] == "12") ParsedSpanTime[0] = "0";
            else if (ParsedTime[2] == "AM" && ParsedSpanTime[0] == "12") ParsedSpanTime[0] = "0";
            // Adds 12 for PM, so 3 PM becomes 15 and the reset 12 PM becomes 12.
            if (ParsedTime[2] == "PM") ParsedSpanTime[0] = (double.Parse(ParsedSpanTime[0]) + 12).ToString();
            int Hour = int.Parse(ParsedSpanTime[0]);
            int Minute = int.Parse(ParsedSpanTime[1]);
            int Second = int.Parse(ParsedSpanTime[2]);
            // Month comes before day in the input, following the order of the date parts taken
            // above.
            return new DateTime(int.Parse(Year), int.Parse(Month), int.Parse(Day), Hour, Minute, Second);
        }

        /// <summary>
        /// Returns lease receipt details for one unit and lease, or null when the request fails or
        /// the reply does not deserialize.
        /// </summary>
        public static async Task<LeaseAgreementDetails> GetLeaseReceiptsAsync(string UnitNo, string LeaseNo)
        {
            try
            {
                var GetLeaseReceiptsRequest = new GetLeaseReceipts() { AppKey = AppKey, CompanyId = cash.user.CompanyId, UnitNo = UnitNo, LeaseNo = LeaseNo, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetLeaseReceiptsRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetLeaseReceipts"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                try
                {
                    return JsonConvert.DeserializeObject<LeaseAgreementDetails>(json);
                }
                catch
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        //Font Family
        public static void SetFont(ref AbsoluteLayout Container)
        {
            // Sets the font only on direct children of these exact types; this overload does not
            // descend into nested layouts.
            for (int i = 0; i < Container.Children.Count; i++)
            {
                // GetType equality matches exact types only, so subclasses of these controls keep
                // their own fonts.
                if (Container.Children[i].GetType() == typeof(CustomLabel))
                {
                    ((CustomLabel)Container.Children[i]).FontFamily = EnglishFontFamily;
                }
                else if (Container.Children[i].GetType() == typeof(Button))
                {
                    ((Button)Container.Children[i]).FontFamily = EnglishFontFamily;
                }
                else if (Container.Children[i].GetType() == typeof(Entry))
                {
                    ((Entry)Container.Children[i]).FontFamily = EnglishFontFamily;
                }
            }
        }
        /// <summary>
        /// Same as the AbsoluteLayout overload but also recurses into nested AbsoluteLayout and
        /// StackLayout children.
        /// </summary>
        public static void SetFont(ref StackLayout Container)
        {
            for (int i = 0; i < Container.Children.Count; i++)
            {
                if (Container.Children[i].GetType() == typeof(CustomLabel))
                {
                    ((CustomLabel)Container.Children[i]).FontFamily = EnglishFontFamily;
                }
                else if (Container.Children[i].GetType() == typeof(Button))
                {
                    ((Button)Container.Children[i]).FontFamily = EnglishFontFamily;
                }
                else if (Container.Children[i].GetType() == typeof(Entry))
                {
                    ((Entry)Container.Children[i]).FontFamily = EnglishFontFamily;
                }
                else if (Container.Children[i].GetType() == typeof(AbsoluteLayout))
                {
                    // Copied into a local because a ref argument must be a variable, not a cast
                    // expression.
                    AbsoluteLayout _Container = (AbsoluteLayout)Container.Children[i];
                    SetFont(ref _Container);
                }
                else if (Container.Children[i].GetType() == typeof(StackLayout))
                {
                    StackLayout _Container = (StackLayout)Container.Children[i];
                    SetFont(ref _Container);
                }
            }
        }
        /// <summary>
        /// Posts a prepared SendUpdateRequest unchanged and returns true only when the reply text
        /// is exactly "true".
        /// </summary>
        public static async Task<bool> UploadImagePartAsync(SendUpdateRequest requestPart)
        {
            try
            {
                var data = JsonConvert.SerializeObject(requestPart);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/SendUpdateRequest"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = Settings.GetJson(ServerResult);
                // Any other reply, including "false", is treated as failure.
                if (json == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Builds two bold spans, a heading one point larger than FontSize followed by the text,
        /// each with its own colour.
        /// </summary>
        public static FormattedString SetFormattedText(string Head, string Text, Color HeadColor, Color TextColor)
        {
            FormattedString DescFormattedString = new FormattedString();
            Span DescHead = new Span() { FontSize = FontSize + 1, FontFamily = EnglishFontFamily, FontAttributes = FontAttributes.Bold, ForegroundColor = HeadColor, Text = Head };
            Span DescTxt = new Span() { FontSize = FontSize, FontFamily = EnglishFontFamily, FontAttributes = FontAttributes.Bold, ForegroundColor = TextColor, Text = Text };
            DescFormattedString.Spans.Add(DescHead);
            DescFormattedString.Spans.Add(DescTxt);
            return DescFormattedString;
        }
        /// <summary>
        /// Writes cash as JSON to Cash.txt through the platform's ISaveAndLoad service.
        /// </summary>
        public static void SaveCash()
        {
            var JsonCash = JsonConvert.SerializeObject(cash);
            // Windows Phone takes the async save; every other platform takes the synchronous one.
            Device.OnPlatform(
                        WinPhone: () =>
                        {
                            // The async save is not awaited, so SaveCash returns before the write
                            // finishes on that platform.
                            DependencyService.Get<ISaveAndLoad>().SaveTextAsync("Cash.txt", JsonCash);
                        },
                        Default: () =>
                        {
                            DependencyService.Get<ISaveAndLoad>().SaveText("Cash.txt", JsonCash);
                        });
        }
        /// <summary>
        /// Fetches requests matching the filters and returns them as a list, or null on failure;
        /// replies in an older RequestOld1 shape are converted into Request objects.
        /// </summary>
        public static async Task<List<Request>> GetLastRequestsAsync(string LastRequest, DateTime FromDate, DateTime SpecificDate, bool isPPM, string TaskCodeJobNo, CustomerProperty SelectedProperty, CustomerUnit SelectedUnit, string TaskCategory, string Status = "pending")
        {
            try
            {
                // Dates go over the wire as DateTime.ToBinary values written as text.
                string FromDateBinary = FromDate.ToBinary().ToString();
                string SelectedDate = SpecificDate.ToBinary().ToString();

                // Null property or unit selections are sent as empty strings, and isPPM is sent as
                // "1" or "0".
                var GetRequestsRequest = new GetRequests() { AppKey = AppKey, ModifiedOn = LastRequest ?? "", CustomerNo = cash.user.UserId, CompanyId = cash.user.CompanyId, CustomerName = cash.user.UserName, UserType = cash.user.UserType, Status = Status, FromDate = FromDateBinary, TaskCodeJobNo = TaskCodeJobNo, SelectedDate = SelectedDate, BaseDBName = cash.BaseDBName, DBName = cash.DBName, PropertyNo = SelectedProperty == null ? "" : SelectedProperty.PropertyNo, UnitNo = SelectedUnit == null ? "" : SelectedUnit.UnitNo, IsPPM = (isPPM ? "1" : "0"), TaskCategory = TaskCategory };
                string data = JsonConvert.SerializeObject(GetRequestsRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };
                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetRequests"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                string json = GetJson(ServerResult);
                try
                {
                    List<Request> Results;
                    try
                    {
                        Results = JsonConvert.DeserializeObject<List<Request>>(json);
                        // A toast with the result count appears only when SelectedDate differs
                        // from this fixed binary value.
                        if (SelectedDate != "628850340610000000")
                        {
                            Message = "Search Completed..! Results: " + Results.Count;
                        }
                        return Results;
                    }
                    catch (Exception ex)
                    {
                        // Reached when the reply cannot deserialize as Request; fields absent from
                        // the old shape, AssignedTo, TechnicianStatus and Technicians, are set to
                        // null.
                        List<RequestOld1> Results1 = JsonConvert.DeserializeObject<List<RequestOld1>>(json);
                        Results = new List<Request>();
                        for (int i = 0; i < Results1.Count; i++)
                        {
                            Results.Add(new Request()
                            {
                                AssetName = Results1[i].AssetName,
                                AssetNo = Results1[i].AssetNo,
                                AssignedDate = Results1[i].AssignedDate,
                                AssignedTo = null,
                                AvailabileTo = Results1[i].AvailabileTo,
                                AvailabilityNote = Results1[i].AvailabilityNote,
                                AvailableFrom = Results1[i].AvailableFrom,
                                CustomerNo = Results1[i].CustomerNo,
                                Date = Results1[i].Date,
                                Description = Results1[i].Description,
                                Latitude = Results1[i].Latitude,
                                Longitude = Results1[i].Longitude,
                                ProblemType = Results1[i].ProblemType,
                                PropertyName = Results1[i].PropertyName,
                                PropertyNo = Results1[i].PropertyNo,
                                Remarks = Results1[i].Remarks,
                                RequestNo = Results1[i].RequestNo,
                                Status = Results1[i].Status,
                                TaskRecordId = Results1[i].TaskRecordId,
                                TechnicianStatus = null,
                                UnitNo = Results1[i].UnitNo,
                                Technicians = null
                            });
                        }
                        return Results;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Fetches notifications created after LastRequest, sent as CreatedOn, and returns the
        /// array or null on failure.
        /// </summary>
        public static async Task<Notification[]> GetLastNotificationsAsync(string LastRequest)
        {
            try
            {
                var GetNotificationsRequest = new GetNotifications() { AppKey = AppKey, CreatedOn = LastRequest ?? "", UserId = cash.user.UserId, CompanyId = cash.user.CompanyId, UserType = cash.user.UserType, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetNotificationsRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetNotifications"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                try
                {
                    return JsonConvert.DeserializeObject<Notification[]>(json);
                }
                catch
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Sends the same request shape as GetLastNotificationsAsync but to the GetLetters
        /// operation, reading the reply as Notification objects.
        /// </summary>
        public static async Task<Notification[]> GetLastLettersAsync(string LastRequest)
        {
            try
            {
                var GetNotificationsRequest = new GetNotifications() { AppKey = AppKey, CreatedOn = LastRequest ?? "", UserId = cash.user.UserId, CompanyId = cash.user.CompanyId, UserType = cash.user.UserType, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetNotificationsRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetLetters"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                try
                {
                    return JsonConvert.DeserializeObject<Notification[]>(json);
                }
                catch
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the unwrapped reply text as is, without deserializing it, or null when the
        /// request fails.
        /// </summary>
        public static async Task<string> GetAppNotifications(string LastNotification)
        {
            try
            {
                var GetAppNotificationsRequest = new GetAppNotifications() { CompanyId = cash.user.CompanyId, UserType = cash.user.UserType, UserId = cash.user.UserId, LastNotification = LastNotification, UserName = cash.user.UserName, AppKey = AppKey, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetAppNotificationsRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetAppNotifications"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                return json;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends one piece of an image for a task; the caller supplies the index and the last-part
        /// flag, and true comes back only when the reply is exactly "true".
        /// </summary>
        public static async Task<bool> UploadImagePartAsync(string JobNo, string TaskRecordId, int ImagePartIndex, bool IsLastPart, string ImagePart, string Status, string PicType)
        {
            try
            {
                // The index and flag are sent as text, so part 2 of a final chunk goes out as "2"
                // and "true".
                var UploadImagePartRequest = new UploadImagePart()
                {
                    CompanyId = Settings.cash.user.CompanyId,
                    JobNo = JobNo,
                    TaskRecordId = TaskRecordId,
                    ImagePartIndex = ImagePartIndex.ToString(),
                    IsLastPart = IsLastPart ? "true" : "false",
                    ImagePart = ImagePart,
                    UserType = cash.user.UserType,
                    UserName = cash.user.UserName,
                    Status = Status,
                    PicType = PicType,
                    AppKey = Settings.AppKey,
                    BaseDBName = Settings.cash.BaseDBName,
                    DBName = Settings.cash.DBName
                };
                string data = JsonConvert.SerializeObject(UploadImagePartRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/UploadImagePart"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                if (json == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns task details for one task id, or null when the request or deserialization fails.
        /// </summary>
        public static async Task<TaskDetails> GetTaskDetailsAsync(string TaskId)
        {
            try
            {
                var GetTaskDetailsRequest = new GetTaskDetails() { AppKey = AppKey, UserType = cash.user.UserType, CompanyId = cash.user.CompanyId, TaskId = TaskId, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetTaskDetailsRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };
                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetTaskDetails"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                string json = GetJson(ServerResult);
                try
                {
                    return JsonConvert.DeserializeObject<TaskDetails>(json);
                }
                catch
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the device position with a 30 second timeout and returns it as a Point.
        /// </summary>
        public static async Task<Point> GetUserLocation()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                // The null argument passes no cancellation token, and false declines including
                // heading data.
                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(30), null, false);
                // X holds latitude and Y holds longitude, so callers read them in that order.
                return new Point(position.Latitude, position.Longitude);
            }
            catch (Exception ex)
            {
                // Any failure, including a timeout, gives the point (0, 0).
                return new Point(0, 0);
            }
        }

        /// <summary>
        /// Returns employee locations for the current user, or null when the request or
        /// deserialization fails.
        /// </summary>
        public static async Task<EmployeeLocation[]> GetEmployeesLocationsAsync()
        {
            try
            {
                var GetEmployees = new GetEmplyeesLocation() { AppKey = AppKey, UserId = cash.user.UserId, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                string data = JsonConvert.SerializeObject(GetEmployees);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/GetEmplyeesLocation"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                string json = GetJson(ServerResult);
                try
                {
                    return JsonConvert.DeserializeObject<EmployeeLocation[]>(json);
                }
                catch
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Sends a query string to the ExecuteReader operation and returns the reply as a dynamic
        /// JSON value, showing the saving popup for the length of the call.
        /// </summary>
        public static async Task<dynamic> ExecuteReader(string Query)
        {
            try
            {
                // The popup is pushed before the request, so homePage and SPSaving must already be
                // set.
                await ShowSBSaving();
                var ExecuteQueryRequest = new ExecuteQuery() { AppKey = Settings.AppKey, Query = Query, BaseDBName = cash.BaseDBName, DBName = cash.DBName };
                var data = JsonConvert.SerializeObject(ExecuteQueryRequest);
                var content = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content", data) };

                HttpResponseMessage response_ = await Settings.httpClient.PostAsync(new System.Uri(Settings.cash.WebServiceUrl + "/ExecuteReader"), new FormUrlEncodedContent(content));
                response_.EnsureSuccessStatusCode();
                var ServerResult = await response_.Content.ReadAsStringAsync();
                var json = GetJson(ServerResult);
                await HideSBSaving();
                // The popup is popped before deserializing, so a deserialization error reaches the
                // catch and pops it again.
                return JsonConvert.DeserializeObject<dynamic>(json);//result value
            }
            catch (Exception ex)
            {
                // Closes the popup on failure too, so it does not stay on screen after an error.
                await HideSBSaving();
                return null;
            }
        }
        /// <summary>
        /// Pops the top popup from homePage's navigation.
        /// </summary>
        private static async Task HideSBSaving()
        {
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(homePage.Navigation);
        }
        /// <summary>
        /// Computes the central angle between two points with the spherical law of cosines,
        /// converts it to degrees, then multiplies by 69.09 and 1.6093; one degree of arc gives
        /// about 111.19. Identical points give a cosine of 1 and a distance of 0.
        /// </summary>
        public static decimal CalculateDistance(decimal latA, decimal longA, decimal latB, decimal longB)
        {
            // Math.Min clamps the cosine to 1 because rounding can push it just above, which would
            // make Acos return NaN.
            return Convert.ToDecimal(RadiansToDegrees((decimal)Math.Acos(Math.Min(1, Math.Sin(DegreesToRadians(latA)) * Math.Sin(DegreesToRadians(latB)) + Math.Cos(DegreesToRadians(latA)) * Math.Cos(DegreesToRadians(latB)) * Math.Cos(DegreesToRadians(longA - longB)))))) * 69.09M * 1.6093M;
        }
        /// <summary>
        /// Multiplies by 180/π to turn radians into degrees.
        /// </summary>
        static double RadiansToDegrees(decimal angle)
        {
            return (double)angle * 57.295779513082320;
        }
        /// <summary>
        /// Multiplies by π/180 to turn degrees into radians.
        /// </summary>
        static double DegreesToRadians(decimal angle)
        {
            return (System.Math.PI) * (double)angle / 180.0;
        }


        /// <summary>
        /// Shared list of asset views; it starts empty and is not cleared here.
        /// </summary>
        public static List<AssetView> AssetViewItems = new List<AssetView>();

        /// <summary>
        /// Technician view size, left at 0 until a screen sets it.
        /// </summary>
        public static double TechnicianViewWidth;
        public static double TechnicianViewHeight;
    }
}
