/*
 * Builds one maintenance-request screen that serves a customer creating or editing a request, a
 * customer viewing a request, and staff viewing and updating a task. All controls are created once
 * in InitializeComponents and placed in a seven-row grid. Setting Operation, TaskDetails, Request
 * and CurrentType then shows or hides controls and resizes grid rows instead of rebuilding
 * anything. Taps open selection popups whose Disappearing handlers write the choice back into
 * labels and the Selected* fields. BTContinue_Clicked reads those labels to validate the form,
 * posts JSON to the web service and hands off to the photo-attachment screen. Shared state lives
 * in the static Settings object, and the IsReady flag with the AILoading spinner keeps network
 * actions from overlapping.
 */
using Microcharts;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Mobile;

namespace norroRex
{
    /// <summary>
    /// Holds every control as a field so the property setters below can toggle them after
    /// construction. None of those setters may run before the constructor has built the controls
    /// and MainLayout, because each one dereferences them.
    /// </summary>
    public class SendRequestScreen
    {
        /// <summary>
        /// Screen width and height given to the constructor. Nearly every control width is derived
        /// from w, and both values are passed on to each popup this screen opens.
        /// </summary>
        private int w;
        private int h;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;
        Color ButtonColor = Settings.DarkColor;
        ImageSource ImgSourceTrue = ImageSource.FromResource("norroRex.Images.true.png");

        /// <summary>
        /// Feature switches read by the Operation, Request and CurrentType setters at the moment
        /// those setters run. Assign them first: changing one later does not refresh controls that
        /// are already shown. ScanQRSetting further down works the same way for CurrentType.
        /// </summary>
        public ReturnStatus AvailabilityNoteSetting = ReturnStatus.False;
        public ReturnStatus AddAssetsSetting = ReturnStatus.False;
        public ReturnStatus MaterialRequest = ReturnStatus.False;
        public ReturnStatus WorkingHours = ReturnStatus.False;
        public ReturnStatus OutOfScope = ReturnStatus.False;
        /// <summary>
        /// Busy flag shared by the network actions. Each action checks it, clears it while working
        /// and sets it back, so a second tap during a request is ignored rather than queued.
        /// </summary>
        bool IsReady = true;
        public Grid MainLayout;
        StackLayout SLPhotos;
        /// <summary>
        /// The single scroller in grid row 3. The two tab handlers swap its content between
        /// SLPhotos (horizontal) and SLTechnitian (vertical). Its HeightRequest also sizes row 3
        /// whenever that row is opened.
        /// </summary>
        public ScrollView SVPictures = new ScrollView() { Orientation = ScrollOrientation.Horizontal };
        /// <summary>
        /// Defaults that stay in place until the matching setters run; both are only read back
        /// through their properties.
        /// </summary>
        string currentType = "Pending";
        private string operation = "Add";
        /// <summary>
        /// Views for the task's existing images. The TaskDetails setter rebuilds this list in the
        /// same order as the children of SLPhotos.
        /// </summary>
        List<SelectImageView> SelectedImageList = new List<SelectImageView>();
        /// <summary>
        /// The property and unit being submitted. ResetScreen, the selection popups and
        /// PrepareForEdit set them, and BTContinue_Clicked reads PropertyNo, UnitNo and RefNo from
        /// them. SelectedProperty becomes null after ResetScreen when the customer has several
        /// properties.
        /// </summary>
        CustomerUnit SelectedUnit = new CustomerUnit();
        CustomerProperty SelectedProperty = new CustomerProperty();

        /// <summary>
        /// The page whose Content this screen replaces when switching screens; popups are pushed on
        /// its Navigation and alerts are shown through it.
        /// </summary>
        private HomePage home;
        AbsoluteLayout MenuBar;
        FFImageLoading.Forms.CachedImage ImgBack;
        CustomLabel LBTop;
        ScrollView SVDetails;
        StackLayout SLDetails;
        CustomLabel LBName;
        AbsoluteLayout ALProperty;
        CustomLabel LBProperty;
        FFImageLoading.Forms.CachedImage ImgProperty;
        AbsoluteLayout ALUnitNo;
        CustomLabel LBUnitNo;
        FFImageLoading.Forms.CachedImage ImgUnitNo;
        CustomLabel LBUnitStatus;
        AbsoluteLayout ALProblem;
        CustomLabel LBProblem;
        FFImageLoading.Forms.CachedImage ImgProblem;
        AbsoluteLayout ALAssets;
        public CustomLabel LBAssets;
        FFImageLoading.Forms.CachedImage ImgAssets;
        CustomLabel LBDescription;
        Editor EDescription;
        StackLayout SLAvailabilityPiker;
        CustomLabel LBAvailabilityPiker;
        CustomDatePicker DPAvailability;
        TimePicker TPAvailableFrom;
        CustomLabel LBAvailableTo;
        TimePicker TPAvailableTo;
        CustomLabel LBAvailabilityNote;
        Editor EAvailabilityNote;
        CustomLabel LBAvailabilityNoteText;
        CustomLabel LBAvailableFrom;
        CustomLabel LBAvailabileTo;
        CustomLabel LBSupervisorRemarks;
        StackLayout SLHelpButtons;
        FFImageLoading.Forms.CachedImage ImgCall;
        FFImageLoading.Forms.CachedImage ImgMap;
        Button BTMore;
        Button BTMaterialRequest;
        Button BTWorkingHours;
        Button BTCheckList;

        AbsoluteLayout ALTaskPhotosButtons;
        CustomLabel BTSubmitTask;
        CustomLabel BTViewPhotos;
        StackLayout SLTechnitian;
        CustomLabel BTScanQR;
        public CustomLabel LBAsset;
        CustomLabel LBAssignedTo;
        public CustomLabel LBStatus;
        CustomLabel LBRemarks;
        public Editor ERemarks;

        AbsoluteLayout ALSubmitButtons;
        Button BTContinue;
        Button BTCancel;

        public AbsoluteLayout ALRateEmployee;
        public Button BTRateEmployee;
        public Button BTTaskReopen;
        AbsoluteLayout ALCurrentRating;
        CustomLabel LBRating;
        RatingBar RBRating;
        CustomLabel LBReview;
        ReturnStatus taskReopenSetting;
        int width;
        ActivityIndicator AILoading;
        public ReturnStatus ScanQRSetting;
        Frame FCurrentRating;
        AbsoluteLayout ALRating;

        /// <summary>
        /// Switches row 5 between two side-by-side buttons and one centred button. Example with w =
        /// 375: each button is (375 - 15) / 2 = 180 wide and starts at x = 5. Shifting by (180 + 5)
        /// / 2 = 92.5 puts the lone button's centre at 5 + 92.5 + 90 = 187.5, the middle of the
        /// screen. The height of row 5 itself is chosen by the Request setter.
        /// </summary>
        public ReturnStatus TaskReopenSetting
        {
            get { return taskReopenSetting; }
            set
            {
                taskReopenSetting = value;
                if (taskReopenSetting == ReturnStatus.True)
                {
                    BTRateEmployee.TranslationX = 0;
                    BTTaskReopen.IsVisible = true;
                    BTRateEmployee.Text = "Job Done?";
                }
                else
                {
                    BTRateEmployee.TranslationX = (BTRateEmployee.WidthRequest + 5) / 2;
                    BTTaskReopen.IsVisible = false;
                    BTRateEmployee.Text = "Rate Technician";
                }
            }
        }

        /// <summary>
        /// Problems picked in the multi-select popup; recreated when Operation becomes Add and sent
        /// with a new request. SelectedAssets is filled from a viewed request, from PrepareForEdit
        /// or from the assets popup, and is sent with both new and edited requests.
        /// </summary>
        List<SelectionItem> SelectedProblems;
        public List<SelectionItem> SelectedAssets;

        /// <summary>
        /// Reconfigures the same controls for two modes: "Add" for creating or editing a request,
        /// and any other value for viewing one. The grid row indices are the ones the constructor
        /// adds: 2 tab bar, 3 photo or task panel, 4 Cancel and Continue, 5 rate buttons, 6 stored
        /// rating.
        /// </summary>
        public string Operation
        {
            get { return operation; }
            set
            {
                if (value == "Add")
                {
                    LBSupervisorRemarks.IsVisible = false;
                    BTMaterialRequest.IsVisible = BTWorkingHours.IsVisible = BTCheckList.IsVisible = false;
                    // In Add mode the four selector labels get a grey background and a dropdown
                    // icon to show they can be tapped. The view branch makes them transparent and
                    // hides the icons.
                    LBProperty.BackgroundColor = LBUnitNo.BackgroundColor = LBProblem.BackgroundColor = LBAssets.BackgroundColor = Settings.LightGreyColor;
                    ImgProperty.IsVisible = ImgUnitNo.IsVisible = ImgProblem.IsVisible = ImgAssets.IsVisible = true;
                    if (AddAssetsSetting == ReturnStatus.True)
                    {
                        ALAssets.IsVisible = true;
                    }
                    else
                    {
                        ALAssets.IsVisible = false;
                    }
                    // Fresh lists, so picks made for an earlier request are not carried into the
                    // new one.
                    SelectedProblems = new List<SelectionItem>();
                    SelectedAssets = new List<SelectionItem>();

                    BTMore.IsVisible = false;
                    if (AvailabilityNoteSetting == ReturnStatus.True)
                    {
                        SLAvailabilityPiker.IsVisible = LBAvailabilityNoteText.IsVisible = EAvailabilityNote.IsVisible = true;
                    }
                    else
                    {
                        SLAvailabilityPiker.IsVisible = LBAvailabilityNoteText.IsVisible = EAvailabilityNote.IsVisible = false;
                    }
                    LBTop.Text = "Send Request";
                    // ResetScreen fills the property and unit from CustomerData, so
                    // Settings.CustomerData must already be loaded when Add is chosen.
                    ResetScreen();
                    // Add mode shows only the details and the Save/Cancel rows; rows 2, 3, 5 and 6
                    // collapse to zero height.
                    MainLayout.RowDefinitions[2].Height = 0;
                    MainLayout.RowDefinitions[3].Height = 0;
                    MainLayout.RowDefinitions[4].Height = ALSubmitButtons.HeightRequest;
                    MainLayout.RowDefinitions[5].Height = 0;
                    MainLayout.RowDefinitions[6].Height = 0;
                    BTContinue.Text = "Save";
                    BTCancel.Text = "Cancel";
                    EDescription.IsVisible = true;
                    LBName.IsVisible = ImgCall.IsVisible = false;
                    FCurrentRating.IsVisible = false;
                    LBDescription.Text = "Description: ";
                    ImgMap.IsVisible = false;
                    LBAvailabilityNote.IsVisible = LBAvailableFrom.IsVisible = LBAvailabileTo.IsVisible = false;
                }
                else
                {
                    LBAsset.IsVisible = false;
                    ALAssets.IsVisible = AddAssetsSetting == ReturnStatus.True ? true : false;
                    LBProperty.BackgroundColor = LBUnitNo.BackgroundColor = LBProblem.BackgroundColor = LBAssets.BackgroundColor = Color.Transparent;
                    ImgProperty.IsVisible = ImgUnitNo.IsVisible = ImgAssets.IsVisible = ImgProblem.IsVisible = false;
                    EAvailabilityNote.IsVisible = LBAvailabilityNoteText.IsVisible = false;
                    EDescription.IsVisible = false;
                    FCurrentRating.IsVisible = true;
                    SLAvailabilityPiker.IsVisible = false;
                    // Customers get the photo panel in row 3 with no tab bar. Staff get the tab
                    // bar with the task form showing and the submit row open.
                    if (Settings.cash.user.UserType == "Customer")
                    {
                        // Puts SLPhotos into SVPictures even though the tab bar row is collapsed,
                        // so in this branch a customer sees only the photos.
                        BTViewPhotosClick();
                        MainLayout.RowDefinitions[2].Height = 0;
                        MainLayout.RowDefinitions[3].Height = SVPictures.HeightRequest;
                        MainLayout.RowDefinitions[4].Height = 0;
                        MainLayout.RowDefinitions[5].Height = 0;
                        MainLayout.RowDefinitions[6].Height = 0;
                        LBTop.Text = "Request Details";
                        BTCancel.Text = "Cancel Request";
                        BTContinue.Text = "Edit Request";

                        ImgMap.IsVisible = false;
                        LBAvailabilityNote.IsVisible = LBAvailableFrom.IsVisible = LBAvailabileTo.IsVisible = false;
                        // Exp4 is compared with the literal "Manager" here and with "1" and "0"
                        // elsewhere; the checklist, materials and working-hours buttons appear
                        // only for this value. TaskDetails must already be set, because IsPPM is
                        // read from it.
                        if (Settings.cash.user.Exp4 == "Manager")
                        {
                            BTCheckList.IsVisible = TaskDetails.IsPPM == "1" ? true : false;
                            BTMaterialRequest.IsVisible = MaterialRequest == ReturnStatus.True ? true : false;
                            BTWorkingHours.IsVisible = WorkingHours == ReturnStatus.True ? true : false;
                        }
                        else
                        {
                            BTCheckList.IsVisible = BTMaterialRequest.IsVisible = BTWorkingHours.IsVisible = false;
                        }
                    }
                    else
                    {
                        // TaskDetails is read here as well, so the TaskDetails setter must run
                        // before Operation gets a view value. The Request setter gives Operation
                        // that value.
                        BTMaterialRequest.IsVisible = MaterialRequest == ReturnStatus.True ? true : false;
                        BTWorkingHours.IsVisible = WorkingHours == ReturnStatus.True ? true : false;
                        BTCheckList.IsVisible = TaskDetails.IsPPM == "1" ? true : false;
                        BTSubmitTaskClick();
                        MainLayout.RowDefinitions[2].Height = ALTaskPhotosButtons.HeightRequest;
                        MainLayout.RowDefinitions[3].Height = SVPictures.HeightRequest;
                        MainLayout.RowDefinitions[4].Height = ALSubmitButtons.HeightRequest;
                        MainLayout.RowDefinitions[5].Height = 0;
                        MainLayout.RowDefinitions[6].Height = 0;
                        // The plain placeholder text matters: BTContinue_Clicked treats a non-null
                        // Text as nothing chosen yet, while chosen values are written through
                        // FormattedText.
                        LBStatus.Text = "Select Status";
                        LBStatus.TextColor = Color.Black;
                        LBAssignedTo.Text = "Select technician(s)";
                        LBAssignedTo.TextColor = Color.Black;
                        LBTop.Text = "Task Details";
                        BTContinue.Text = "Next";
                        BTCancel.Text = "Cancel";
                        ImgMap.IsVisible = true;
                        LBAvailabilityNote.IsVisible = LBAvailableFrom.IsVisible = LBAvailabileTo.IsVisible = true;
                    }
                }
                operation = value;
            }
        }

