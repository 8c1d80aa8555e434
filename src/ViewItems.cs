/*
 * Builds list cells and a checklist row in code for a Xamarin.Forms app. Each *ViewItem class is a
 * plain binding source, and its matching ViewCell reads that class's FormattedString and
 * ImageSource properties by name. The cell stacks CustomLabels, and for assets two images, in an
 * AbsoluteLayout sized from Settings. Binding paths are plain strings, so renaming an item
 * property without changing the matching SetBinding path leaves that label blank without a compile
 * error. EmployeesLocationView and AssetView also add every constructed cell to a collection on
 * Settings. CheckListView is a standalone StackLayout for one checklist line with a remarks entry
 * and three radio buttons that its tap handlers keep mutually exclusive.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using FFImageLoading.Forms;
using SignaturePad.Forms;

namespace norroRex
{
    /// <summary>
    /// Binding context for WorkingHoursView: the six FormattedString properties are bound by name,
    /// one per row; Index and Item are not read by the cell's bindings.
    /// </summary>
    public class WorkingHoursViewItem
    {
        public FormattedString Technician { get; set; }
        public FormattedString WorkingHours { get; set; }
        public FormattedString TimeIn { get; set; }
        public FormattedString TimeOut { get; set; }
        public FormattedString Date { get; set; }
        public FormattedString Status { get; set; }
        public int Index { get; set; }
        public WorkingHoursView Item { get; set; }
    }
    /// <summary>
    /// Cell showing six stacked rows, each one label tall, in the order technician, date, time in,
    /// time out, working hours, status.
    /// </summary>
    public class WorkingHoursView : ViewCell
    {
        /// <summary>
        /// The constructor replaces these initializer instances, so after construction the public
        /// fields refer to the labels actually placed in the layout.
        /// </summary>
        public CustomLabel LBTechnician = new CustomLabel();
        public CustomLabel LBDate = new CustomLabel();
        public CustomLabel LBTimeIn = new CustomLabel();
        public CustomLabel LBTimeOut = new CustomLabel();
        public CustomLabel LBWorkingHours = new CustomLabel();
        public CustomLabel LBStatus = new CustomLabel();
        public WorkingHoursView()
        {
            // The requested width and height come from Settings and are read back below as the
            // base for label widths, so they must be set here before any label is built.
            AbsoluteLayout AbsItem = new AbsoluteLayout() { WidthRequest = Settings.WorkingHoursViewWidth, HeightRequest = Settings.WorkingHoursViewHeight };
            double X = 5;
            double Y = 5;
            double H = AbsItem.HeightRequest;
            double LabelHeight = Settings.CustomLabelheight;
            // Width is the layout width minus one label height plus 5, reserving a square strip at
            // the right; for example a 300 wide layout with 30 high labels gives 265 wide labels.
            LBTechnician = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontSize = Settings.FontSize+1, FontAttributes = FontAttributes.Bold };
            // The path string must equal the item property name; the label shows that
            // FormattedString, keeping any per-span styling.
            LBTechnician.SetBinding(CustomLabel.FormattedTextProperty, "Technician");
            X = 5; AbsItem.Children.Add(LBTechnician, new Xamarin.Forms.Point(X, Y));
            LBDate = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBDate.SetBinding(CustomLabel.FormattedTextProperty, "Date");
            // Each row moves down one label height from the 5 top margin: with height 30 the rows
            // start at 5, 35, 65, 95, 125 and 155, so all six need about 185 of height.
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBDate, new Xamarin.Forms.Point(X, Y));
            LBTimeIn = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBTimeIn.SetBinding(CustomLabel.FormattedTextProperty, "TimeIn");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBTimeIn, new Xamarin.Forms.Point(X, Y));
            LBTimeOut = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBTimeOut.SetBinding(CustomLabel.FormattedTextProperty, "TimeOut");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBTimeOut, new Xamarin.Forms.Point(X, Y));
            LBWorkingHours = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBWorkingHours.SetBinding(CustomLabel.FormattedTextProperty, "WorkingHours");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBWorkingHours, new Xamarin.Forms.Point(X, Y));
            LBStatus = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBStatus.SetBinding(CustomLabel.FormattedTextProperty, "Status");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBStatus, new Xamarin.Forms.Point(X, Y));
            // The layout variable is passed by ref, so the call may act on it or replace it; View
            // is assigned afterwards so it gets whatever the variable holds after the call.
            Settings.SetFont(ref AbsItem);
            // Assigning View last hands the finished layout to the cell; the labels bind to
            // whatever BindingContext the list sets on this cell.
            View = AbsItem;
        }
    }

    /// <summary>
    /// Binding context for MaterialView; its six FormattedString properties feed the rows by name,
    /// while Index and Item are not bound.
    /// </summary>
    public class MaterialViewItem
    {
        public FormattedString ItemName { get; set; }
        public FormattedString Service { get; set; }
        public FormattedString Quantity { get; set; }
        public FormattedString CreatedBy { get; set; }
        public FormattedString Date { get; set; }
        public FormattedString Status { get; set; }
        public int Index { get; set; }
        public MaterialView Item { get; set; }
    }
    /// <summary>
    /// Cell with six stacked rows: item name, service, quantity, created by, date and status, built
    /// the same way as WorkingHoursView but sized from the material settings.
    /// </summary>
    public class MaterialView : ViewCell
    {
        public CustomLabel LBItemName = new CustomLabel();
        public CustomLabel LBService = new CustomLabel();
        public CustomLabel LBQuantity = new CustomLabel();
        public CustomLabel LBCreatedBy = new CustomLabel();
        public CustomLabel LBDate = new CustomLabel();
        public CustomLabel LBStatus = new CustomLabel();
        public MaterialView()
        {
            AbsoluteLayout AbsItem = new AbsoluteLayout() { WidthRequest = Settings.MaterialViewWidth, HeightRequest = Settings.MaterialViewHeight };
            double X = 5;
            double Y = 5;
            double H = AbsItem.HeightRequest;
            double LabelHeight = Settings.CustomLabelheight;
            // Same width rule as the other cells: layout width minus (label height + 5), leaving
            // the right strip empty here.
            LBItemName = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontSize = Settings.FontSize + 1, FontAttributes = FontAttributes.Bold };
            LBItemName.SetBinding(CustomLabel.FormattedTextProperty, "ItemName");
            X = 5; AbsItem.Children.Add(LBItemName, new Xamarin.Forms.Point(X, Y));
            LBService = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBService.SetBinding(CustomLabel.FormattedTextProperty, "Service");
            // Moving Y by one label height before each add keeps rows from overlapping; removing a
            // step would place two labels at the same point.
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBService, new Xamarin.Forms.Point(X, Y));
            LBQuantity = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBQuantity.SetBinding(CustomLabel.FormattedTextProperty, "Quantity");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBQuantity, new Xamarin.Forms.Point(X, Y));
            LBCreatedBy = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBCreatedBy.SetBinding(CustomLabel.FormattedTextProperty, "CreatedBy");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBCreatedBy, new Xamarin.Forms.Point(X, Y));
            LBDate = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBDate.SetBinding(CustomLabel.FormattedTextProperty, "Date");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBDate, new Xamarin.Forms.Point(X, Y));
            LBStatus = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBStatus.SetBinding(CustomLabel.FormattedTextProperty, "Status");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBStatus, new Xamarin.Forms.Point(X, Y));
            // Font settings are applied to the whole layout after all children are added, so it
            // can reach every label.
            Settings.SetFont(ref AbsItem);
            View = AbsItem;
        }
    }

    /// <summary>
    /// Binding context for EmployeesLocationView: an update time and a full name, each bound by
    /// name.
    /// </summary>
    public class EmployeesLocationViewItem
    {
        public FormattedString UpdateTime { get; set; }
        public FormattedString FullName { get; set; }
        public int Index { get; set; }
        public EmployeesLocationView Item { get; set; }
    }
    /// <summary>
    /// Two-row cell: update time on top and full name below.
    /// </summary>
    public class EmployeesLocationView : ViewCell
    {
        public CustomLabel LBUpdateTime = new CustomLabel();
        public CustomLabel LBFullName = new CustomLabel();
        public EmployeesLocationView()
        {
            AbsoluteLayout AbsItem = new AbsoluteLayout() { WidthRequest = Settings.EmployeesLocationViewWidth, HeightRequest = Settings.EmployeesLocationViewHeight};
            double X = 5;
            double Y = 5;
            double H = AbsItem.HeightRequest;
            // Unlike the other cells, these labels take the full layout width with no strip
            // reserved at the right.
            LBUpdateTime = new CustomLabel() { WidthRequest = AbsItem.WidthRequest, HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontSize = Settings.FontSize + 1, FontAttributes = FontAttributes.Bold };
            LBUpdateTime.SetBinding(CustomLabel.FormattedTextProperty, "UpdateTime");
            X = 5; AbsItem.Children.Add(LBUpdateTime, new Xamarin.Forms.Point(X, Y));

            LBFullName = new CustomLabel() { WidthRequest = AbsItem.WidthRequest, HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBFullName.SetBinding(CustomLabel.FormattedTextProperty, "FullName");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBFullName, new Xamarin.Forms.Point(X, Y));
            Settings.SetFont(ref AbsItem);
            View = AbsItem;
            // Every constructed cell is appended to this Settings collection, so the collection
            // grows by one each time the list creates a cell.
            Settings.EmployeesLocationViewItems.Add(this);
        }
    }


    /// <summary>
    /// Binding context for AssetView: two image sources for the edit and delete icons plus asset
    /// number and name.
    /// </summary>
    public class AssetViewItem
    {
        public ImageSource ImgEdit { get; set; }
        public ImageSource ImgDelete { get; set; }
        public FormattedString AssetNo { get; set; }
        public FormattedString AssetName { get; set; }
        public int Index { get; set; }
        public AssetView Item { get; set; }
    }
    /// <summary>
    /// Two-row asset cell with two square icons along the top row at the right edge.
    /// </summary>
    public class AssetView : ViewCell
    {
        public CachedImage ImgEdit = new CachedImage();
        public CachedImage ImgDelete = new CachedImage();
        public CustomLabel LBAssetNo = new CustomLabel();
        public CustomLabel LBAssetName = new CustomLabel();
        public AssetView()
        {
            AbsoluteLayout AbsItem = new AbsoluteLayout() { WidthRequest = Settings.AssetViewWidth, HeightRequest = Settings.AssetViewHeight };
            double X = 5;
            double Y = 5;
            double H = AbsItem.HeightRequest;
            double LabelHeight = Settings.CustomLabelheight;
            // Labels leave a right strip one label height plus 5 wide, the same size as the edit
            // icon and its margin.
            LBAssetNo = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight+5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontSize = Settings.FontSize + 1, FontAttributes = FontAttributes.Bold };
            LBAssetNo.SetBinding(CustomLabel.FormattedTextProperty, "AssetNo");
            X = 5; AbsItem.Children.Add(LBAssetNo, new Xamarin.Forms.Point(X, Y));
            LBAssetName = new CustomLabel() { WidthRequest = AbsItem.WidthRequest - (LabelHeight + 5), HeightRequest = Settings.CustomLabelheight, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = Settings.FontSize + 1 };
            LBAssetName.SetBinding(CustomLabel.FormattedTextProperty, "AssetName");
            Y += Settings.CustomLabelheight;
            X = 5; AbsItem.Children.Add(LBAssetName, new Xamarin.Forms.Point(X, Y));
            // Icons are square, one label height on each side, and Fill stretches the image to
            // that square whatever its aspect ratio.
            ImgEdit = new CachedImage() { WidthRequest = LabelHeight, HeightRequest = LabelHeight, Aspect=Aspect.Fill };
            ImgEdit.SetBinding(CachedImage.SourceProperty, "ImgEdit");
            // The edit icon sits 5 from the right edge at the top margin; with width 300 and
            // height 30 it starts at X 265.
            X = AbsItem.WidthRequest - ImgEdit.WidthRequest - 5; AbsItem.Children.Add(ImgEdit, new Xamarin.Forms.Point(X, 5));
            ImgDelete = new CachedImage() { WidthRequest = LabelHeight, HeightRequest = LabelHeight, Aspect = Aspect.Fill };
            ImgDelete.SetBinding(CachedImage.SourceProperty, "ImgDelete");
            // The delete icon sits one icon width plus another 5 gap to the left of the edit icon;
            // with width 300 and height 30 it starts at X 230.
            X = AbsItem.WidthRequest - (ImgDelete.WidthRequest * 2) - 10; AbsItem.Children.Add(ImgDelete, new Xamarin.Forms.Point(X, 5));
            Settings.SetFont(ref AbsItem);
            View = AbsItem;
            // As with employee cells, each new asset cell is recorded in Settings.AssetViewItems
            // when it is built.
            Settings.AssetViewItems.Add(this);
        }
    }
    /// <summary>
    /// One checklist line stacked vertically: the item text, a Remarks caption, a remarks entry, a
    /// row of Yes/No/Not Applicable radios and a one pixel separator.
    /// </summary>
    public class CheckListView : StackLayout
    {
        public CustomLabel LBItem;
        public Entry ERemarks;
        public AsNum.XFControls.Radio RYes;
        public AsNum.XFControls.Radio RNo;
        public AsNum.XFControls.Radio RNotApplicable;
        /// <summary>
        /// w is the total width; child widths subtract from it to stay inside the 5 padding on each
        /// side.
        /// </summary>
        public CheckListView(double w)
        {
            WidthRequest = w;
            BackgroundColor = Color.Transparent;
            Padding = new Thickness(5, 5, 5, 5);
            Spacing = 5;
            LBItem = new CustomLabel() { TextColor = Color.Black, FontSize = Settings.FontSize, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontFamily = Settings.EnglishFontFamily, HorizontalOptions=LayoutOptions.StartAndExpand };
            Children.Add(LBItem);
            var LBRemarks = new CustomLabel() { HeightRequest = Settings.CustomLabelheight, Text = "Remarks:", TextColor = Settings.UnFocusColor, FontSize = Settings.FontSize, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontFamily = Settings.EnglishFontFamily, HorizontalOptions = LayoutOptions.StartAndExpand };
            Children.Add(LBRemarks);
            // Remarks start empty rather than null, and w - 10 matches the left and right padding;
            // the box is one and a half button heights tall.
            ERemarks = new Entry() { WidthRequest = w - 10, HeightRequest = Settings.ButtonHeight*1.5, TextColor = Color.Black, FontSize = Settings.FontSize, HorizontalTextAlignment = TextAlignment.Start, FontFamily = Settings.EnglishFontFamily, Text = "" };
            Children.Add(ERemarks);
            // The radios share one horizontal row centered in the item; CenterAndExpand spreads
            // the three over the row width.
            StackLayout SL = new StackLayout() { WidthRequest = w - 10, HeightRequest = Settings.ButtonHeight, BackgroundColor = Color.Transparent, Orientation = StackOrientation.Horizontal, IsVisible = true, HorizontalOptions = LayoutOptions.Center };
            // Yes starts selected and the other two do not, so a new item reads Yes until the user
            // taps another choice.
            RYes = new AsNum.XFControls.Radio() { Text = "Yes", IsSelected = true, TextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = Settings.CustomLabelheight, Margin=new Thickness(0,5,0,0) };
            SL.Children.Add(RYes);
            RNo = new AsNum.XFControls.Radio() { Text = "No", IsSelected = false, TextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = Settings.CustomLabelheight, Margin = new Thickness(0, 5, 0, 0) };
            SL.Children.Add(RNo);
            RNotApplicable = new AsNum.XFControls.Radio() { Text = "Not Applicable", IsSelected = false, TextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = Settings.CustomLabelheight , Margin = new Thickness(0, 5, 0, 0) };
            SL.Children.Add(RNotApplicable);
            Children.Add(SL);
            // A label one unit high with only a background colour works as a horizontal divider
            // under the radios.
            var lineLB = new CustomLabel() { BackgroundColor = Settings.UnFocusColor , WidthRequest = w - 15, HeightRequest = 1, HorizontalOptions= LayoutOptions.CenterAndExpand , Margin=new Thickness(2,0,0,0) };
            Children.Add(lineLB);
            // The on and off images are assigned before the tap handlers are attached.
            SetImagesForRadio();
            // Each radio gets its own tap recognizer, and its handler selects that radio and
            // clears the other two.
            RYes.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { RYesClick(); }) });
            RNo.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { RNoClick(); }) });
            RNotApplicable.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { RNotApplicableClick(); }) });
        }
        /// <summary>
        /// Selects Not Applicable and clears Yes and No, so exactly one of the three is selected
        /// after this handler runs.
        /// </summary>
        void RNotApplicableClick()
        {
            RNotApplicable.IsSelected = true;
            RNo.IsSelected = RYes.IsSelected = false;
        }
        /// <summary>
        /// Selects No and clears the other two radios.
        /// </summary>
        void RNoClick()
        {
            RNo.IsSelected = true;
            RYes.IsSelected = RNotApplicable.IsSelected = false;
        }
        /// <summary>
        /// Selects Yes and clears No and Not Applicable.
        /// </summary>
        void RYesClick()
        {
            RYes.IsSelected = true;
            RNo.IsSelected = RNotApplicable.IsSelected = false;
        }
        /// <summary>
        /// Gives all three radios the same pair of embedded images, one for selected and one for
        /// not selected.
        /// </summary>
        void SetImagesForRadio()
        {
            // The cast picks the Assembly overload, since a bare null would be ambiguous with the
            // Type overload; with a null assembly Xamarin.Forms looks the resource up in the
            // calling assembly, and the name must match the embedded resource exactly.
            RYes.OnImg = ImageSource.FromResource("norroRex.Images.On.png", (System.Reflection.Assembly)null);
            RYes.OffImg = ImageSource.FromResource("norroRex.Images.Off.png", (System.Reflection.Assembly)null);
            RNo.OnImg = ImageSource.FromResource("norroRex.Images.On.png", (System.Reflection.Assembly)null);
            RNo.OffImg = ImageSource.FromResource("norroRex.Images.Off.png", (System.Reflection.Assembly)null);
            RNotApplicable.OnImg = ImageSource.FromResource("norroRex.Images.On.png", (System.Reflection.Assembly)null);
            RNotApplicable.OffImg = ImageSource.FromResource("norroRex.Images.Off.png", (System.Reflection.Assembly)null);
        }
    }
}