        Request request;
        /// <summary>
        /// Shows a request in view mode. It first sets Operation to "View", which resets the layout
        /// and reads TaskDetails, so TaskDetails has to be assigned before Request. It then fills
        /// the labels and decides rows 5 and 6: the rate button, the stored rating, or neither.
        /// </summary>
        public Request Request
        {
            get { return request; }
            set
            {
                Operation = "View";
                request = value;
                // Rows 5 and 6 stay collapsed unless the request is Completed or Closed and the
                // user is a customer. With no stored rating, row 5 shows the rate button when Exp4
                // is "1" or "0". With a stored rating, row 6 shows the rating and the review.
                if (value.Status == "Completed" || value.Status == "Closed")
                {
                    if (Settings.cash.user.UserType == "Customer" && Operation != "Add")
                    {
                        if (TaskDetails.CustomerRating == "")
                        {
                            if (Settings.cash.user.Exp4 == "1" || Settings.cash.user.Exp4 == "0")
                            {
                                MainLayout.RowDefinitions[5].Height = ALRateEmployee.HeightRequest;
                            }
                            else
                            {
                                MainLayout.RowDefinitions[5].Height = 0;
                            }
                            MainLayout.RowDefinitions[6].Height = 0;
                        }
                        else
                        {
                            MainLayout.RowDefinitions[5].Height = 0;
                            MainLayout.RowDefinitions[6].Height = ALRating.HeightRequest;
                            // CustomerRating goes through float.Parse, so any non-empty value must
                            // be numeric in the current culture or the setter throws.
                            RBRating.Rate = float.Parse(TaskDetails.CustomerRating);
                            LBReview.FormattedText = Settings.SetFormattedText("Review: ", TaskDetails.CustomerReview, Color.Blue, Color.Black);
                        }
                    }
                    else
                    {
                        MainLayout.RowDefinitions[5].Height = 0;
                        MainLayout.RowDefinitions[6].Height = 0;
                    }
                }
                else
                {
                    MainLayout.RowDefinitions[5].Height = 0;
                    MainLayout.RowDefinitions[6].Height = 0;
                }
                // SetFormattedText is used for every caption-and-value label. Later code reads
                // span 1 of such labels as the value, for example the status and the unit number.
                LBProperty.FormattedText = Settings.SetFormattedText("Property: ", value.PropertyName, Color.Blue, Color.Black);
                LBUnitNo.FormattedText = Settings.SetFormattedText("Unit No: ", value.UnitNo, Color.Blue, Color.Black);
                // Looks up the unit's status by PropertyNo and then by UnitNo. The outer loop
                // stops at the first matching property even if none of its units matches, which
                // leaves unitStatus null and the label hidden.
                string unitStatus = null;
                for (int i = 0; i < Settings.CustomerData.CustomerPropertyList.Count; i++)
                {
                    if (value.PropertyNo == Settings.CustomerData.CustomerPropertyList[i].PropertyNo)
                    {
                        for (int j = 0; j < Settings.CustomerData.CustomerPropertyList[i].CustomerUnitList.Count; j++)
                        {
                            if (value.UnitNo == Settings.CustomerData.CustomerPropertyList[i].CustomerUnitList[j].UnitNo)
                            {
                                unitStatus = Settings.CustomerData.CustomerPropertyList[i].CustomerUnitList[j].UnitStatus;
                                break;
                            }
                        }
                        break;
                    }
                }
                // && binds tighter than ||. The unit status is hidden only for a customer whose
                // Exp4 is "1" or "0"; any other user sees it when it is non-empty.
                if (Settings.cash.user.UserType != "Customer" || Settings.cash.user.Exp4 != "1" && Settings.cash.user.Exp4 != "0")
                {
                    if (!string.IsNullOrEmpty(unitStatus))
                    {
                        LBUnitStatus.FormattedText = Settings.SetFormattedText("Unit Status: ", unitStatus, Color.Blue, Color.Black);
                        LBUnitStatus.IsVisible = true;
                    }
                    else
                    {
                        LBUnitStatus.IsVisible = false;
                    }
                }
                else
                {
                    LBUnitStatus.IsVisible = false;
                }
                LBProblem.FormattedText = Settings.SetFormattedText("Maintenance Request: ", value.ProblemType, Color.Blue, Color.Black);
                string assets = "";
                // With one asset the label shows that asset's name; otherwise it shows the count,
                // so three assets give "3 asset selected". A null Assets leaves the value empty.
                if (value.Assets != null)
                {
                    assets = value.Assets.Count == 1 ? value.Assets[0].AssetName : value.Assets.Count.ToString() + " asset selected";
                    SelectedAssets = new List<SelectionItem>();
                    for (int i = 0; i < value.Assets.Count; i++)
                    {
                        SelectedAssets.Add(new SelectionItem()
                        {
                            Id = value.Assets[i].RecordId,
                            Name = value.Assets[i].AssetName,
                            Status = ""
                        });
                    }
                }
                LBAssets.FormattedText = Settings.SetFormattedText("Assets: ", assets, Color.Blue, Color.Black);
                LBDescription.FormattedText = Settings.SetFormattedText("Description: ", value.Description, Color.Blue, Color.Black);
                // Empty and "0" both count as no value. The two SetFormattedText results are
                // merged so that LBAsset holds four spans in this order: number caption, number,
                // name caption, name. BTContinue_Clicked later reads spans 1 and 3 as AssetNo and
                // AssetName, and BTScanQRClick builds the same order.
                string assetName = value.AssetName != "" && value.AssetName != "0" ? value.AssetName : "";
                string assetNo = value.AssetNo != "" && value.AssetNo != "0" ? value.AssetNo : "";
                FormattedString fs = Settings.SetFormattedText(assetName != "" ? "  AssetName: " : "", assetName, Color.Blue, Color.Black);
                FormattedString fs1 = Settings.SetFormattedText(assetNo != "" ? "AssetNo: " : "", assetNo, Color.Blue, Color.Black);
                fs1.Spans.Add(fs.Spans[0]);
                fs1.Spans.Add(fs.Spans[1]);
                LBAsset.FormattedText = fs1;
                // The label is shown only when the first span, the number caption, has text, which
                // happens only when the asset number is set. Operation has already hidden the
                // label, so it stays hidden otherwise.
                if (LBAsset.FormattedText.Spans[0].Text.Length > 0)
                {
                    LBAsset.IsVisible = true;
                }
                LBAssignedTo.Text = "";
                // A remarks value of "0" is shown as an empty editor.
                ERemarks.Text = value.Remarks != "0" ? value.Remarks : "";
                // Notes of length 0 or 1 are shown as empty.
                LBAvailabilityNote.FormattedText = Settings.SetFormattedText("Availability Note: ", value.AvailabilityNote.Length > 1 ? value.AvailabilityNote : "", Color.Blue, Color.Black);
                // When both availability strings share their first 11 characters, the date part in
                // the layout this check expects, one line is shown: the date once, then " From"
                // and " To", each followed by the rest of its string, and the separate To label is
                // hidden. Strings of length 1 or less, or strings containing the fixed date text
                // tested here, take the two-label path with an empty value. The Substring calls
                // need both strings to have at least 11 characters once AvailableFrom passes the
                // first two tests.
                if (value.AvailableFrom.Length > 1 && !value.AvailableFrom.Contains("01-Jan-1900") && value.AvailableFrom.Substring(0, 11) == value.AvailabileTo.Substring(0, 11))
                {
                    LBAvailabileTo.IsVisible = false;
                    FormattedString fs2 = Settings.SetFormattedText("Availability: ", value.AvailableFrom.Substring(0, 11), Color.Blue, Color.Black);
                    FormattedString fs3 = Settings.SetFormattedText(" From", value.AvailableFrom.Substring(11), Color.Blue, Color.Black);
                    FormattedString fs4 = Settings.SetFormattedText(" To", value.AvailabileTo.Substring(11), Color.Blue, Color.Black);
                    fs2.Spans.Add(fs3.Spans[0]);
                    fs2.Spans.Add(fs3.Spans[1]);
                    fs2.Spans.Add(fs4.Spans[0]);
                    fs2.Spans.Add(fs4.Spans[1]);
                    LBAvailableFrom.FormattedText = fs2;
                }
                else
                {
                    LBAvailableFrom.FormattedText = Settings.SetFormattedText("Available From: ", value.AvailableFrom.Length > 1 && !value.AvailableFrom.Contains("01-Jan-1900") ? value.AvailableFrom : "", Color.Blue, Color.Black);
                    LBAvailabileTo.FormattedText = Settings.SetFormattedText("Available To: ", value.AvailabileTo.Length > 1 && !value.AvailabileTo.Contains("01-Jan-1900") ? value.AvailabileTo : "", Color.Blue, Color.Black);

                    LBAvailabileTo.IsVisible = true;
                }
                // Case-insensitive test for "supervisor" in Exp3. Supervisors see the assignee
                // label. With nobody assigned yet it shows a placeholder, and the status label
                // then appears only when OutOfScope is True. Other users never see the assignee
                // label and always see the status.
                if (Settings.cash.user.Exp3.ToUpper().Contains("Supervisor".ToUpper()))
                {
                    LBAssignedTo.IsVisible = true;
                    if (value.AssignedTo == null)
                    {
                        LBAssignedTo.Text = "Select technician(s)";
                        LBAssignedTo.TextColor = Color.Black;
                        if (OutOfScope != ReturnStatus.True)
                        {
                            LBStatus.IsVisible = false;
                        }
                        else
                        {
                            LBStatus.IsVisible = true;
                        }
                    }
                    else
                    {
                        LBStatus.IsVisible = true;
                        LBAssignedTo.FormattedText = Settings.SetFormattedText("Assigned To: ", value.AssignedTo, Color.Blue, Color.Black);
                    }
                }
                else
                {
                    LBAssignedTo.IsVisible = false;
                    LBStatus.IsVisible = true;
                }
            }
        }

        TaskDetails taskDetails;
        /// <summary>
        /// Fills what comes from the task record: supervisor remarks for technicians, the contact
        /// name, the call and More buttons, and the photo strip. Must be assigned before Request,
        /// and before Operation gets a view value, because both read from it.
        /// </summary>
        public TaskDetails TaskDetails
        {
            get { return taskDetails; }
            set
            {
                taskDetails = value;
                if (Settings.cash.user.UserRole == "Technician")
                {
                    LBSupervisorRemarks.IsVisible = true;
                    LBSupervisorRemarks.FormattedText = Settings.SetFormattedText("Supervisor Remarks: ", value.SupervisorRemarks, Color.Blue, Color.Black);
                }
                else
                {
                    LBSupervisorRemarks.IsVisible = false;
                }
                BTMore.IsVisible = false;
                // Length > 1 is the test for having a value, so a one-character name or mobile
                // number counts as missing. Customers see the name captioned as supervisor;
                // everyone else sees it captioned as customer.
                if (value.Name.Length > 1)
                {
                    LBName.IsVisible = true;
                    string person = "Supervisor: ";
                    if (Settings.cash.user.Exp4 != "1" && Settings.cash.user.Exp4 != "0")
                    {
                        person = "Supervisor: ";
                        BTMore.IsVisible = true;
                    }
                    LBName.FormattedText = Settings.SetFormattedText(Settings.cash.user.UserType == "Customer" ? person : "Customer: ", value.Name, Color.Blue, Color.Black);
                }
                else
                {
                    LBName.IsVisible = false;
                }

                // Overrides whatever the name block set. More ends up visible for contractors and
                // for any user whose Exp4 is neither "1" nor "0", whatever the name is.
                BTMore.IsVisible = false;
                if (Settings.cash.user.Exp4 != "1" && Settings.cash.user.Exp4 != "0" || Settings.cash.user.UserRole == "Contractor")
                {
                    BTMore.IsVisible = true;
                }
                if (value.Mobile.Length > 1)
                {
                    ImgCall.IsVisible = true;
                }
                else
                {
                    ImgCall.IsVisible = false;
                }
                // Both collections are cleared before rebuilding, so SelectedImageList[i] matches
                // the i-th photo added below. Tiles are square with side (w - 30) / 2 in integer
                // division; for w = 375 that is 172.
                SelectedImageList.Clear();
                SLPhotos.Children.Clear();
                Settings.SelectImageViewWidth = Settings.SelectImageViewHeight = (w - 30) / 2;
                for (int i = 0; i < value.TaskImageList.Length; i++)
                {
                    SelectImageView selectImageView = new SelectImageView()
                    {
                        StringImage = "",
                        IsUploaded = true
                    };
                    // Existing images are marked as uploaded and show the check image in the
                    // delete slot. The lambda captures the local selectImageView, so each tap
                    // opens its own image full screen.
                    selectImageView.ImgDelete.Source = ImgSourceTrue;
                    selectImageView.ImgSelectedPicture.Source = value.TaskImageList[i].ImagePath;
                    selectImageView.ImageLink = value.TaskImageList[i].ImagePath;
                    SelectedImageList.Add(selectImageView);
                    selectImageView.ImgSelectedPicture.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(() =>
                        {
                            ImgSelectedPictureClick(selectImageView);
                        })
                    });
                    SLPhotos.Children.Add(SelectedImageList[i].View);
                }
            }
        }

        /// <summary>
        /// Hands the tapped image's source and link to the shared viewer screen and swaps the home
        /// page's content to it. No PageStack entry is pushed here.
        /// </summary>
        void ImgSelectedPictureClick(SelectImageView selectImageView)
        {
            Settings.viewImageScreen.ImgViewedImageSource = selectImageView.ImgSelectedPicture.Source;
            Settings.viewImageScreen.ImageLink = selectImageView.ImageLink;
            home.Content = Settings.viewImageScreen.MainLayout;
        }

        /// <summary>
        /// Records which list the request came from and adjusts the bottom buttons. For customers,
        /// row 4 shows only for Pending or InProcess. For staff, Completed or Cancelled leave one
        /// full-width button and a fixed status label. Any other value shows both buttons, plus the
        /// scan button when ScanQRSetting is not False.
        /// </summary>
        public string CurrentType
        {
            get { return currentType; }
            set
            {
                currentType = value;
                if (Settings.cash.user.UserType == "Customer")
                {
                    BTContinue.IsVisible = true;
                    // Half-width buttons: (w - 10) / 2 - 2.5, which is 172.5 for w = 360. This
                    // matches the width InitializeComponents gives them, because width + 10 equals
                    // w - 10.
                    BTCancel.WidthRequest = (w - 10) / 2.0 - 2.5;
                    if (value == "Pending" || value == "InProcess")
                    {
                        MainLayout.RowDefinitions[4].Height = ALSubmitButtons.HeightRequest;
                    }
                    else
                    {
                        MainLayout.RowDefinitions[4].Height = 0;
                    }
                }
                else
                {
                    if (value == "Completed" || value == "Cancelled")
                    {
                        BTScanQR.IsVisible = false;
                        // A single button filling the row from x = 5 to w - 5.
                        BTCancel.WidthRequest = w - 10;
                        BTContinue.IsVisible = false;
                        LBStatus.FormattedText = Settings.SetFormattedText("Status: ", value, Color.Blue, Color.Black);
                        LBStatus.IsVisible = true;
                    }
                    else
                    {
                        if (ScanQRSetting == ReturnStatus.False)
                        {
                            BTScanQR.IsVisible = false;
                        }
                        else
                        {
                            BTScanQR.IsVisible = true;
                        }
                        BTCancel.WidthRequest = (w - 10) / 2.0 - 2.5;
                        BTContinue.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the controls, then the seven-row grid whose indices the setters rely on: 0 menu
        /// bar, 1 scrolling details at star height, 2 tab bar, 3 photo or task panel, 4 Cancel and
        /// Continue, 5 rate buttons, 6 current rating. Handlers are wired once here, and the async
        /// tap methods are started without being awaited.
        /// </summary>
        public SendRequestScreen(int w, int h, HomePage home)
        {
            home.BackgroundColor = CustomLabelColor;
            this.home = home;
            this.w = w;
            this.h = h;
            // SVPictures is a field initializer, so its height can be set before
            // InitializeComponents runs. The integer division matches the photo tile size used by
            // TaskDetails.
            SVPictures.HeightRequest = (w - 30) / 2;
            InitializeComponents();
            // Starts on the task panel; the tab handlers later change content and orientation
            // together.
            SVPictures.Orientation = ScrollOrientation.Vertical;
            SVPictures.Content = SLTechnitian;

            MainLayout = new Grid { RowSpacing = 5, BackgroundColor = Settings.MainColor};
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ALTaskPhotosButtons.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = SVPictures.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ALSubmitButtons.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ALRateEmployee.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = ALRating.HeightRequest });
            MainLayout.Children.Add(MenuBar, 0, 0);
            MainLayout.Children.Add(SVDetails, 0, 1);
            MainLayout.Children.Add(ALTaskPhotosButtons, 0, 2);
            MainLayout.Children.Add(SVPictures, 0, 3);
            MainLayout.Children.Add(ALSubmitButtons, 0, 4);
            MainLayout.Children.Add(ALRateEmployee, 0, 5);
            MainLayout.Children.Add(ALRating, 0, 6);

            // Fonts are applied to the containers once InitializeComponents has filled them.
            // MenuBar is not passed, so LBTop's font family is set directly below.
            Settings.SetFont(ref SLDetails);
            Settings.SetFont(ref SLTechnitian);
            Settings.SetFont(ref ALSubmitButtons);
            Settings.SetFont(ref ALTaskPhotosButtons);
            Settings.SetFont(ref SLTechnitian);
            Settings.SetFont(ref ALRateEmployee);
            Settings.SetFont(ref ALRating);
            LBTop.FontFamily = Settings.EnglishFontFamily;


            // BTScanQR is a label, so it gets a tap recognizer instead of a Clicked handler. The
            // other label and image controls below use the same pattern.
            BTScanQR.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BTScanQRClick();
                })
            });

            BTContinue.Clicked += BTContinue_Clicked;
            BTCancel.Clicked += BTCancel_ClickedAsync;
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ImgBackClick();
                })
            });
            // Each selector's label and icon share one handler, so either can be tapped. The
            // handlers check Operation themselves, so in view mode a tap does nothing or shows a
            // summary.
            LBProperty.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBPropertyClickAsync();
                })
            });
            ImgProperty.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBPropertyClickAsync();
                })
            });
            LBUnitNo.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBUnitNoClickAsync();
                })
            });
            ImgUnitNo.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBUnitNoClickAsync();
                })
            });
            LBProblem.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBProblemClickAsync();
                })
            });
            ImgProblem.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBProblemClickAsync();
                })
            });
            LBAssets.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBAssetsClickAsync();
                })
            });
            ImgAssets.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBAssetsClickAsync();
                })
            });
            LBStatus.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBStatusClickAsync();
                })
            });
            LBAssignedTo.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    LBAssignedToClickAsync();
                })
            });
            BTSubmitTask.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BTSubmitTaskClick();
                })
            });
            BTViewPhotos.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BTViewPhotosClick();
                })
            });
            ImgCall.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ImgCallClick();
                })
            });
            ImgMap.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ImgMapClick();
                })
            });

            BTRateEmployee.Clicked += BTRateEmployee_Clicked;
            BTTaskReopen.Clicked += BTReopenTask_Clicked;

            // The spinner covers the problem label at the same position and size; the network
            // actions turn it on and off.
            AILoading = new ActivityIndicator()
            {
                Color = Color.Blue,
                IsRunning = false,
                WidthRequest = LBProblem.WidthRequest,
                HeightRequest = LBProblem.HeightRequest,
                IsVisible = false
            };
            ALProblem.Children.Add(AILoading, new Point(0, 0));
            // Stops the description editor from keeping focus outside Add mode, so it acts as
            // read-only when viewing.
            EDescription.Focused += EDescription_Focused;
            BTMore.Clicked += BTMore_Clicked;
            BTMaterialRequest.Clicked += BTMaterialRequest_Clicked;
            BTWorkingHours.Clicked += BTWorkingHours_Clicked;
            BTCheckList.Clicked += BTCheckList_Clicked;
            // Indicator mode makes the rating bar display-only.
            RBRating.IsIndicator = true;
        }

        /// <summary>
        /// Creates every control with sizes derived from w. width = w - 20 is the content width
        /// inside the 10-unit padding of SLDetails on each side. The order of the
        /// SLDetails.Children.Add calls is the order on screen. This must run before any property
        /// setter.
        /// </summary>
        void InitializeComponents()
        {
            double fontSize = Settings.FontSize;
            int buttonHeight = 45;
            width = w - 20;
            int topHeight = 23;

            // The menu bar and title are 43 high (23 + 20). The back icon is 10 smaller and sits
            // at (5, 5), which leaves 5 on each side.
            MenuBar = new AbsoluteLayout()
            {
                BackgroundColor = Settings.DarkColor,
                WidthRequest = w,
                HeightRequest = topHeight + 20
            };
            LBTop = new CustomLabel()
            {
                WidthRequest = w,
                HeightRequest = topHeight + 20,
                TextColor = Color.White,
                FontSize = fontSize + 2,
                Text = "Send Request",
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            MenuBar.Children.Add(LBTop, new Point(0, 0));
            ImgBack = new FFImageLoading.Forms.CachedImage()
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Back.png")
            };
            ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));
            // Clears the shared message text when the screen is built.
            Settings.Message = "";

            SLDetails = new StackLayout()
            {
                WidthRequest = w,
                Spacing = 10,
                Padding = new Thickness(10)
            };
            SVDetails = new ScrollView()
            {
                Content = SLDetails,
                BackgroundColor = Settings.MainColor
            };
            LBName = new CustomLabel()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                Text = "",
                TextColor = Color.Black,
                FontSize = fontSize,
                VerticalTextAlignment = TextAlignment.Center
            };
            SLDetails.Children.Add(LBName);

            // Each selector row is an AbsoluteLayout with the label at (0, 0) and a square icon at
            // x = row width - icon width, so the icon sits flush right on top of the label.
            ALProperty = new AbsoluteLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            LBProperty = new CustomLabel()
            {
                WidthRequest = ALProperty.WidthRequest,
                HeightRequest = ALProperty.HeightRequest,
                Text = "",
                TextColor = Color.Black,
                FontSize = fontSize,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALProperty.Children.Add(LBProperty, new Point(0, 0));
            ImgProperty = new FFImageLoading.Forms.CachedImage()
            {
                HeightRequest = ALProperty.HeightRequest,
                WidthRequest = ALProperty.HeightRequest,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
                IsVisible = false
            };
            ALProperty.Children.Add(LBProperty, new Point(0, 0));
            ALProperty.Children.Add(ImgProperty, new Point(ALProperty.WidthRequest - ImgProperty.WidthRequest, 0));
            SLDetails.Children.Add(ALProperty);

            ALUnitNo = new AbsoluteLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            LBUnitNo = new CustomLabel()
            {
                WidthRequest = ALUnitNo.WidthRequest,
                HeightRequest = ALUnitNo.HeightRequest,
                Text = "",
                TextColor = Color.Black,
                FontSize = fontSize,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALUnitNo.Children.Add(LBUnitNo, new Point(0, 0));
            ImgUnitNo = new FFImageLoading.Forms.CachedImage()
            {
                HeightRequest = ALUnitNo.HeightRequest,
                WidthRequest = ALUnitNo.HeightRequest,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
                IsVisible = false
            };
            ALUnitNo.Children.Add(ImgUnitNo, new Point(ALUnitNo.WidthRequest - ImgUnitNo.WidthRequest, 0));
            SLDetails.Children.Add(ALUnitNo);

            // The unit status sits under the unit selector and starts hidden. Request, ResetScreen
            // and the selection handler decide when it shows.
            LBUnitStatus = new CustomLabel()
            {
                WidthRequest = ALUnitNo.WidthRequest,
                HeightRequest = ALUnitNo.HeightRequest,
                Text = "",
                TextColor = Color.Black,
                FontSize = fontSize,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            SLDetails.Children.Add(LBUnitStatus);

            // The problem row also receives AILoading in the constructor.
            ALProblem = new AbsoluteLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            LBProblem = new CustomLabel()
            {
                WidthRequest = ALProblem.WidthRequest,
                HeightRequest = ALProblem.HeightRequest,
                Text = "Select Maintenance Request",
                TextColor = Color.Black,
                FontSize = fontSize,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALProblem.Children.Add(LBProblem, new Point(0, 0));
            ImgProblem = new FFImageLoading.Forms.CachedImage()
            {
                HeightRequest = ALProblem.HeightRequest,
                WidthRequest = ALProblem.HeightRequest,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
                IsVisible = false
            };
            ALProblem.Children.Add(ImgProblem, new Point(ALProblem.WidthRequest - ImgProblem.WidthRequest, 0));
            SLDetails.Children.Add(ALProblem);

            ALAssets = new AbsoluteLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            LBAssets = new CustomLabel()
            {
                WidthRequest = ALAssets.WidthRequest,
                HeightRequest = ALAssets.HeightRequest,
                Text = "Select Assets",
                TextColor = Color.Black,
                FontSize = fontSize,
                BackgroundColor = Settings.LightGreyColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            ALAssets.Children.Add(LBAssets, new Point(0, 0));
            // This icon starts visible, unlike the other three, but Operation sets all four icons
            // together.
            ImgAssets = new FFImageLoading.Forms.CachedImage()
            {
                HeightRequest = ALAssets.HeightRequest,
                WidthRequest = ALAssets.HeightRequest,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
                IsVisible = true
            };
            ALAssets.Children.Add(ImgAssets, new Point(ALAssets.WidthRequest - ImgAssets.WidthRequest, 0));
            SLDetails.Children.Add(ALAssets);

            LBDescription = new CustomLabel()
            {
                WidthRequest = width,
                Text = "Description:",
                TextColor = Color.Blue,
                FontSize = fontSize + 1,
                VerticalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            SLDetails.Children.Add(LBDescription);
            LBAvailabilityNote = new CustomLabel()
            {
                WidthRequest = width,
                Text = "Availability Note:",
                TextColor = Color.Blue,
                FontSize = fontSize + 1,
                VerticalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            SLDetails.Children.Add(LBAvailabilityNote);
            LBAvailableFrom = new CustomLabel()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                Text = "",
                TextColor = Settings.UnFocusColor,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            SLDetails.Children.Add(LBAvailableFrom);
            LBAvailabileTo = new CustomLabel()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                Text = "",
                TextColor = Settings.UnFocusColor,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            SLDetails.Children.Add(LBAvailabileTo);
            LBSupervisorRemarks = new CustomLabel()
            {
                WidthRequest = width,
                Text = "",
                TextColor = Settings.UnFocusColor,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            SLDetails.Children.Add(LBSupervisorRemarks);
            EDescription = new Editor()
            {
                WidthRequest = width,
                HeightRequest = Settings.ButtonHeight,
                TextColor = CustomLabelColor,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                Text = "",
                HorizontalOptions = LayoutOptions.Center
            };
            SLDetails.Children.Add(EDescription);
            LBAvailabilityNoteText = new CustomLabel()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight,
                Text = "Availability Note:",
                TextColor = Color.Blue,
                FontSize = fontSize + 1,
                VerticalTextAlignment = TextAlignment.Start,
                IsVisible = false
            };
            SLDetails.Children.Add(LBAvailabilityNoteText);
            EAvailabilityNote = new Editor()
            {
                WidthRequest = width,
                HeightRequest = Settings.ButtonHeight,
                TextColor = CustomLabelColor,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                Text = "",
                IsVisible = false
            };
            SLDetails.Children.Add(EAvailabilityNote);

            // A horizontal row: caption, date, from time, "To", to time. BTContinue_Clicked reads
            // it only while it is visible and rejects a to-time that is not later than the
            // from-time.
            SLAvailabilityPiker = new StackLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.ButtonHeight,
                BackgroundColor = Color.Transparent,
                Spacing = 5,
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center
            };
            LBAvailabilityPiker = new CustomLabel()
            {
                HeightRequest = Settings.ButtonHeight,
                Text = "Availability:",
                TextColor = Color.Blue,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            SLAvailabilityPiker.Children.Add(LBAvailabilityPiker);
            // The date format matches the one used to build AvailableFrom and AvailableTo and the
            // one PrepareForEdit parses.
            DPAvailability = new CustomDatePicker()
            {
                TextColor = Color.Black,
                HeightRequest = Settings.ButtonHeight,
                Format = "d-MMM-yyyy"
            };
            SLAvailabilityPiker.Children.Add(DPAvailability);
            TPAvailableFrom = new TimePicker()
            {
                TextColor = Color.Black,
                HeightRequest = Settings.ButtonHeight,
                Format = "HH:mm"
            };
            SLAvailabilityPiker.Children.Add(TPAvailableFrom);
            LBAvailableTo = new CustomLabel()
            {
                HeightRequest = Settings.ButtonHeight,
                Text = "To",
                TextColor = Color.Blue,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            SLAvailabilityPiker.Children.Add(LBAvailableTo);
            TPAvailableTo = new TimePicker()
            {
                TextColor = Color.Black,
                HeightRequest = Settings.ButtonHeight,
                Format = "HH:mm",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            SLAvailabilityPiker.Children.Add(TPAvailableTo);
            SLDetails.Children.Add(SLAvailabilityPiker);

            // The helper row: call, More, checklist, materials, working hours, map. Which of them
            // appear is decided by Operation, TaskDetails and CurrentType.
            SLHelpButtons = new StackLayout()
            {
                WidthRequest = width,
                HeightRequest = Settings.ButtonHeight,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.Center
            };
            ImgCall = new FFImageLoading.Forms.CachedImage()
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.Call.png"),
                WidthRequest = Settings.ButtonHeight,
                HeightRequest = Settings.ButtonHeight,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            SLHelpButtons.Children.Add(ImgCall);
            BTMore = new Button()
            {
                HeightRequest = Settings.ButtonHeight,
                BackgroundColor = Settings.AppColor,
                TextColor = Color.White,
                Text = "More",
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            SLHelpButtons.Children.Add(BTMore);
            BTCheckList = new Button()
            {
                HeightRequest = Settings.ButtonHeight,
                BackgroundColor = Settings.AppColor,
                TextColor = Color.White,
                Text = "C.L",
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            SLHelpButtons.Children.Add(BTCheckList);
            BTMaterialRequest = new Button()
            {
                HeightRequest = Settings.ButtonHeight,
                BackgroundColor = Settings.AppColor,
                TextColor = Color.White,
                Text = "Materials",
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            SLHelpButtons.Children.Add(BTMaterialRequest);
            BTWorkingHours = new Button()
            {
                HeightRequest = Settings.ButtonHeight,
                BackgroundColor = Settings.AppColor,
                TextColor = Color.White,
                Text = "W.H",
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            SLHelpButtons.Children.Add(BTWorkingHours);
            ImgMap = new FFImageLoading.Forms.CachedImage()
            {
                Aspect = Aspect.Fill,
                Source = ImageSource.FromResource("norroRex.Images.map.png"),
                WidthRequest = Settings.ButtonHeight,
                HeightRequest = Settings.ButtonHeight,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            SLHelpButtons.Children.Add(ImgMap);
            SLDetails.Children.Add(SLHelpButtons);

            // Two tabs, each (width + 10) / 2 wide. For w = 360 that is 175, so they sit at x = 5
            // and x = 180 and end at 355. The task-details tab starts highlighted.
            ALTaskPhotosButtons = new AbsoluteLayout()
            {
                WidthRequest = w,
                HeightRequest = Settings.CustomLabelheight + 10
            };
            BTSubmitTask = new CustomLabel()
            {
                WidthRequest = (width + 10) / 2.0,
                HeightRequest = Settings.CustomLabelheight + 10,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Text = "Task details",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            ALTaskPhotosButtons.Children.Add(BTSubmitTask, new Point(5, 0));
            BTViewPhotos = new CustomLabel()
            {
                WidthRequest = (width + 10) / 2.0,
                HeightRequest = Settings.CustomLabelheight + 10,
                TextColor = Settings.UnFocusColor,
                BackgroundColor = Color.White,
                FontSize = fontSize,
                Text = "View Photos",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            // BTViewPhotos is placed using its own width, which equals BTSubmitTask's width.
            ALTaskPhotosButtons.Children.Add(BTViewPhotos, new Point(5 + BTViewPhotos.WidthRequest, 0));

            // The photo strip scrolls horizontally and has the same height as SVPictures.
            SLPhotos = new StackLayout()
            {
                HeightRequest = (w - 30) / 2,
                BackgroundColor = MainColor,
                Padding = new Thickness(10),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };
            SLTechnitian = new StackLayout()
            {
                WidthRequest = w,
                Spacing = 10,
                Padding = new Thickness(10)
            };
            // The staff task panel: scan button, asset line, assignee, status selector and remarks
            // editor. BTContinue_Clicked reads its labels back through their FormattedText spans.
            BTScanQR = new CustomLabel()
            {
                WidthRequest = width / 2.0 - 2.5,
                HeightRequest = buttonHeight - 5,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Scan Asset QR Code",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            SLTechnitian.Children.Add(BTScanQR);
            LBAsset = new CustomLabel()
            {
                WidthRequest = width,
                Text = "Asset No: ",
                TextColor = Color.Blue,
                FontSize = fontSize + 1,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            SLTechnitian.Children.Add(LBAsset);
            LBAssignedTo = new CustomLabel()
            {
                WidthRequest = width,
                Text = "",
                TextColor = Color.Blue,
                FontSize = fontSize + 1,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            SLTechnitian.Children.Add(LBAssignedTo);
            LBStatus = new CustomLabel()
            {
                WidthRequest = width,
                HeightRequest = Settings.CustomLabelheight + 5,
                Text = "Select Status",
                TextColor = Color.Black,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            SLTechnitian.Children.Add(LBStatus);
            LBRemarks = new CustomLabel()
            {
                WidthRequest = width,
                Text = "Your Remarks:",
                TextColor = Color.Blue,
                FontSize = fontSize + 1,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            SLTechnitian.Children.Add(LBRemarks);
            ERemarks = new Editor()
            {
                WidthRequest = width,
                HeightRequest = 3 * Settings.CustomLabelheight,
                TextColor = CustomLabelColor,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                Text = "",
                HorizontalOptions = LayoutOptions.Center
            };
            SLTechnitian.Children.Add(ERemarks);

            // Cancel sits at x = 5 and Continue follows after a 5-unit gap. For w = 360 each is
            // 172.5 wide, so Continue spans 182.5 to 355.
            ALSubmitButtons = new AbsoluteLayout()
            {
                WidthRequest = w,
                HeightRequest = buttonHeight
            };
            BTCancel = new Button()
            {
                WidthRequest = (width + 10) / 2.0 - 2.5,
                HeightRequest = buttonHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.DarkColor,
                FontSize = fontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Cancel",
                FontAttributes = FontAttributes.Bold
            };
            ALSubmitButtons.Children.Add(BTCancel, new Point(5, 0));
            BTContinue = new Button()
            {
                WidthRequest = (width + 10) / 2.0 - 2.5,
                HeightRequest = buttonHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Save",
                FontAttributes = FontAttributes.Bold
            };
            ALSubmitButtons.Children.Add(BTContinue, new Point(5 + BTCancel.WidthRequest + 5, 0));

            // The rate and reopen buttons are each (w - 15) / 2 wide in integer division. Reopen
            // starts hidden, and TaskReopenSetting decides the layout.
            ALRateEmployee = new AbsoluteLayout()
            {
                WidthRequest = w,
                HeightRequest = buttonHeight
            };
            BTRateEmployee = new Button()
            {
                WidthRequest = (w - 15) / 2,
                HeightRequest = buttonHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Rate Technician",
                FontAttributes = FontAttributes.Bold
            };
            ALRateEmployee.Children.Add(BTRateEmployee, new Point(5, 0));
            BTTaskReopen = new Button()
            {
                WidthRequest = (w - 15) / 2,
                HeightRequest = buttonHeight,
                TextColor = Color.White,
                BackgroundColor = Settings.AppColor,
                FontSize = fontSize,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Job not done?",
                FontAttributes = FontAttributes.Bold,
                IsVisible = false
            };
            ALRateEmployee.Children.Add(BTTaskReopen, new Point(5 + BTTaskReopen.WidthRequest + 5, 0));

            // The rating card: a 60-wide caption at x = 5, the rating bar across the rest of the
            // row (width - 65), and a three-line review below at y = buttonHeight + 10.
            ALCurrentRating = new AbsoluteLayout()
            {
                WidthRequest = w - 20,
                HeightRequest = buttonHeight + Settings.CustomLabelheight * 3 + 10
            };
            LBRating = new CustomLabel()
            {
                WidthRequest = 60,
                HeightRequest = buttonHeight,
                TextColor = Color.Blue,
                FontSize = fontSize + 1,
                FontAttributes = FontAttributes.Bold,
                Text = "Rating: ",
                VerticalTextAlignment = TextAlignment.Center
            };
            ALCurrentRating.Children.Add(LBRating, new Point(5, 0));
            RBRating = new RatingBar(width - 5 - 60, buttonHeight);
            ALCurrentRating.Children.Add(RBRating.ALRating, new Point(5 + LBRating.WidthRequest, 0));
            LBReview = new CustomLabel()
            {
                WidthRequest = width + 10,
                HeightRequest = Settings.CustomLabelheight * 3,
                TextColor = CustomLabelColor,
                FontSize = fontSize,
                Text = "Review:"
            };
            ALCurrentRating.Children.Add(LBReview, new Point(5, buttonHeight + 10));
            // The frame is w - 10 wide at (5, 2) inside ALRating, which is 4 taller than the
            // frame, leaving 2 above and 2 below. ALRating's height sizes grid row 6.
            FCurrentRating = new Frame()
            {
                Padding = new Thickness(0, 0, 0, 0),
                WidthRequest = w - 10,
                HeightRequest = ALCurrentRating.HeightRequest + 5,
                OutlineColor = Color.Blue,
                HasShadow = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = ALCurrentRating
            };
            ALRating = new AbsoluteLayout()
            {
                WidthRequest = w,
                HeightRequest = FCurrentRating.HeightRequest + 4
            };
            ALRating.Children.Add(FCurrentRating, new Point(5, 2));
        }

        /// <summary>
        /// Hands the current Request to the shared working-hours screen and switches to it only if
        /// that screen's loader returns true; the spinner runs in the meantime. The checklist and
        /// materials handlers below follow the same pattern. None of the three checks IsReady.
        /// </summary>
        private async void BTWorkingHours_Clicked(object sender, EventArgs e)
        {
            AILoading.IsRunning = AILoading.IsVisible = true;
            Settings.workingHoursScreen.Request = this.Request;
            if (await Settings.workingHoursScreen.LoadWorkingHourss())
            {
                Settings.homePage.Content = Settings.workingHoursScreen.MainLayout;
            }
            AILoading.IsRunning = AILoading.IsVisible = false;
        }
        private async void BTCheckList_Clicked(object sender, EventArgs e)
        {
            AILoading.IsRunning = AILoading.IsVisible = true;
            Settings.checkListScreen.Request = this.Request;
            if (await Settings.checkListScreen.LoadCheckList())
            {
                Settings.homePage.Content = Settings.checkListScreen.MainLayout;
            }
            AILoading.IsRunning = AILoading.IsVisible = false;
        }

        private async void BTMaterialRequest_Clicked(object sender, EventArgs e)
        {
            AILoading.IsRunning = AILoading.IsVisible = true;
            Settings.materialScreen.Request = this.Request;
            if (await Settings.materialScreen.LoadMaterials())
            {
                Settings.homePage.Content = Settings.materialScreen.MainLayout;
            }
            AILoading.IsRunning = AILoading.IsVisible = false;
        }

        /// <summary>
        /// Posts the task record id to GetMoreDetails and shows the returned text in an alert. As
        /// in every call in this class, the JSON travels in a form field named Content, and a reply
        /// of "false" after Settings.GetJson means failure. Any exception, including a non-success
        /// status raised by EnsureSuccessStatusCode, becomes the connection message.
        /// </summary>
        async void BTMore_Clicked(object sender, EventArgs e)
        {
            if (IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = AILoading.IsVisible = true;
                try
                {
                    GetMoreDetails getMoreDetails = new GetMoreDetails()
                    {
                        AppKey = Settings.AppKey,
                        CompanyId = Settings.cash.user.CompanyId,
                        TaskRecordId = this.Request.TaskRecordId,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName
                    };

                    var json = JsonConvert.SerializeObject(getMoreDetails);
                    var httpContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("Content", json)
                    });

                    // The URL is WebServiceUrl followed by the action name. The response body goes
                    // through Settings.GetJson before the "false" test.
                    HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/GetMoreDetails"), httpContent);
                    response.EnsureSuccessStatusCode();
                    string result = Settings.GetJson(await response.Content.ReadAsStringAsync());
                    if (result != "false")
                    {
                        home.DisplayAlert("Potential", result, "Ok");
                    }
                    else
                    {
                        Settings.Message = "An error occurred please try again later";
                    }
                }
                catch
                {
                    Settings.Message = "Please check your internet connection.";
                }
                IsReady = true;
                AILoading.IsRunning = AILoading.IsVisible = false;
            }
        }

        /// <summary>
        /// Loads the engineer list on first use, then moves the request's current technicians to
        /// the front before opening the multi-select popup. listSI is the same list object as
        /// Settings.EngineerList, so the reordering also changes the shared list. The selected
        /// items are set after the popup is pushed, and the Disappearing handler copies the result
        /// back.
        /// </summary>
        async Task LBAssignedToClickAsync()
        {
            IsReady = false;
            AILoading.IsRunning = true;
            if (Settings.EngineerList == null)
            {
                await Settings.LoadEngineerList();
            }
            AILoading.IsRunning = false;
            IsReady = true;
            TechniciansPopup TechniciansPopup = new TechniciansPopup(w, h, home)
            {
                Tag = "AssignedTo"
            };
            List<RequestTechnician> listSI = Settings.EngineerList;
            // For each assigned technician, a matching engineer entry is replaced by the request's
            // own technician object at index 0. Inserting at 0 shifts the match to j + 1, which is
            // then removed.
            for (int i = 0; i < request.Technicians.Count; i++)
            {
                listSI[i].Status = "";
                string id = request.Technicians[i].Id;
                for (int j = 0; j < listSI.Count; j++)
                {
                    if (id == listSI[j].Id)
                    {
                        listSI.Insert(0, request.Technicians[i]);
                        listSI.RemoveAt(j + 1);
                    }
                }
            }
            TechniciansPopup.SelectionList = listSI;
            await home.Navigation.PushPopupAsync(TechniciansPopup);
            TechniciansPopup.SelectedItems = request.Technicians;
            TechniciansPopup.Disappearing += TechniciansPopup_Disappearing;
        }

        /// <summary>
        /// Ignored when the task is Completed or Cancelled. An empty or null selection keeps the
        /// previous assignment. Otherwise request.Technicians is replaced and the label shows the
        /// names, each followed by ";", so two technicians A and B give "A;B;".
        /// </summary>
        void TechniciansPopup_Disappearing(object sender, EventArgs e)
        {
            if (CurrentType != "Completed" && CurrentType != "Cancelled")
            {
                TechniciansPopup TechniciansPopup = (TechniciansPopup)sender;
                if (TechniciansPopup.SelectedItems != null && TechniciansPopup.SelectedItems.Count != 0)
                {
                    string assignedTo = "";
                    request.Technicians = new List<RequestTechnician>();
                    for (int i = 0; i < TechniciansPopup.SelectedItems.Count; i++)
                    {
                        request.Technicians.Add(TechniciansPopup.SelectedItems[i]);
                        assignedTo += request.Technicians[i].Name + ";";
                    }
                    if (assignedTo != "")
                    {
                        LBAssignedTo.FormattedText = Settings.SetFormattedText("Assigned To: ", assignedTo, Color.Blue, Color.Black);
                    }
                }
            }
        }

        void LBDescriptionClick()
        {

        }

        /// <summary>
        /// Opens a tel: URI for the task's mobile number. Any failure is swallowed, so a tap never
        /// throws.
        /// </summary>
        void ImgCallClick()
        {
            try
            {
                Device.OpenUri(new Uri("tel:" + TaskDetails.Mobile));
            }
            catch { }
        }

        void RBRating_Unfocused(object sender, FocusEventArgs e)
        {
            RBRating.Rate = float.Parse("0" + TaskDetails.CustomerRating);
        }

        /// <summary>
        /// Both buttons open the same rating screen. ReopenTask tells them apart and is set before
        /// Request is handed over.
        /// </summary>
        void BTRateEmployee_Clicked(object sender, EventArgs e)
        {
            Settings.rateEmployeeScreen.ReopenTask = false;
            Settings.rateEmployeeScreen.Request = this.Request;
            home.Content = Settings.rateEmployeeScreen.MainLayout;
        }

        void BTReopenTask_Clicked(object sender, EventArgs e)
        {
            Settings.rateEmployeeScreen.ReopenTask = true;
            Settings.rateEmployeeScreen.Request = this.Request;
            home.Content = Settings.rateEmployeeScreen.MainLayout;
        }

        /// <summary>
        /// Only for Employee users: builds a directions query from a fixed start text to the
        /// request's latitude and longitude and opens it in the maps site. The one-argument
        /// OnPlatform call passes its action as the iOS parameter, so the space in the start text
        /// is replaced with "+" only on iOS.
        /// </summary>
        void ImgMapClick()
        {
            if (Settings.cash.user.UserType == "Employee")
            {
                string location = "saddr=Your location&daddr=" + Request.Latitude + "," + request.Longitude;
                Device.OnPlatform(() =>
                {
                    location = location.Replace("Your ", "Your+");
                });

                string url = "";
                Device.OnPlatform(
                    iOS: () =>
                    {
                        url = $"http://maps.google.com/maps?{location}";
                    },
                    Android: () =>
                    {
                        url = $"http://maps.google.com/maps?{location}";
                    });

                try
                {
                    Device.OpenUri(new Uri(url));
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Tab handler that highlights the photos tab and puts SLPhotos into SVPictures
        /// horizontally. BTSubmitTaskClick below mirrors it for the task panel; the two share
        /// SVPictures, so only one panel shows at a time.
        /// </summary>
        void BTViewPhotosClick()
        {
            BTViewPhotos.TextColor = Color.White;
            BTViewPhotos.BackgroundColor = Settings.AppColor;
            BTSubmitTask.TextColor = Settings.UnFocusColor;
            BTSubmitTask.BackgroundColor = Color.White;
            SVPictures.Orientation = ScrollOrientation.Horizontal;
            SVPictures.Content = SLPhotos;
        }

        void BTSubmitTaskClick()
        {
            BTSubmitTask.TextColor = Color.White;
            BTSubmitTask.BackgroundColor = Settings.AppColor;
            BTViewPhotos.TextColor = Settings.UnFocusColor;
            BTViewPhotos.BackgroundColor = Color.White;
            SVPictures.Orientation = ScrollOrientation.Vertical;
            SVPictures.Content = SLTechnitian;
        }

        /// <summary>
        /// Scans a QR code, posts its text as the asset number to GetAsset, and shows the returned
        /// number and name in LBAsset. A cancelled scan returns null and does nothing. IsReady is
        /// tested only after the scan, so a scan that finishes while another request is running is
        /// dropped.
        /// </summary>
        async void BTScanQRClick()
        {
            var scanner = new ZXing.Mobile.MobileBarcodeScanner();

            var result = await scanner.Scan();
            if (result != null && IsReady)
            {
                IsReady = false;
                AILoading.IsRunning = true;
                try
                {
                    string assetNo = result.Text;
                    GetAsset getAsset = new GetAsset()
                    {
                        AppKey = Settings.AppKey,
                        CompanyId = Settings.cash.user.CompanyId,
                        AssetNo = assetNo,
                        BaseDBName = Settings.cash.BaseDBName,
                        DBName = Settings.cash.DBName
                    };

                    var json = JsonConvert.SerializeObject(getAsset);
                    var httpContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("Content", json)
                    });

                    HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/GetAsset"), httpContent);
                    response.EnsureSuccessStatusCode();
                    string reply = Settings.GetJson(await response.Content.ReadAsStringAsync());
                    if (reply != "false")
                    {
                        Asset asset = JsonConvert.DeserializeObject<Asset>(reply);

                        // Builds the same four-span order as the Request setter (caption, number,
                        // caption, name), because BTContinue_Clicked reads spans 1 and 3.
                        FormattedString fs = new FormattedString();
                        Span sp1 = new Span()
                        {
                            FontSize = Settings.FontSize + 1,
                            FontFamily = Settings.EnglishFontFamily,
                            FontAttributes = FontAttributes.Bold,
                            ForegroundColor = Color.Blue,
                            Text = "Asset No: "
                        };
                        Span sp2 = new Span()
                        {
                            FontSize = Settings.FontSize,
                            FontFamily = Settings.EnglishFontFamily,
                            FontAttributes = FontAttributes.Bold,
                            ForegroundColor = Color.Black,
                            Text = asset.AssetNo
                        };
                        fs.Spans.Add(sp1);
                        fs.Spans.Add(sp2);

                        FormattedString fsName = new FormattedString();
                        Span sp1Name = new Span()
                        {
                            FontSize = Settings.FontSize + 1,
                            FontFamily = Settings.EnglishFontFamily,
                            FontAttributes = FontAttributes.Bold,
                            ForegroundColor = Color.Blue,
                            Text = "  Asset Name: "
                        };
                        Span sp2Name = new Span()
                        {
                            FontSize = Settings.FontSize,
                            FontFamily = Settings.EnglishFontFamily,
                            FontAttributes = FontAttributes.Bold,
                            ForegroundColor = Color.Black,
                            Text = asset.AssetName
                        };
                        fs.Spans.Add(sp1Name);
                        fs.Spans.Add(sp2Name);
                        LBAsset.FormattedText = fs;
                        if (LBAsset.FormattedText.Spans[0].Text.Length > 0)
                        {
                            LBAsset.IsVisible = true;
                        }
                    }
                    else
                    {
                        Settings.Message = "Asset is not found";
                    }
                }
                catch
                {
                    Settings.Message = "Please check your internet connection.";
                }
                IsReady = true;
                AILoading.IsRunning = false;
            }
        }

        /// <summary>
        /// Builds the status choices from MaintenanceStatusList. InProcess tasks leave out the
        /// entry whose Index is "1". Completed and Cancelled tasks get no popup, and nothing
        /// happens at all in Add mode.
        /// </summary>
        async Task LBStatusClickAsync()
        {
            if (Operation != "Add")
            {
                SelectionPopup statusPopup = new SelectionPopup(w, h, home)
                {
                    Tag = "Status"
                };
                List<string> list = new List<string>();
                for (int i = 0; i < Settings.AppData.MaintenanceStatusList.Length; i++)
                {
                    list.Add(Settings.AppData.MaintenanceStatusList[i].Description);
                }
                if (CurrentType == "InProcess")
                {
                    list.Clear();
                    for (int i = 0; i < Settings.AppData.MaintenanceStatusList.Length; i++)
                    {
                        if (Settings.AppData.MaintenanceStatusList[i].Index != "1")
                        {
                            list.Add(Settings.AppData.MaintenanceStatusList[i].Description);
                        }
                    }
                }
                if (CurrentType != "Completed" && CurrentType != "Cancelled")
                {
                    if (CurrentType == "Pending")
                    {
                        bool reAssignedSetting = true;
                        // Only the Value of the first settings entry is consulted. A missing or
                        // empty settings list keeps the full list. When the entry applies, the
                        // list is rebuilt from all statuses without the entry whose Index is "3".
                        if (Settings.settingData != null && Settings.settingData.SettingList != null && Settings.settingData.SettingList.Length != 0)
                        {
                            if (Settings.settingData.SettingList[0].Value == "1")
                            {
                                reAssignedSetting = false;
                            }
                        }
                        if (!reAssignedSetting)
                        {
                            list.Clear();
                            for (int i = 0; i < Settings.AppData.MaintenanceStatusList.Length; i++)
                            {
                                if (Settings.AppData.MaintenanceStatusList[i].Index != "3")
                                {
                                    list.Add(Settings.AppData.MaintenanceStatusList[i].Description);
                                }
                            }
                        }
                    }
                    statusPopup.SelectionList = list.ToArray();
                    await home.Navigation.PushPopupAsync(statusPopup);
                    statusPopup.Disappearing += SelectionPopup_DisappearingAsync;
                }
            }
        }

        /// <summary>
        /// Drops focus right away outside Add mode.
        /// </summary>
        void EDescription_Focused(object sender, FocusEventArgs e)
        {
            if (Operation != "Add")
                ((Editor)sender).Unfocus();
        }

        /// <summary>
        /// The shared Disappearing handler for single-choice popups, routed by Tag. An empty
        /// SelectedItem means nothing was picked, and nothing changes. SelectedIndex indexes the
        /// list the popup was filled from, so the property and unit lists must keep the order they
        /// had when the popup was built.
        /// </summary>
        async void SelectionPopup_DisappearingAsync(object sender, EventArgs e)
        {
            SelectionPopup SelectionPopup = (SelectionPopup)sender;
            if (SelectionPopup.SelectedItem != "")
            {
                switch (SelectionPopup.Tag)
                {
                    case "Property":
                        LBProperty.FormattedText = Settings.SetFormattedText("Property: ", SelectionPopup.SelectedItem, Color.Blue, Color.Black);
                        int propertyIndex = SelectionPopup.SelectedIndex;
                        SelectedProperty = Settings.CustomerData.CustomerPropertyList[propertyIndex];
                        // A property with exactly one unit selects that unit at once; otherwise
                        // the unit label returns to its placeholder. In both cases the chosen
                        // assets are cleared, because assets are filtered by unit.
                        if (Settings.CustomerData.CustomerPropertyList[propertyIndex].CustomerUnitList.Count == 1)
                        {
                            LBUnitNo.FormattedText = Settings.SetFormattedText("UnitNo: ", SelectedProperty.CustomerUnitList[0].UnitNo, Color.Blue, Color.Black);
                            SelectedUnit = SelectedProperty.CustomerUnitList[0];
                            // Same precedence as in the Request setter: the status is hidden only
                            // for a customer whose Exp4 is "1" or "0".
                            if (Settings.cash.user.UserType != "Customer" || Settings.cash.user.Exp4 != "1" && Settings.cash.user.Exp4 != "0")
                            {
                                if (!string.IsNullOrEmpty(Settings.CustomerData.CustomerPropertyList[propertyIndex].CustomerUnitList[0].UnitStatus))
                                {
                                    LBUnitStatus.FormattedText = Settings.SetFormattedText("Unit Status: ", Settings.CustomerData.CustomerPropertyList[propertyIndex].CustomerUnitList[0].UnitStatus, Color.Blue, Color.Black);
                                    LBUnitStatus.IsVisible = true;
                                }
                                else
                                {
                                    LBUnitStatus.IsVisible = false;
                                }
                            }
                            else
                            {
                                LBUnitStatus.IsVisible = false;
                            }
                        }
                        else
                        {
                            LBUnitNo.TextColor = Color.Black;
                            LBUnitNo.Text = "Select Unit No";
                            LBUnitStatus.IsVisible = false;
                        }
                        LBAssets.Text = "Select Assets";
                        SelectedAssets = new List<SelectionItem>();
                        break;
                    case "UnitNo":
                        LBUnitNo.FormattedText = Settings.SetFormattedText("UnitNo: ", SelectionPopup.SelectedItem, Color.Blue, Color.Black);
                        SelectedUnit = SelectedProperty.CustomerUnitList[SelectionPopup.SelectedIndex];
                        if (Settings.cash.user.UserType != "Customer" || Settings.cash.user.Exp4 != "1" && Settings.cash.user.Exp4 != "0")
                        {
                            if (!string.IsNullOrEmpty(SelectedUnit.UnitStatus))
                            {
                                LBUnitStatus.FormattedText = Settings.SetFormattedText("Unit Status: ", SelectedUnit.UnitStatus, Color.Blue, Color.Black);
                                LBUnitStatus.IsVisible = true;
                            }
                            else
                            {
                                LBUnitStatus.IsVisible = false;
                            }
                        }
                        else
                        {
                            LBUnitStatus.IsVisible = false;
                        }
                        LBAssets.Text = "Select Assets";
                        SelectedAssets = new List<SelectionItem>();
                        break;
                    case "Problem":
                        LBProblem.FormattedText = Settings.SetFormattedText("Maintenance Request: ", SelectionPopup.SelectedItem, Color.Blue, Color.Black);
                        break;
                    case "Status":
                        LBStatus.FormattedText = Settings.SetFormattedText("Status: ", SelectionPopup.SelectedItem, Color.Blue, Color.Black);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the property list only in Add mode and only when there is more than one property;
        /// with a single property, ResetScreen has already chosen it. Null names become empty
        /// entries, so the indices still line up with CustomerPropertyList.
        /// </summary>
        async Task LBPropertyClickAsync()
        {
            if (Operation == "Add" && Settings.CustomerData.CustomerPropertyList.Count > 1)
            {
                SelectionPopup SelectionPopup = new SelectionPopup(w, h, home)
                {
                    Tag = "Property"
                };

                string[] items = new string[Settings.CustomerData.CustomerPropertyList.Count];
                for (int i = 0; i < items.Length; i++)
                {
                    items[i] = Settings.CustomerData.CustomerPropertyList[i].PropertyName != null ? Settings.CustomerData.CustomerPropertyList[i].PropertyName : "";
                }
                SelectionPopup.SelectionList = items;
                await home.Navigation.PushPopupAsync(SelectionPopup);
                SelectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
            }
        }

        /// <summary>
        /// Works like the property picker for the selected property's units. With exactly one unit
        /// nothing opens. With no property chosen, a message asks for one first.
        /// </summary>
        async Task LBUnitNoClickAsync()
        {
            if (Operation == "Add" && SelectedProperty != null && SelectedProperty.CustomerUnitList.Count > 1)
            {
                SelectionPopup SelectionPopup = new SelectionPopup(w, h, home)
                {
                    Tag = "UnitNo"
                };
                string[] items = new string[SelectedProperty.CustomerUnitList.Count];
                for (int i = 0; i < items.Length; i++)
                {
                    items[i] = SelectedProperty.CustomerUnitList[i].UnitNo != null ? SelectedProperty.CustomerUnitList[i].UnitNo : "";
                }
                SelectionPopup.SelectionList = items;
                await home.Navigation.PushPopupAsync(SelectionPopup);
                SelectionPopup.Disappearing += SelectionPopup_DisappearingAsync;
            }
            else if (Operation == "Add" && SelectedProperty == null)
            {
                Settings.Message = "Please select property before Unit No";
            }
        }

        /// <summary>
        /// Chooses between the single-choice and multi-choice problem pickers. Only a customer
        /// whose Exp4 is "1" consults the MultipleTask setting; every other user is treated as
        /// True. False, Exception or an edit (title "Edit Request") gets the single-choice
        /// SelectionPopup. Otherwise the multi-select ProblemsPopup opens.
        /// </summary>
        async Task LBProblemClickAsync()
        {
            if (Operation == "Add")
            {
                ReturnStatus returnStatus;
                if (Settings.cash.user.UserType == "Customer" && Settings.cash.user.Exp4 == "1")
                {
                    returnStatus = await Settings.CheckSettingAsync("MultipleTask");
                }
                else
                {
                    returnStatus = ReturnStatus.True;
                }
                if (returnStatus == ReturnStatus.False || returnStatus == ReturnStatus.Exception || LBTop.Text == "Edit Request")
                {
                    SelectionPopup ProblemsPopup = new SelectionPopup(w, h, home)
                    {
                        Tag = "Problem"
                    };
                    string[] items = new string[Settings.AppData.ProblemList.Length];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = Settings.AppData.ProblemList[i].ProblemName != null ? Settings.AppData.ProblemList[i].ProblemName : "";
                    }
                    ProblemsPopup.SelectionList = items;
                    await home.Navigation.PushPopupAsync(ProblemsPopup);
                    ProblemsPopup.Disappearing += SelectionPopup_DisappearingAsync;
                }
                else
                {
                    ProblemsPopup ProblemsPopup = new ProblemsPopup(w, h, home)
                    {
                        Tag = "MultiTaskProblem"
                    };
                    List<SelectionItem> listSI = new List<SelectionItem>();
                    for (int i = 0; i < Settings.AppData.ProblemList.Length; i++)
                    {
                        listSI.Add(new SelectionItem()
                        {
                            Name = Settings.AppData.ProblemList[i].ProblemName,
                            Status = ""
                        });
                    }
                    // Earlier picks move to the front, as in the technician picker. Matching is by
                    // Name because these items carry no Id.
                    for (int i = 0; i < SelectedProblems.Count; i++)
                    {
                        listSI[i].Status = "";
                        string id = SelectedProblems[i].Name;
                        for (int j = 0; j < listSI.Count; j++)
                        {
                            if (id == listSI[j].Name)
                            {
                                listSI.Insert(0, SelectedProblems[i]);
                                listSI.RemoveAt(j + 1);
                            }
                        }
                    }
                    ProblemsPopup.SelectionList = listSI;
                    await home.Navigation.PushPopupAsync(ProblemsPopup);
                    ProblemsPopup.SelectedItems = SelectedProblems;
                    ProblemsPopup.Disappearing += ProblemsPopup_Disappearing;
                }
            }
        }

        /// <summary>
        /// In Add mode, with an asset list loaded and a unit chosen, offers the assets whose UnitNo
        /// matches the chosen unit, ignoring case, with earlier picks first and marked "Selected".
        /// Otherwise, when more than one asset is selected, it lists their names in an alert, one
        /// per line.
        /// </summary>
        async Task LBAssetsClickAsync()
        {
            if (Operation == "Add" && Settings.AppData.AssetList != null)
            {
                // A non-null Text means the unit label still shows its placeholder. A chosen unit
                // is written through FormattedText, and its span 1 holds the unit number read
                // below.
                if (LBUnitNo.Text != null)
                {
                    Settings.Message = "Please select unit no";
                    return;
                }
                AssetsPopup AssetsPopup = new AssetsPopup(w, h, home)
                {
                    Tag = "MultiAsset"
                };
                List<SelectionItem> listSI = new List<SelectionItem>();
                string unitNo = LBUnitNo.FormattedText.Spans[1].Text;
                for (int i = 0; i < Settings.AppData.AssetList.Count; i++)
                {
                    if (unitNo.ToUpper() == Settings.AppData.AssetList[i].UnitNo.ToUpper())
                    {
                        listSI.Add(new SelectionItem()
                        {
                            Name = Settings.AppData.AssetList[i].AssetName,
                            Id = Settings.AppData.AssetList[i].RecordId,
                            Status = ""
                        });
                    }
                }
                // Stops with a message when the unit has no assets, so an empty popup never opens.
                if (listSI.Count == 0)
                {
                    Settings.Message = "This unit doesn't have any registered assets";
                    return;
                }
                for (int i = 0; i < SelectedAssets.Count; i++)
                {
                    listSI[i].Status = "";
                    string id = SelectedAssets[i].Id;
                    for (int j = 0; j < listSI.Count; j++)
                    {
                        if (id == listSI[j].Id)
                        {
                            listSI.Insert(0, SelectedAssets[i]);
                            listSI.RemoveAt(j + 1);
                            listSI[0].Status = "Selected";
                        }
                    }
                }
                // Here the selected items are set before the popup is pushed, unlike the
                // technician and problem pickers.
                AssetsPopup.SelectedItems = SelectedAssets;
                AssetsPopup.SelectionList = listSI;
                await home.Navigation.PushPopupAsync(AssetsPopup);
                AssetsPopup.Disappearing += AssetsPopup_Disappearing;
            }
            else if (SelectedAssets != null && SelectedAssets.Count > 1)
            {
                string str = "Assets: ";
                for (int i = 0; i < SelectedAssets.Count; i++)
                {
                    str += "\n" + SelectedAssets[i].Name;
                }
                await Settings.homePage.DisplayAlert("Potential", str, "Ok");
            }
        }

        /// <summary>
        /// Copies the popup's picks into SelectedProblems and summarises them on the label: one
        /// pick shows its name, and more show the count followed by a fixed suffix. An empty or
        /// null selection keeps the earlier picks.
        /// </summary>
        void ProblemsPopup_Disappearing(object sender, EventArgs e)
        {
            ProblemsPopup ProblemsPopup = (ProblemsPopup)sender;
            if (ProblemsPopup.SelectedItems != null && ProblemsPopup.SelectedItems.Count != 0)
            {
                string problems = "";
                SelectedProblems = new List<SelectionItem>();
                for (int i = 0; i < ProblemsPopup.SelectedItems.Count; i++)
                {
                    SelectedProblems.Add(ProblemsPopup.SelectedItems[i]);
                    problems += SelectedProblems[i].Name + ";";
                }
                if (problems != "")
                {
                    if (ProblemsPopup.SelectedItems.Count == 1)
                    {
                        problems = ProblemsPopup.SelectedItems[0].Name;
                    }
                    else
                    {
                        problems = ProblemsPopup.SelectedItems.Count + " maintenamce requests selected";
                    }
                    LBProblem.FormattedText = Settings.SetFormattedText("Maintenamce Request: ", problems, Color.Blue, Color.Black);
                }
            }
        }

        /// <summary>
        /// Same pattern for assets. One pick shows its name, and three picks show "3 Assets
        /// selected".
        /// </summary>
        void AssetsPopup_Disappearing(object sender, EventArgs e)
        {
            AssetsPopup AssetsPopup = (AssetsPopup)sender;
            if (AssetsPopup.SelectedItems != null && AssetsPopup.SelectedItems.Count != 0)
            {
                string assets = "";
                SelectedAssets = new List<SelectionItem>();
                for (int i = 0; i < AssetsPopup.SelectedItems.Count; i++)
                {
                    SelectedAssets.Add(AssetsPopup.SelectedItems[i]);
                    assets += SelectedAssets[i].Name + ";";
                }
                if (assets != "")
                {
                    if (AssetsPopup.SelectedItems.Count == 1)
                    {
                        assets = AssetsPopup.SelectedItems[0].Name;
                    }
                    else
                    {
                        assets = AssetsPopup.SelectedItems.Count.ToString() + " Assets selected";
                    }
                    LBAssets.FormattedText = Settings.SetFormattedText("Asset (s): ", assets, Color.Blue, Color.Black);
                }
            }
        }

        /// <summary>
        /// Hands navigation back to the home page's own back-button handling.
        /// </summary>
        void ImgBackClick()
        {
            home.SendBackButtonPressed();
        }

        /// <summary>
        /// Acts on the button's current text. "Cancel Request", shown in the customer view, asks
        /// for confirmation, posts CancelRequest and, on success, shows the request list on its
        /// cancelled tab. Any other text pops one page and asks the home page to redraw.
        /// </summary>
        async void BTCancel_ClickedAsync(object sender, EventArgs e)
        {
            if (BTCancel.Text.ToUpper() == "Cancel Request".ToUpper())
            {
                if (IsReady)
                {
                    if (await home.DisplayAlert("Potential", "Are you sure you want to cancel your request?", "Yes", "No"))
                    {
                        IsReady = false;
                        AILoading.IsRunning = true;
                        // The payload carries the task record id and the user name. The
                        // confirmation is asked before IsReady is cleared.
                        string json = JsonConvert.SerializeObject(new CancelRequest()
                        {
                            RecordId = this.Request.TaskRecordId,
                            AppKey = Settings.AppKey,
                            CompanyId = Settings.cash.user.CompanyId,
                            CustomerName = Settings.cash.user.UserName,
                            BaseDBName = Settings.cash.BaseDBName,
                            DBName = Settings.cash.DBName
                        });
                        var httpContent = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("Content", json)
                        });
                        try
                        {
                            HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/CancelRequest"), httpContent);
                            response.EnsureSuccessStatusCode();
                            string result = Settings.GetJson(await response.Content.ReadAsStringAsync());
                            Settings.Message = "";
                            if (result != "false")
                            {
                                // Two entries are popped off PageStack before the content switches
                                // to the request list. The list's title is set by user type.
                                Settings.PageStack.Pop();
                                Settings.PageStack.Pop();
                                Settings.requestScreen.IsScheduleShown = false;
                                home.Content = Settings.requestScreen.MainLayout;
                                Settings.requestScreen.LBTop.Text = Settings.cash.user.UserType == "Customer" ? "Your Requests" : "Your Tasks";
                                Settings.requestScreen.BTCancelledClick();
                            }
                            else
                            {
                                Settings.Message = "An error occured please try again later.";
                            }
                        }
                        catch
                        {
                            Settings.Message = "Please check your internet connection";
                        }
                        IsReady = true;
                        AILoading.IsRunning = false;
                    }
                }
            }
            else
            {
                Settings.PageStack.Pop();
                home.RefreshContent();
            }
        }

        /// <summary>
        /// One button with three jobs, picked by its text, the user type and Operation. "Edit
        /// Request" switches the screen into edit mode. For customers, or in Add mode, it validates
        /// and sends a new or edited request. For staff, it validates the task update and moves on
        /// to the attach-photos screen.
        /// </summary>
        async void BTContinue_Clicked(object sender, EventArgs e)
        {
            if (BTContinue.Text.ToUpper() == "Edit Request".ToUpper())
            {
                Request request = this.Request;
                // Editing needs both AppData and CustomerData. If either is missing, they are
                // loaded once under the IsReady guard and the check is retried. An empty property
                // list stops with a message.
                if (Settings.AppData != null && Settings.CustomerData != null)
                {
                    if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                    {
                        PrepareForEdit(request);
                    }
                    else
                    {
                        Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                    }
                }
                else if (IsReady)
                {
                    IsReady = false;
                    AILoading.IsRunning = true;
                    if (Settings.AppData == null)
                    {
                        await Settings.LoadAppDataAsync();
                    }
                    if (Settings.CustomerData == null)
                    {
                        await Settings.LoadCustomerDataAsync();
                    }
                    AILoading.IsRunning = false;
                    IsReady = true;
                    if (Settings.AppData != null && Settings.CustomerData != null)
                    {
                        if (Settings.CustomerData.CustomerPropertyList.Count > 0)
                        {
                            PrepareForEdit(request);
                        }
                        else
                        {
                            Settings.Message = "You don't have any units recorded in our system please contact your customer service";
                        }
                    }
                    else
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                }
                request = null;
            }
            else if (Settings.cash.user.UserType == "Customer" || Operation == "Add")
            {
                Settings.attachPhotosScreen.BTCustomerSignature.IsVisible = false;
                bool ValidData = false;
                // The checks stop at the first failure and show only that message. A non-null Text
                // marks a selector that still shows its placeholder. Equal from and to times fail
                // the last check.
                if (LBProperty.Text != null)
                {
                    Settings.Message = "Please select Property name";
                }
                else if (LBUnitNo.Text != null)
                {
                    Settings.Message = "Please select Unit No";
                }
                else if (LBProblem.Text != null)
                {
                    Settings.Message = "Please select maintenance request";
                }
                else if (EDescription.Text == null || EDescription.Text.Trim() == "")
                {
                    Settings.Message = "Please type your problem description";
                }
                else if (SLAvailabilityPiker.IsVisible && TPAvailableTo.Time <= TPAvailableFrom.Time)
                {
                    Settings.Message = "Available to time must be greater than available from time";
                }
                else
                {
                    ValidData = true;
                }
                // A tap made while IsReady is false passes validation but sends nothing.
                if (ValidData && IsReady)
                {
                    IsReady = false;
                    AILoading.IsRunning = true;
                    try
                    {
                        
                        // Both payloads are built from the same controls. ProblemType is span 1 of
                        // LBProblem, so a problem must have been set through a popup or
                        // PrepareForEdit. The availability fields are null while the picker row is
                        // hidden; otherwise they hold the date plus GetTime, so 9:05 becomes
                        // "09:05".
                        SendRequest SENDREQUEST = new SendRequest()
                        {
                            CustomerNo = Settings.cash.user.UserId,
                            AppKey = Settings.AppKey,
                            CompanyId = Settings.cash.user.CompanyId,
                            CustomerName = Settings.CustomerData.CustomerName,
                            Description = EDescription.Text,
                            ProblemType = LBProblem.FormattedText.Spans[1].Text,
                            PropertyName = SelectedProperty.PropertyName,
                            PropertyNo = SelectedProperty.PropertyNo,
                            UnitNo = SelectedUnit.UnitNo,
                            RefNo = SelectedUnit.RefNo,
                            ContactNo = Settings.cash.user.ContactNo,
                            AvailabilityNote = EAvailabilityNote.Text,
                            AvailableFrom = SLAvailabilityPiker.IsVisible ? DPAvailability.Date.ToString("d-MMM-yyyy") + " " + GetTime(TPAvailableFrom.Time) : null,
                            AvailableTo = SLAvailabilityPiker.IsVisible ? DPAvailability.Date.ToString("d-MMM-yyyy") + " " + GetTime(TPAvailableTo.Time) : null,
                            SelectedProblems = SelectedProblems,
                            BaseDBName = Settings.cash.BaseDBName,
                            DBName = Settings.cash.DBName,
                            SelectedAssets = SelectedAssets
                        };
                        string json = "";
                        // The title picks the payload and the endpoint. "Send Request" posts
                        // SendRequest; any other title, such as "Edit Request" after
                        // PrepareForEdit, posts EditRequest with the record id and job number.
                        if (LBTop.Text != "Send Request") // => Edit
                        {
                            EditRequest EDITREQUEST = new EditRequest()
                            {
                                RecordId = Request.TaskRecordId,
                                JobNo = Request.RequestNo,
                                AppKey = Settings.AppKey,
                                CompanyId = Settings.cash.user.CompanyId,
                                CustomerName = Settings.cash.user.UserName,
                                Description = EDescription.Text,
                                ProblemType = LBProblem.FormattedText.Spans[1].Text,
                                PropertyName = SelectedProperty.PropertyName,
                                PropertyNo = SelectedProperty.PropertyNo,
                                UnitNo = SelectedUnit.UnitNo,
                                RefNo = SelectedUnit.RefNo,
                                AvailabilityNote = EAvailabilityNote.Text,
                                AvailableFrom = SLAvailabilityPiker.IsVisible ? DPAvailability.Date.ToString("d-MMM-yyyy") + " " + GetTime(TPAvailableFrom.Time) : null,
                                AvailableTo = SLAvailabilityPiker.IsVisible ? DPAvailability.Date.ToString("d-MMM-yyyy") + " " + GetTime(TPAvailableTo.Time) : null,
                                BaseDBName = Settings.cash.BaseDBName,
                                DBName = Settings.cash.DBName,
                                SelectedAssets = SelectedAssets
                            };
                            json = JsonConvert.SerializeObject(EDITREQUEST);
                        }
                        if (LBTop.Text == "Send Request")
                        {
                            json = JsonConvert.SerializeObject(SENDREQUEST);
                        }
                        var httpContent = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("Content", json)
                    });
                        HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + (LBTop.Text == "Send Request" ? "/SendRequest" : "/EditRequest")), httpContent);
                        response.EnsureSuccessStatusCode();
                        string result = Settings.GetJson(await response.Content.ReadAsStringAsync());
                        Settings.Message = "";
                        if (result != "false")
                        {
                            // The busy state is cleared before the question so the user can answer
                            // it, and it is set again only around the image lookup.
                            IsReady = true;
                            AILoading.IsRunning = false;
                            bool attachPhotos = await home.DisplayAlert("Potential", Operation == "Add" && LBTop.Text == "Send Request" ? "Request was sent successfully\nDo you want to attach photos?" : "Request was updated successfully\nDo you want to attach photos?", "Yes", "No");
                            if (attachPhotos && IsReady)
                            {
                                IsReady = false;
                                AILoading.IsRunning = true;
                                // New requests start with no images, while edits bring the task's
                                // existing images. The server's reply is deserialized into the
                                // Request the photo screen works on, with its status and remarks
                                // cleared.
                                TaskImage[] taskImageList = LBTop.Text == "Send Request" ? new TaskImage[0] : TaskDetails.TaskImageList;
                                AILoading.IsRunning = false;
                                IsReady = true;
                                if (taskImageList != null)
                                {
                                    Settings.attachPhotosScreen.ISSelect = await Settings.CheckSettingAsync("SelectPhoto");
                                    Settings.attachPhotosScreen.Request = JsonConvert.DeserializeObject<Request>(result);
                                    Settings.attachPhotosScreen.Request.Status = "";
                                    Settings.attachPhotosScreen.Request.Remarks = "";
                                    Settings.attachPhotosScreen.ResetScreen();
                                    Settings.attachPhotosScreen.TaskImageList = taskImageList;
                                    Settings.attachPhotosScreen.RequestUpdated = true;
                                    home.Content = Settings.attachPhotosScreen.MainLayout;
                                }
                                else
                                {
                                    Settings.Message = "Please check your internet connection";
                                }
                                taskImageList = null;
                            }
                            else if (!attachPhotos)
                            {
                                // Declining returns to the main page.
                                home.Content = Settings.mainPage.MainLayout;
                            }
                        }
                        else
                        {
                            Settings.Message = "An error occured please try again later";
                        }
                        result = null;
                    }
                    catch (Exception)
                    {
                        Settings.Message = "Please check your internet connection";
                    }
                    IsReady = true;
                    AILoading.IsRunning = false;
                }
            }
            else
            {
                // The staff path enables the signature button on the photo screen. A missing
                // status or assignee blocks the step and switches to the task tab. When
                // technicians have been chosen but the status label is hidden, "In Process" is
                // filled in as the status.
                Settings.attachPhotosScreen.BTCustomerSignature.IsVisible = true;
                bool ValidData = true;
                if (LBStatus.Text != null && LBStatus.IsVisible)
                {
                    Settings.Message = "Please select task status";
                    BTSubmitTaskClick();
                    ValidData = false;
                }
                if (LBAssignedTo.Text != null && LBAssignedTo.IsVisible)
                {
                    Settings.Message = "Please select the assigned technician(s)";
                    BTSubmitTaskClick();
                    ValidData = false;
                }
                else if (LBAssignedTo.IsVisible && !LBStatus.IsVisible)
                {
                    LBStatus.FormattedText = Settings.SetFormattedText("Status: ", "In Process", Color.Blue, Color.Black);
                }
                // Location rule: a Technician when AllowRemoteAccess is False, or any user whose
                // AllowRemoteModification is "false" when the setting is not True (Exception
                // included), must pass CheckDistanceAsync. ValidData is passed in, so an earlier
                // failure is kept.
                ReturnStatus AllowRemoteAccess = await Settings.CheckSettingAsync("AllowRemoteAccess");
                if (AllowRemoteAccess == ReturnStatus.False && Settings.cash.user.UserRole == "Technician")
                {
                    ValidData = await CheckDistanceAsync(ValidData);
                }
                else if (AllowRemoteAccess != ReturnStatus.True && Settings.cash.user.AllowRemoteModification == "false")
                {
                    ValidData = await CheckDistanceAsync(ValidData);
                }
                bool CustomerRating = false;
                if (ValidData)
                {
                    // Only a valid update asks about rating. When rating applies, the rate popup
                    // opens instead of the photo screen.
                    CustomerRating = await CustomerRatingOnTechnician();
                }
                if (CustomerRating && TaskDetails != null)
                {
                    RateEmployeePopup RateEmployeePopup = new RateEmployeePopup(this.w, this.h, home);
                    RateEmployeePopup.Request = Request;
                    await home.Navigation.PushPopupAsync(RateEmployeePopup);
                }
                else if (TaskDetails != null && ValidData)
                {
                    Settings.attachPhotosScreen.ISSelect = await Settings.CheckSettingAsync("SelectPhoto");
                    // The photo screen gets a clone of Request carrying the chosen status, remarks
                    // and asset values. The asset spans 1 and 3 are read inside a try, because
                    // LBAsset may hold plain text without four spans.
                    Settings.attachPhotosScreen.Request = Request.Clone();
                    Settings.attachPhotosScreen.Request.Status = LBStatus.FormattedText.Spans[1].Text;
                    Settings.attachPhotosScreen.Request.Remarks = ERemarks.Text;
                    try
                    {
                        Settings.attachPhotosScreen.Request.AssetNo = LBAsset.FormattedText.Spans[1].Text;
                        Settings.attachPhotosScreen.Request.AssetName = LBAsset.FormattedText.Spans[3].Text;
                    }
                    catch { }
                    Settings.attachPhotosScreen.ResetScreen();
                    // The value IsRemove returns for the current list and the chosen status is
                    // handed to the photo screen.
                    Settings.attachPhotosScreen.RemoveTheRequest = IsRemove(CurrentType, LBStatus.FormattedText.Spans[1].Text);
                    Settings.attachPhotosScreen.TaskImageList = TaskDetails.TaskImageList;
                    home.Content = Settings.attachPhotosScreen.MainLayout;
                }
            }
        }

        /// <summary>
        /// Returns true only when the user is a Technician, the chosen status's Index is "3", and
        /// the CustomerRatingOnTechnician setting returns True. The setting is fetched only when
        /// the first two conditions hold.
        /// </summary>
        async Task<bool> CustomerRatingOnTechnician()
        {
            bool CustomerRating = true;
            string status = LBStatus.FormattedText.Spans[1].Text;
            int selectedStatusIndex = Settings.AppData.MaintenanceStatusList.IndexOf(i => { return i.Description == status; });
            string index = Settings.AppData.MaintenanceStatusList[selectedStatusIndex].Index;
            if (Settings.cash.user.UserRole != "Technician" || index != "3")
            {
                CustomerRating = false;
            }
            if (CustomerRating)
            {
                ReturnStatus rs = await Settings.CheckSettingAsync("CustomerRatingOnTechnician");
                if (rs == ReturnStatus.True)
                {
                    CustomerRating = true;
                }
                else
                {
                    CustomerRating = false;
                }
            }
            return CustomerRating;
        }

        /// <summary>
        /// Returns true when the page below the top of PageStack is the request list and the chosen
        /// status's Index differs from the one paired with the current list: Pending with "1",
        /// InProcess with "2", Completed with "3", Cancelled with "4". For example, a Pending task
        /// set to a status with Index "2" returns true. Returns false for unknown status text, for
        /// any other page below the top, or for a stack with fewer than two entries, whose
        /// exception is caught. The comparison uses the CurrentType property.
        /// </summary>
        public bool IsRemove(string currentType, string text)
        {
            try
            {
                // Stack.ToArray lists the top of the stack first, so index 1 is the page just below
                // the top.
                if (Settings.PageStack.ToArray()[1] == Settings.requestScreen.MainLayout)
                {
                    for (int i = 0; i < Settings.AppData.MaintenanceStatusList.Length; i++)
                    {
                        if (Settings.AppData.MaintenanceStatusList[i].Description == text)
                        {
                            string currentIndex = Settings.AppData.MaintenanceStatusList[i].Index;
                            if (CurrentType == "Pending" && currentIndex == "1")
                            {
                                return false;
                            }
                            if (CurrentType == "InProcess" && currentIndex == "2")
                            {
                                return false;
                            }
                            if (CurrentType == "Completed" && currentIndex == "3")
                            {
                                return false;
                            }
                            if (CurrentType == "Cancelled" && currentIndex == "4")
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Zero-pads hours and minutes to two digits: 9 h 5 min gives "09:05" and 14 h 30 min gives
        /// "14:30". Only the Hours and Minutes parts are used, so days and seconds are dropped.
        /// </summary>
        string GetTime(TimeSpan time)
        {
            string hour = time.Hours.ToString();
            string minute = time.Minutes.ToString();
            if (hour.Length < 2)
            {
                hour = "0" + hour;
            }
            if (minute.Length < 2)
            {
                minute = "0" + minute;
            }
            return hour + ":" + minute;
        }

        /// <summary>
        /// Returns false with a message when the device location comes back as (0, 0), which is
        /// treated as unavailable, or when CalculateDistance between the request's coordinates and
        /// the device, multiplied by 1000, is above 750. Otherwise it returns the ValidData it was
        /// given, so it never turns an invalid result into a valid one. Latitude and longitude go
        /// through decimal.Parse, so they must be numeric.
        /// </summary>
        async Task<bool> CheckDistanceAsync(bool ValidData)
        {
            IsReady = false;
            AILoading.IsRunning = true;
            Point point = await Settings.GetUserLocation();
            if (point.X == 0 && point.Y == 0)
            {
                Settings.Message = "Please open location";
                AILoading.IsRunning = false;
                IsReady = true;
                ValidData = false;
            }
            else if (Settings.CalculateDistance(decimal.Parse(request.Latitude), decimal.Parse(request.Longitude), (decimal)point.X, (decimal)point.Y) * 1000 > 750)
            {
                Settings.Message = "you have to be in the same property to proceed";
                ValidData = false;
            }
            AILoading.IsRunning = false;
            IsReady = true;
            return ValidData;
        }

        /// <summary>
        /// Turns the view into an edit form. Setting Operation to "Add" runs ResetScreen, whose
        /// values are then overwritten with the request's. The property and unit default to the
        /// first entries before matching by PropertyNo and UnitNo, so the first property must have
        /// at least one unit.
        /// </summary>
        private void PrepareForEdit(Request r)
        {
            Operation = "Add";
            CurrentType = "Pending";
            SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];
            SelectedUnit = Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0];
            for (int i = 0; i < Settings.CustomerData.CustomerPropertyList.Count; i++)
            {
                if (Settings.CustomerData.CustomerPropertyList[i].PropertyNo == r.PropertyNo)
                {
                    SelectedProperty = Settings.CustomerData.CustomerPropertyList[i];
                    break;
                }
            }
            for (int i = 0; i < SelectedProperty.CustomerUnitList.Count; i++)
            {
                if (SelectedProperty.CustomerUnitList[i].UnitNo == r.UnitNo)
                {
                    SelectedUnit = SelectedProperty.CustomerUnitList[i];
                    break;
                }
            }
            LBProperty.FormattedText = Settings.SetFormattedText("Property: ", r.PropertyName, Color.Blue, Color.Black);
            LBUnitNo.FormattedText = Settings.SetFormattedText("Unit No: ", r.UnitNo, Color.Blue, Color.Black);
            LBProblem.FormattedText = Settings.SetFormattedText("Maintenance Request: ", r.ProblemType, Color.Blue, Color.Black);
            SelectedAssets = new List<SelectionItem>();
            string assets = "";
            if (r.Assets != null)
            {
                assets = r.Assets.Count == 1 ? r.Assets[0].AssetName : r.Assets.Count.ToString() + " assets selected";
                for (int i = 0; i < r.Assets.Count; i++)
                {
                    SelectedAssets.Add(new SelectionItem()
                    {
                        Id = r.Assets[i].RecordId,
                        Name = r.Assets[i].AssetName,
                        Status = ""
                    });
                }
            }
            LBAssets.FormattedText = Settings.SetFormattedText("Assets: ", assets, Color.Blue, Color.Black);
            // Whitespace-only notes become empty.
            EAvailabilityNote.Text = !string.IsNullOrWhiteSpace(r.AvailabilityNote) && r.AvailabilityNote != "" ? r.AvailabilityNote : "";
            // The format must match exactly, with the day as 1 or 2 digits and a 24-hour time. A
            // value without a time part leaves the pickers as ResetScreen set them.
            if (DateTime.TryParseExact(r.AvailableFrom, "d-MMM-yyyy HH:mm", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime availableFrom)
                && DateTime.TryParseExact(r.AvailabileTo, "d-MMM-yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out DateTime availableTo))
            {
                DPAvailability.Date = availableFrom;
                TPAvailableFrom.Time = availableFrom.TimeOfDay;
                TPAvailableTo.Time = availableTo.TimeOfDay;
            }
            EDescription.Text = r.Description;
            // Set last, because Operation had set the title to "Send Request", and the title later
            // decides the endpoint and the problem picker.
            LBTop.Text = "Edit Request";
        }

        /// <summary>
        /// Returns the Add form to its defaults. With one property and one unit, both are
        /// preselected. With one property and several units, only the property is. Otherwise both
        /// are cleared and SelectedProperty becomes null, which LBUnitNoClickAsync checks.
        /// Placeholders are set through Text so BTContinue_Clicked can tell them from chosen
        /// values. Settings.CustomerData must already be loaded.
        /// </summary>
        public void ResetScreen()
        {
            LBUnitStatus.IsVisible = false;
            if (Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count == 1)
            {
                LBProperty.FormattedText = Settings.SetFormattedText("Property: ", Settings.CustomerData.CustomerPropertyList[0].PropertyName, Color.Blue, Color.Black);
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];
                LBUnitNo.FormattedText = Settings.SetFormattedText("Unit No: ", Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0].UnitNo, Color.Blue, Color.Black);
                SelectedUnit = Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList[0];
            }
            else if (Settings.CustomerData.CustomerPropertyList.Count == 1 && Settings.CustomerData.CustomerPropertyList[0].CustomerUnitList.Count > 1)
            {
                LBProperty.FormattedText = Settings.SetFormattedText("Property: ", Settings.CustomerData.CustomerPropertyList[0].PropertyName, Color.Blue, Color.Black);
                SelectedProperty = Settings.CustomerData.CustomerPropertyList[0];
                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Color.Black;
            }
            else
            {
                SelectedProperty = null;
                LBProperty.Text = "Select Property";
                LBProperty.TextColor = Color.Black;
                LBUnitNo.Text = "Select Unit No";
                LBUnitNo.TextColor = Color.Black;
            }
            LBProblem.Text = "Select Maintenance Request";
            LBProblem.TextColor = Color.Black;
            LBAssets.Text = "Select Assets";
            LBAssets.TextColor = Color.Black;
            SelectedAssets = new List<SelectionItem>();
            EDescription.Text = EAvailabilityNote.Text = "";
            LBAsset.Text = "";
            LBAsset.IsVisible = false;
            LBAssignedTo.Text = "";
            // Availability dates before the moment of the reset cannot be picked.
            DPAvailability.MinimumDate = DateTime.Now;
        }
    }
}
