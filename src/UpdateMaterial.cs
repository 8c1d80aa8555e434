/*
 * Builds and runs a Xamarin.Forms form for adding, editing, viewing and deleting one material line
 * of a request. The constructor lays out a menu bar above a scrolling form. The host then sets
 * Operation, which replaces Request and Material with empty objects, so Request and Material must
 * be assigned after it. Tapping a selector row opens a SelectionPopup; its Disappearing event
 * writes the choice back into that row's label as formatted text. Save, Save & Approve and Delete
 * post JSON, wrapped in a form field named Content, to the web service. Across the form, a label
 * whose Text is non-null is treated as an unchosen placeholder, and a chosen value is read from
 * span 1 of its FormattedText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace norroRex
{
	/// <summary>
	/// Not a page itself: it exposes MainLayout for a host page to show, and it reads shared state
	/// such as AppData, the HTTP client and the logged-in user from Settings.
	/// </summary>
	public class UpdateMaterial
	{
		/// <summary>
		/// Size the layout is built for; both are also passed to every SelectionPopup this form
		/// opens.
		/// </summary>
		private int w, h;
		public Grid MainLayout;
		public ScrollView Scroll = new ScrollView ();
		StackLayout Container;
		Color MainColor = Settings.MainColor;
		Color CustomLabelColor = Color.Black;
		Color ButtonColor = Settings.DarkColor;
		HomePage home;
		AbsoluteLayout MenuBar;
		FFImageLoading.Forms.CachedImage ImgBack;
		CustomLabel LBTop;

		AbsoluteLayout ALService, ALType, ALItemName;
		public AbsoluteLayout ALRequestType, ALCostCenter4, ALCostCenter5;
		CustomLabel LBService, LBType, LBRequestType, LBCostCenter4, LBCostCenter5, LBItemName;
		FFImageLoading.Forms.CachedImage ImgService, ImgType, ImgRequestType, ImgCostCenter4, ImgCostCenter5, ImgItemName;
		CustomLabel LBItemNo;
		public CustomLabel LBItemPrice;
		Entry EQuantity, EItemSpecification;
		StackLayout SLSaveButtons;
		Button BTContinue, BTCancel;
		/// <summary>
		/// Row width inside the Container, which is w minus the 10-unit padding on each side.
		/// </summary>
		int width;
		/// <summary>
		/// Set to false while a save or delete call is in flight so repeated taps do nothing; it is
		/// set back to true after the try/catch whether or not the call succeeded.
		/// </summary>
		bool IsReady = true;
		/// <summary>
		/// Defaults to "Add", but the button and title changes in the Operation setter only happen
		/// once Operation is actually assigned.
		/// </summary>
		string operation = "Add";
		ActivityIndicator AILoading;
		Point AILoadingLocation;

		private RequestedItem material;
		public Request Request;
		/// <summary>
		/// The setter clears the form with ResetScreen and then fills each field the item carries,
		/// so assigning an empty RequestedItem leaves only placeholders.
		/// </summary>
		public RequestedItem Material
		{
			get { return material; }
			set
			{
				material = value;
				ResetScreen();
				// An empty ItemNo marks a blank item, so the selector rows keep the placeholders
				// ResetScreen just set.
				if (value.ItemNo != "")
				{
					LBService.FormattedText = Settings.SetFormattedText("Service: ", value.Service, Color.Blue, Color.Black);
					LBType.FormattedText = Settings.SetFormattedText("Type: ", value.Type, Color.Blue, Color.Black);
					// The optional fields show a prompt instead of a value when the item has none,
					// so the save checks still see them as unchosen.
					if (!string.IsNullOrEmpty(value.RequestType))
					{
						LBRequestType.FormattedText = Settings.SetFormattedText("Request Type: ", value.RequestType, Color.Blue, Color.Black);
					}
					else
					{
						LBRequestType.Text = "Select request type";
					}
					if (!string.IsNullOrEmpty(value.CostCenter4))
					{
						LBCostCenter4.FormattedText = Settings.SetFormattedText("Cost Center 4: ", value.CostCenter4, Color.Blue, Color.Black);
					}
					else
					{
						LBCostCenter4.Text = "Select Cost Center 4";
					}
					if (!string.IsNullOrEmpty(value.CostCenter5))
					{
						LBCostCenter5.FormattedText = Settings.SetFormattedText("Cost Center 5: ", value.CostCenter5, Color.Blue, Color.Black);
					}
					else
					{
						LBCostCenter5.Text = "Select Cost Center 5";
					}
					LBItemName.FormattedText = Settings.SetFormattedText("Item: ", value.ItemName, Color.Blue, Color.Black);
					LBItemNo.FormattedText = Settings.SetFormattedText("Item No: ", value.ItemNo, Color.Blue, Color.Black);
				}
				// The price is set independently of ItemNo, so a price can show even on an item
				// with no number.
				if (value.ItemPrice != "")
				{
					LBItemPrice.FormattedText = Settings.SetFormattedText("Item Price: ", string.IsNullOrEmpty(value.ItemPrice) ? "" : value.ItemPrice, Color.Blue, Color.Black);
				}
				EItemSpecification.Text = string.IsNullOrEmpty(value.ItemSpecification) ? "" : value.ItemSpecification;
				// An empty Status marks an item that has not been saved yet; only saved items get
				// a quantity and the status and audit block.
				if (value.Status != "")
				{
					// Prefixing "0" makes an empty quantity parse: "" becomes "0" and gives 0,
					// while "12.5" becomes "012.5" and the int cast truncates it to 12.
					EQuantity.Text = ((int)double.Parse("0" + value.Quantity)).ToString();
					var color = Color.Black;
					// Only "Red", "Green" and "Orange" change the status colour; any other value
					// stays black.
					if (value.StatusColor == "Red")
						color = Color.Red;
					if (value.StatusColor == "Green")
						color = Color.Green;
					if (value.StatusColor == "Orange")
						color = Color.Orange;
					var FSStatus = Settings.SetFormattedText("Status: ", value.Status, Color.Blue, color);
					var FSCreatedBy = Settings.SetFormattedText("\nCreated by: ", value.CreatedBy, Color.Blue, Color.Black);
					var FSCreatedOn = Settings.SetFormattedText("\nCreated on: ", value.CreatedOn, Color.Blue, Color.Black);
					var FSModifiedBy = Settings.SetFormattedText("\nModified by: ", value.ModifiedBy, Color.Blue, Color.Black);
					var FSModifiedOn = Settings.SetFormattedText("\nModified on: ", value.ModifiedOn, Color.Blue, Color.Black);
					// Each SetFormattedText result is used as a label span at index 0 and a value
					// span at index 1; their spans are appended to the status string to build one
					// multi-line label.
					FSStatus.Spans.Add(FSCreatedBy.Spans[0]);
					FSStatus.Spans.Add(FSCreatedBy.Spans[1]);
					FSStatus.Spans.Add(FSCreatedOn.Spans[0]);
					FSStatus.Spans.Add(FSCreatedOn.Spans[1]);
					FSStatus.Spans.Add(FSModifiedBy.Spans[0]);
					FSStatus.Spans.Add(FSModifiedBy.Spans[1]);
					FSStatus.Spans.Add(FSModifiedOn.Spans[0]);
					FSStatus.Spans.Add(FSModifiedOn.Spans[1]);
					LBInfo.FormattedText = FSStatus;
				}
			}
		}
		Button BTApprove, BTDelete;
		StackLayout SLApproveButtons;
		CustomLabel LBInfo;
		/// <summary>
		/// Switches the form between "Add", "Edit" and "View". Assigning it always discards the
		/// current Request and Material, so callers set it before loading an existing item.
		/// </summary>
		public string Operation
		{
			get { return operation; }
			set
			{
				if (value == "Add")
				{
					LBTop.Text = "Add Material Request";
					ResetScreen();
					BTDelete.IsVisible = false;
					BTContinue.IsVisible = true;
					// Save & Approve is offered only to users whose role is "Contractor".
					BTApprove.IsVisible = Settings.cash.user.UserRole == "Contractor";
				}
				else if (value == "Edit")
				{
					BTContinue.IsVisible = BTDelete.IsVisible = true;
					LBTop.Text = "Edit Material Request";
					BTApprove.IsVisible = Settings.cash.user.UserRole == "Contractor";
				}
				else if (value == "View")
				{
					BTApprove.IsVisible = BTContinue.IsVisible = BTDelete.IsVisible = false;
					LBTop.Text = "View Material Request";
				}
				// These replacements run for every mode, and the Material setter also resets the
				// screen. Any Request or Material assigned before Operation is lost.
				Request = new Request ();
				Material = new RequestedItem ()
				{
					CreatedBy = "",
					CreatedOn = "",
					DetailID = "",
					ItemName = "",
					ItemNo = "",
					ModifiedBy = "",
					ModifiedOn = "",
					Quantity = "",
					Service = "",
					Status = "",
					StatusColor = "",
					Type = "",
					ItemSpecification = "",
					ItemPrice = ""
				};
				// Stored before the styling below because that styling reads the mode back through
				// the Operation getter.
				operation = value;
				// Grey backgrounds and the selector arrows mark rows as tappable. In View mode
				// they are cleared, and the action buttons are hidden again as well.
				if(Operation == "Add" || Operation == "Edit")
				{
					LBCostCenter4.BackgroundColor = LBCostCenter5.BackgroundColor = LBRequestType.BackgroundColor = LBType.BackgroundColor = LBItemName.BackgroundColor = LBService.BackgroundColor = Settings.LightGreyColor;
					ImgCostCenter4.IsVisible = ImgCostCenter5.IsVisible = ImgRequestType.IsVisible = ImgType.IsVisible = ImgItemName.IsVisible = ImgService.IsVisible = true;
				}
				else
				{
					LBCostCenter4.BackgroundColor = LBCostCenter5.BackgroundColor = LBRequestType.BackgroundColor = LBType.BackgroundColor = LBItemName.BackgroundColor = LBService.BackgroundColor = Color.Transparent;
					ImgCostCenter4.IsVisible = ImgCostCenter5.IsVisible = ImgRequestType.IsVisible = ImgType.IsVisible = ImgItemName.IsVisible = ImgService.IsVisible = BTContinue.IsVisible = BTApprove.IsVisible = BTDelete.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Creates the Container before InitializeComponents, because every row built there is
		/// added straight into it.
		/// </summary>
		public UpdateMaterial (int w, int h, HomePage home)
		{
			home.BackgroundColor = CustomLabelColor;
			this.home = home;
			this.w = w;
			this.h = h;
			Container = new StackLayout { WidthRequest = w, Spacing = 10, Padding = new Thickness(10), BackgroundColor = Settings.MainColor };
			InitializeComponents ();
			Scroll.Content = Container;
			//Grid
			MainLayout = new Grid
			{
				RowSpacing = 0,
				BackgroundColor = Settings.MainColor
			};
			// The header row takes the title label's height, which InitializeComponents sets to
			// 43; the second row gets the remaining space for the scrolling form.
			MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest});
			MainLayout.RowDefinitions.Add(new RowDefinition());
			MainLayout.Children.Add(Scroll, 0, 1);
			MainLayout.Children.Add(MenuBar, 0, 0);
			// SetFont only reaches views inside Container. LBTop lives in MenuBar, so its font
			// family is set separately.
			Settings.SetFont(ref Container);
			LBTop.FontFamily = Settings.EnglishFontFamily;
		}

		/// <summary>
		/// Builds every view in display order, since each Container.Children.Add appends below the
		/// previous one, and then wires the tap and click handlers.
		/// </summary>
		void InitializeComponents()
		{
			var fontSize = 13d;
			width = w - 20;
			//Top Bar
			var heightRequest = 23;
			// The bar is 23 + 20 = 43 units high, matching the title label that fills it.
			MenuBar = new AbsoluteLayout { BackgroundColor = Settings.DarkColor, WidthRequest = w, HeightRequest = heightRequest + 20 };
			LBTop = new CustomLabel
			{
				WidthRequest = w,
				HeightRequest = heightRequest + 20,
				TextColor = Color.White,
				FontSize = fontSize + 2,
				Text = "Add Material",
				BackgroundColor = Settings.AppColor,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
			};
			MenuBar.Children.Add (LBTop, new Point (0, 0));
			ImgBack = new FFImageLoading.Forms.CachedImage
			{
				Aspect = Aspect.Fill,
				Source = ImageSource.FromResource("norroRex.Images.Back.png")
			};
			// The back icon is 43 - 10 = 33 units square at (5, 5), so it sits centred vertically
			// with 5 units above and below.
			ImgBack.WidthRequest = ImgBack.HeightRequest = LBTop.HeightRequest - 10;
			MenuBar.Children.Add (ImgBack, new Point (5, 5));

			// Each selector row is an AbsoluteLayout of row width holding a full-width label and a
			// square arrow image of the row's height.
			ALService = new AbsoluteLayout
			{
				WidthRequest = width,
				HeightRequest = Settings.CustomLabelheight + 5,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center
			};
			LBService = new CustomLabel ()
			{
				WidthRequest = ALService.WidthRequest,
				HeightRequest = ALService.HeightRequest,
				Text = "",
				TextColor = Color.Black,
				FontSize = fontSize,
				BackgroundColor = Settings.LightGreyColor,
				VerticalTextAlignment = TextAlignment.Center,
			};
			ALService.Children.Add (LBService, new Point (0, 0));
			ImgService = new FFImageLoading.Forms.CachedImage()
			{
				HeightRequest = ALService.HeightRequest,
				WidthRequest = ALService.HeightRequest,
				Aspect = Aspect.Fill,
				Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
				IsVisible = false
			};
			ALService.Children.Add(LBService, new Point(0, 0));
			// The arrow is placed at x = row width minus its own width, which pins it to the right
			// edge of the label.
			ALService.Children.Add (ImgService, new Point (ALService.WidthRequest - ImgService.WidthRequest, 0));
			Container.Children.Add (ALService);
			ALType = new AbsoluteLayout
			{
				WidthRequest = width,
				HeightRequest = Settings.CustomLabelheight + 5,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center
			};
			LBType = new CustomLabel ()
			{
				WidthRequest = ALType.WidthRequest,
				HeightRequest = ALType.HeightRequest,
				Text = "",
				TextColor = Color.Black,
				FontSize = fontSize,
				BackgroundColor = Settings.LightGreyColor,
				VerticalTextAlignment = TextAlignment.Center,
			};
			ALType.Children.Add (LBType, new Point (0, 0));
			ImgType = new FFImageLoading.Forms.CachedImage()
			{
				HeightRequest = ALType.HeightRequest,
				WidthRequest = ALType.HeightRequest,
				Aspect = Aspect.Fill,
				Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
				IsVisible = false
			};
			ALType.Children.Add(LBType, new Point(0, 0));
			ALType.Children.Add (ImgType, new Point (ALType.WidthRequest - ImgType.WidthRequest, 0));
			Container.Children.Add (ALType);

			// The request type and cost centre rows start hidden and are public so other code can
			// show them. Validation and the save payload only consider rows that are visible.
			ALRequestType = new AbsoluteLayout
			{
				WidthRequest = width,
				HeightRequest = Settings.CustomLabelheight + 5,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center,
				IsVisible = false
			};
			LBRequestType = new CustomLabel()
			{
				WidthRequest = ALRequestType.WidthRequest,
				HeightRequest = ALRequestType.HeightRequest,
				Text = "",
				TextColor = Color.Black,
				FontSize = fontSize,
				BackgroundColor = Settings.LightGreyColor,
				VerticalTextAlignment = TextAlignment.Center,
			};
			ALRequestType.Children.Add(LBRequestType, new Point(0, 0));
			ImgRequestType = new FFImageLoading.Forms.CachedImage()
			{
				HeightRequest = ALRequestType.HeightRequest,
				WidthRequest = ALRequestType.HeightRequest,
				Aspect = Aspect.Fill,
				Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
				IsVisible = false
			};
			ALRequestType.Children.Add(LBRequestType, new Point(0, 0));
			ALRequestType.Children.Add(ImgRequestType, new Point(ALRequestType.WidthRequest - ImgRequestType.WidthRequest, 0));
			Container.Children.Add(ALRequestType);

			ALCostCenter4 = new AbsoluteLayout
			{
				WidthRequest = width,
				HeightRequest = Settings.CustomLabelheight + 5,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center,
				IsVisible = false
			};
			LBCostCenter4 = new CustomLabel()
			{
				WidthRequest = ALCostCenter4.WidthRequest,
				HeightRequest = ALCostCenter4.HeightRequest,
				Text = "",
				TextColor = Color.Black,
				FontSize = fontSize,
				BackgroundColor = Settings.LightGreyColor,
				VerticalTextAlignment = TextAlignment.Center,
			};
			ALCostCenter4.Children.Add(LBCostCenter4, new Point(0, 0));
			ImgCostCenter4 = new FFImageLoading.Forms.CachedImage()
			{
				HeightRequest = ALCostCenter4.HeightRequest,
				WidthRequest = ALCostCenter4.HeightRequest,
				Aspect = Aspect.Fill,
				Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
				IsVisible = false
			};
			ALCostCenter4.Children.Add(LBCostCenter4, new Point(0, 0));
			ALCostCenter4.Children.Add(ImgCostCenter4, new Point(ALCostCenter4.WidthRequest - ImgCostCenter4.WidthRequest, 0));
			Container.Children.Add(ALCostCenter4);

			ALCostCenter5 = new AbsoluteLayout
			{
				WidthRequest = width,
				HeightRequest = Settings.CustomLabelheight + 5,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center,
				IsVisible = false
			};
			LBCostCenter5 = new CustomLabel()
			{
				WidthRequest = ALCostCenter5.WidthRequest,
				HeightRequest = ALCostCenter5.HeightRequest,
				Text = "",
				TextColor = Color.Black,
				FontSize = fontSize,
				BackgroundColor = Settings.LightGreyColor,
				VerticalTextAlignment = TextAlignment.Center,
			};
			ALCostCenter5.Children.Add(LBCostCenter5, new Point(0, 0));
			ImgCostCenter5 = new FFImageLoading.Forms.CachedImage()
			{
				HeightRequest = ALCostCenter5.HeightRequest,
				WidthRequest = ALCostCenter5.HeightRequest,
				Aspect = Aspect.Fill,
				Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
				IsVisible = false
			};
			ALCostCenter5.Children.Add(LBCostCenter5, new Point(0, 0));
			ALCostCenter5.Children.Add(ImgCostCenter5, new Point(ALCostCenter5.WidthRequest - ImgCostCenter5.WidthRequest, 0));
			Container.Children.Add(ALCostCenter5);

			ALItemName = new AbsoluteLayout
			{
				WidthRequest = width,
				HeightRequest = Settings.CustomLabelheight + 5,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center
			};
			LBItemName = new CustomLabel ()
			{
				WidthRequest = ALItemName.WidthRequest,
				HeightRequest = ALItemName.HeightRequest,
				Text = "",
				TextColor = Color.Black,
				FontSize = fontSize,
				BackgroundColor = Settings.LightGreyColor,
				VerticalTextAlignment = TextAlignment.Center,
			};
			ALItemName.Children.Add (LBItemName, new Point (0, 0));
			ImgItemName = new FFImageLoading.Forms.CachedImage()
			{
				HeightRequest = ALItemName.HeightRequest,
				WidthRequest = ALItemName.HeightRequest,
				Aspect = Aspect.Fill,
				Source = ImageSource.FromResource("norroRex.Images.SelectOption.png"),
				IsVisible = false
			};
			
			ALItemName.Children.Add(LBItemName, new Point(0, 0));
			ALItemName.Children.Add (ImgItemName, new Point (ALItemName.WidthRequest - ImgItemName.WidthRequest, 0));
			Container.Children.Add (ALItemName);
			// Not tappable; it is filled when an item is chosen or when an existing Material is
			// loaded.
			LBItemNo = new CustomLabel ()
			{
				WidthRequest = ALItemName.WidthRequest,
				HeightRequest = ALItemName.HeightRequest,
				Text = "",
				TextColor = Color.Black,
				FontSize = fontSize,
				BackgroundColor = Color.Transparent,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			Container.Children.Add (LBItemNo);
			
			// Public so other code can hide it. IsValidPrice accepts any price while this label is
			// hidden.
			LBItemPrice = new CustomLabel ()
			{
				WidthRequest = ALItemName.WidthRequest,
				HeightRequest = ALItemName.HeightRequest,
				Text = "",
				TextColor = Color.Black,
				FontSize = fontSize,
				BackgroundColor = Color.Transparent,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			Container.Children.Add (LBItemPrice);

			// Plain text entry; saving requires it to parse as a whole number.
			EQuantity = new Entry
			{
				WidthRequest = ALItemName.WidthRequest,
				HeightRequest = Settings.ButtonHeight,
				Text = "",
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.Center,
				Placeholder = "Quantity",
				BackgroundColor = Color.White,
			};
			Container.Children.Add (EQuantity);

			EItemSpecification = new Entry
			{
				WidthRequest = ALItemName.WidthRequest,
				HeightRequest = Settings.ButtonHeight,
				Text = "",
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.Center,
				Placeholder = "Item Specification",
				BackgroundColor = Color.White,
			};
			Container.Children.Add(EItemSpecification);

			LBInfo = new CustomLabel()
			{
				WidthRequest = ALItemName.WidthRequest,
				Text = "",
				TextColor = Color.Black,
				FontSize = fontSize,
				BackgroundColor = Color.Transparent,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			Container.Children.Add(LBInfo);

			// With w = 360, each button is (360 - 30) / 2 = 165 wide, and two of them plus 10
			// spacing fill the 340-wide row exactly.
			SLSaveButtons = new StackLayout {
				WidthRequest = w-20,
				Spacing = 10, 
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal
			};
			BTContinue = new Button
			{
				WidthRequest = (w-30)/2,
				HeightRequest = Settings.ButtonHeight,
				TextColor = Color.White,
				BackgroundColor = Settings.AppColor,
				FontSize = fontSize,
				Text = "Save",
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			SLSaveButtons.Children.Add(BTContinue);
			BTCancel = new Button
			{
				WidthRequest = (w - 30) / 2,
				HeightRequest = Settings.ButtonHeight,
				TextColor = Color.White,
				BackgroundColor = Settings.AppColor,
				FontSize = fontSize,
				Text = "Cancel",
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			SLSaveButtons.Children.Add(BTCancel);
			Container.Children.Add(SLSaveButtons);

			SLApproveButtons = new StackLayout
			{
				WidthRequest = w - 20,
				Spacing = 10,
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal
			};
			// Shares the save handler, which tells the two buttons apart by sender and sends
			// IsApprove "1" for this one.
			BTApprove = new Button
			{
				WidthRequest = (w - 30) / 2,
				HeightRequest = Settings.ButtonHeight,
				TextColor = Color.White,
				BackgroundColor = Color.Green,
				FontSize = fontSize,
				Text = "Save & Approve",
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			SLApproveButtons.Children.Add(BTApprove);
			BTDelete = new Button
			{
				WidthRequest = (w - 30) / 2,
				HeightRequest = Settings.ButtonHeight,
				TextColor = Color.White,
				BackgroundColor = Color.Red,
				FontSize = fontSize,
				Text = "Delete",
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			SLApproveButtons.Children.Add(BTDelete);
			Container.Children.Add(SLApproveButtons);

			BTContinue.Clicked += BTContinue_Clicked;
			BTCancel.Clicked += BTCancel_Clicked;
			BTApprove.Clicked += BTContinue_Clicked;
			BTDelete.Clicked += BTDelete_ClickedAsync;
			ImgBack.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => ImgBackClick()) });
			// Added last, so the spinner shows below the buttons while a load, save or delete is
			// running.
			AILoading = new ActivityIndicator { Color = Color.Blue, IsRunning = false, WidthRequest = w, IsVisible = false };
			Container.Children.Add(AILoading);

			// The label and its arrow image open the same popup, so a tap anywhere on the row
			// works. The returned Task is not awaited by the command.
			LBService.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBServiceClickAsync()) });
			ImgService.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBServiceClickAsync()) });
			LBType.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBTypeClickAsync()) });
			ImgType.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBTypeClickAsync()) });
			LBRequestType.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBRequestTypeClickAsync()) });
			ImgRequestType.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBRequestTypeClickAsync()) });
			LBCostCenter4.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBCostCenter4ClickAsync()) });
			ImgCostCenter4.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBCostCenter4ClickAsync()) });
			LBCostCenter5.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBCostCenter5ClickAsync()) });
			ImgCostCenter5.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBCostCenter5ClickAsync()) });
			LBItemName.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBItemNameClickAsync()) });
			ImgItemName.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => LBItemNameClickAsync()) });
		}

		/// <summary>
		/// Opens the item picker. The list offered depends on the chosen type: assets belonging to
		/// the request's unit, or every inventory item.
		/// </summary>
		async Task LBItemNameClickAsync()
		{
			// A null Text means a type has been chosen. Otherwise the user is asked to pick a type
			// first, in any mode.
			if(LBType.Text == null)
			{
				if (Operation == "Add" || Operation == "Edit")
				{
					// AppData is loaded on first use with the spinner shown. If it is still null
					// after that, the tap does nothing.
					if (Settings.AppData == null)
					{
						AILoading.IsVisible = AILoading.IsRunning = true;
						await Settings.LoadAppDataAsync();
						AILoading.IsVisible = AILoading.IsRunning = false;
					}
					if (Settings.AppData == null)
						return;
					var pagePopup = new SelectionPopup(w, h, home)
					{
						Tag = "Item"
					};
					// Reads the chosen type from span 1 of the type label, as set by the Type
					// popup.
					if (LBType.FormattedText.Spans[1].Text == "Assets")
					{
						List<string> list = new List<string>();
						for (int i = 0; i < Settings.AppData.AssetList.Count; i++)
						{
							// Unit numbers are compared case-insensitively through ToUpper, so an
							// asset on "u12" is offered for request unit "U12".
							if (Request.UnitNo.ToUpper() == Settings.AppData.AssetList[i].UnitNo.ToUpper())
								list.Add((Settings.AppData.AssetList[i].AssetName) ?? "");
						}
						pagePopup.SelectionList = list.ToArray();
					}
					else
					{
						string[] arr = new string[Settings.AppData.ItemList.Count];
						for (int i = 0; i < arr.Length; i++)
							arr[i] = (Settings.AppData.ItemList[i].Description) ?? "";
						pagePopup.SelectionList = arr;
					}
					// The handler is attached after the popup is pushed. It runs when this popup
					// closes, and each tap makes a new popup with its own single subscription.
					await Settings.homePage.Navigation.PushPopupAsync(pagePopup);
					pagePopup.Disappearing += SelectionPopup_DisappearingAsync;
				}
			}
			else
				Settings.Message = "Please select type";
			
		}

		/// <summary>
		/// Type has only two fixed choices. Changing it clears the item, because "Assets" and
		/// "Inventory Items" draw items from different lists.
		/// </summary>
		async Task LBTypeClickAsync()
		{
			if (Operation == "Add" || Operation == "Edit")
			{
				var pagePopup = new SelectionPopup(w, h, home)
				{
					Tag = "Type",
					SelectionList = new string[] { "Assets", "Inventory Items" },
				};
				await Settings.homePage.Navigation.PushPopupAsync(pagePopup);
				pagePopup.Disappearing += SelectionPopup_DisappearingAsync;
			}
		}

		/// <summary>
		/// Fixed choices. A request type is only required when saving with approval while its row
		/// is visible.
		/// </summary>
		async Task LBRequestTypeClickAsync()
		{
			if (Operation == "Add" || Operation == "Edit")
			{
				var pagePopup = new SelectionPopup(w, h, home)
				{
					Tag = "RequestType",
					SelectionList = new string[] { "Store Request", "Purchase Request" },
				};
				await Settings.homePage.Navigation.PushPopupAsync(pagePopup);
				pagePopup.Disappearing += SelectionPopup_DisappearingAsync;
			}
		}

		/// <summary>
		/// Offers every cost centre 4 description from AppData, with null descriptions shown as
		/// empty strings.
		/// </summary>
		async Task LBCostCenter4ClickAsync()
		{
			if (Operation == "Add" || Operation == "Edit")
			{
				var pagePopup = new SelectionPopup(w, h, home)
				{
					Tag = "CostCenter4"
				};
				string[] arr = new string[Settings.AppData.CostCenter4List.Length];
				for (int i = 0; i < arr.Length; i++)
					arr[i] = (Settings.AppData.CostCenter4List[i].Description) ?? "";
				pagePopup.SelectionList = arr;
				await home.Navigation.PushPopupAsync(pagePopup);
				pagePopup.Disappearing += SelectionPopup_DisappearingAsync;
			}
		}

		/// <summary>
		/// Same as cost centre 4, drawn from the cost centre 5 list.
		/// </summary>
		async Task LBCostCenter5ClickAsync()
		{
			if (Operation == "Add" || Operation == "Edit")
			{
				var pagePopup = new SelectionPopup(w, h, home)
				{
					Tag = "CostCenter5"
				};
				string[] arr = new string[Settings.AppData.CostCenter5List.Length];
				for (int i = 0; i < arr.Length; i++)
					arr[i] = (Settings.AppData.CostCenter5List[i].Description) ?? "";
				pagePopup.SelectionList = arr;
				await home.Navigation.PushPopupAsync(pagePopup);
				pagePopup.Disappearing += SelectionPopup_DisappearingAsync;
			}
		}

		/// <summary>
		/// Deletes the loaded line by its DetailID after confirmation. On success it reloads the
		/// material list and goes back.
		/// </summary>
		async void BTDelete_ClickedAsync(object sender, EventArgs e)
		{
			if (await home.DisplayAlert("Potential", "Are you sure you want to delete this material request?", "Yes", "No"))
			{
				if (IsReady)
				{
					IsReady = false;
					AILoading.IsVisible = AILoading.IsRunning = true;
					try
					{
						// RecordId comes from Material.DetailID, so deleting only makes sense for
						// an item that was loaded from the server.
						var content = JsonConvert.SerializeObject(new DeleteMaterial
						{
							RecordId = Material.DetailID,
							AppKey = Settings.AppKey,
							CompanyId = Settings.cash.user.CompanyId,
							BaseDBName = Settings.cash.BaseDBName,
							DBName = Settings.cash.DBName
						});
						// The JSON travels as a single form-encoded field named "Content".
						var httpContent = new FormUrlEncodedContent(new[]
						{
								new KeyValuePair<string, string>("Content",content)
							});
						var httpResponseMessage =
							await Settings.httpClient.PostAsync(Settings.cash.WebServiceUrl + "/DeleteMaterial", httpContent);
						// A non-success status throws here. It lands in the catch and shows the
						// same connection message as a network failure.
						httpResponseMessage.EnsureSuccessStatusCode();
						// The body is passed through GetJson and then read as a JSON string. Only
						// the exact value "true" counts as deleted.
						var result = JsonConvert.DeserializeObject<string>(Settings.GetJson(await httpResponseMessage.Content.ReadAsStringAsync()));
						Settings.Message = "";
						if (result == "true")
						{
							await Settings.homePage.DisplayAlert("Potential", "Material requested deleted successfully", "Ok");
							// The form navigates back only when the list reload reports success;
							// otherwise it stays open.
							if (await Settings.materialScreen.LoadMaterials())
								ImgBackClick();
						}
						else
						{
							Settings.Message = "An error occured please try again later";
						}
					}
					catch
					{
						Settings.Message = "Please check your internet connection";
					}
					// Runs after both success and failure so the buttons work again and the
					// spinner stops.
					IsReady = true;
					AILoading.IsVisible = AILoading.IsRunning = false;
				}
			}
		}

		/// <summary>
		/// Service has two fixed choices, "Replace" and "Repair".
		/// </summary>
		async Task LBServiceClickAsync()
		{
			if (Operation == "Add" || Operation == "Edit")
			{
				var pagePopup = new SelectionPopup(w,h,home)
				{
					Tag = "Service"
				};
				pagePopup.SelectionList = new string[] { "Replace", "Repair" };
				await home.Navigation.PushPopupAsync(pagePopup);
				pagePopup.Disappearing += SelectionPopup_DisappearingAsync;
			}
		}

		/// <summary>
		/// Shared by every popup this form opens. The popup's Tag says which row receives the
		/// chosen text.
		/// </summary>
		async void SelectionPopup_DisappearingAsync(object sender, EventArgs e)
		{
			SelectionPopup page = (SelectionPopup)sender;
			// An empty SelectedItem means the popup closed without a choice, so nothing on the
			// form changes.
			if (page.SelectedItem != "")
			{
				switch (page.Tag)
				{
					case "Service":
						LBService.FormattedText = Settings.SetFormattedText("Service: ", page.SelectedItem, Color.Blue, Color.Black);
						break;
					case "Type":
						LBType.FormattedText = Settings.SetFormattedText("Type: ", page.SelectedItem, Color.Blue, Color.Black);
						// Resetting the item row to its placeholder Text makes saving fail until a
						// new item is picked for the new type.
						LBItemName.Text = "Select Item";
						LBItemNo.Text = "";
						LBItemPrice.Text = "";
						break;
					case "RequestType":
						LBRequestType.FormattedText = Settings.SetFormattedText("Request Type: ", page.SelectedItem, Color.Blue, Color.Black);
						break;
					case "CostCenter4":
						LBCostCenter4.FormattedText = Settings.SetFormattedText("Cost Center 4: ", page.SelectedItem, Color.Blue, Color.Black);
						break;
					case "CostCenter5":
						LBCostCenter5.FormattedText = Settings.SetFormattedText("Cost Center 5: ", page.SelectedItem, Color.Blue, Color.Black);
						break;
					case "Item":
						LBItemName.FormattedText = Settings.SetFormattedText("Item: ", page.SelectedItem, Color.Blue, Color.Black);
						// Finds the first asset whose name and unit match the choice. If none
						// matches, item number and price stay empty, and the empty price then
						// fails IsValidPrice on save.
						if (LBType.FormattedText.Spans[1].Text == "Assets")
						{
							string itemNo = "";
							string price = "";
							for (int i = 0; i < Settings.AppData.AssetList.Count; i++)
							{
								if (page.SelectedItem == Settings.AppData.AssetList[i].AssetName && Request.UnitNo.ToUpper() == Settings.AppData.AssetList[i].UnitNo.ToUpper())
								{
									itemNo = Settings.AppData.AssetList[i].AssetNo;
									price = string.IsNullOrEmpty(Settings.AppData.AssetList[i].AssetValue) ? "" : Settings.AppData.AssetList[i].AssetValue;
									break;
								}
							}
							LBItemNo.FormattedText = Settings.SetFormattedText("Item No: ", itemNo, Color.Blue, Color.Black);
							LBItemPrice.FormattedText = Settings.SetFormattedText("Item Price: ", price, Color.Blue, Color.Black);
						}
						else
						{
							string itemNo = "";
							string price = "";
							// Inventory items are matched on description alone, so the first of
							// two items sharing a description wins.
							for (int i = 0; i < Settings.AppData.ItemList.Count; i++)
							{
								if (page.SelectedItem == Settings.AppData.ItemList[i].Description)
								{
									itemNo = Settings.AppData.ItemList[i].ItemNo;
									price = string.IsNullOrEmpty(Settings.AppData.ItemList[i].SalePrice) ? "" : Settings.AppData.ItemList[i].SalePrice;
									break;
								}
							}
							LBItemNo.FormattedText = Settings.SetFormattedText("Item No: ", itemNo, Color.Blue, Color.Black);
							LBItemPrice.FormattedText = Settings.SetFormattedText("Item Price: ", price, Color.Blue, Color.Black);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Leaves the form through the host page's back-button handling.
		/// </summary>
		void ImgBackClick ()
		{
			home.SendBackButtonPressed();
		}
		/// <summary>
		/// Cancel pops the shared page stack and redraws the host instead of going through the back
		/// button.
		/// </summary>
		void BTCancel_Clicked (object sender, EventArgs e)
		{
			Settings.PageStack.Pop ();
			home.RefreshContent();
		}

		/// <summary>
		/// Handles both Save and Save &amp; Approve. It validates the form in a fixed order, shows
		/// the first failing message, and otherwise posts the line to AddUpdateMaterial.
		/// </summary>
		async void BTContinue_Clicked (object sender, EventArgs e)
		{
			var isapprove = "0";
			if (sender == BTApprove)
				isapprove = "1";
			bool isValid = false;
			int quan = 0;
			// Quantity must be a whole number: "12" passes, while "12.5" or an empty field shows
			// the quantity message.
			if (!int.TryParse(EQuantity.Text, out quan))
			{
				Settings.Message = "Please Enter Valid Quantity Value";
			}
			else if (LBService.Text != null)
			{
				Settings.Message = "Please select service";
			}
			else if (LBType.Text != null)
			{
				Settings.Message = "Please select type";
			}
			else if (LBItemName.Text != null)
			{
				Settings.Message = "Please select item";
			}
			else if (isapprove == "1" && ALRequestType.IsVisible && LBRequestType.Text != null)
			{
				Settings.Message = "Please select request type";
			}
			else if(ALCostCenter4.IsVisible && LBCostCenter4.Text != null)
			{
				Settings.Message = "Please select Cost Center 4";
			}
			else if (ALCostCenter5.IsVisible && LBCostCenter5.Text != null)
			{
				Settings.Message = "Please select Cost Center 5";
			}
			else if (!IsValidPrice())
			{
				Settings.Message = "Item price should be valid and greater than 0";
			}
			else
			{
				isValid = true;
			}
			if (isValid)
			{
				// IsReady is checked after validation, so validation messages still appear while
				// an earlier call is in flight, but no second request is sent.
				if (IsReady)
				{
					IsReady = false;
					AILoading.IsVisible = AILoading.IsRunning = true;
					try
					{
						if (Material == null)
							Material = new RequestedItem();
						// Every chosen value is read from span 1 of its label. Optional fields are
						// sent as "" when their row is hidden or still shows its placeholder.
						var content = JsonConvert.SerializeObject(new AddUpdateMaterial
						{
							DetailId = Material.DetailID,
							TaskRecordId = Request.TaskRecordId,
							Operation = Operation,
							Service = LBService.FormattedText.Spans[1].Text,
							Type = LBType.FormattedText.Spans[1].Text,
							ItemName = LBItemName.FormattedText.Spans[1].Text,
							ItemNo = LBItemNo.FormattedText.Spans[1].Text,
							Location = "0",
							Quantity = EQuantity.Text,
							UserName = Settings.cash.user.UserName,
							AppKey = Settings.AppKey,
							BaseDBName = Settings.cash.BaseDBName,
							DBName = Settings.cash.DBName,
							ItemSpecification = EItemSpecification.Text,
							IsApprove = isapprove,
							RequestType = ALRequestType.IsVisible && LBRequestType.Text == null ? LBRequestType.FormattedText.Spans[1].Text : "",
							CostCenter4 = ALCostCenter4.IsVisible && LBCostCenter4.Text == null ? LBCostCenter4.FormattedText.Spans[1].Text : "",
							CostCenter5 = ALCostCenter5.IsVisible && LBCostCenter5.Text == null ? LBCostCenter5.FormattedText.Spans[1].Text : ""
						});
						var httpContent = new FormUrlEncodedContent(new[]
						{
								new KeyValuePair<string, string>("Content",content)
							});
						var httpResponseMessage =
							await Settings.httpClient.PostAsync(Settings.cash.WebServiceUrl + "/AddUpdateMaterial", httpContent);
						httpResponseMessage.EnsureSuccessStatusCode();
						// Unlike Delete, the body is not read as a JSON string; the text GetJson
						// returns is compared directly.
						var result = Settings.GetJson(await httpResponseMessage.Content.ReadAsStringAsync());
						Settings.Message = "";
						// Any result other than "false" or "duplicate" is treated as success.
						if (result != "false" && result != "duplicate")
						{
							await home.DisplayAlert("Potential", Operation == "Add" ? "Material was added successfully" : "Material was updated successfully", "Ok");
							if (await Settings.materialScreen.LoadMaterials())
								ImgBackClick();
						}
						else
						{
							if (result == "duplicate")
								Settings.Message = "Duplicate material entry";
							else
								Settings.Message = "An error occured please try again later";
						}
					}
					catch (Exception)
					{
						Settings.Message = "Please check your internet connection";
					}
					IsReady = true;
					AILoading.IsVisible = AILoading.IsRunning = false;
				}
			}
		}

		/// <summary>
		/// Requires a positive price while the price label is visible. Any failure to read the
		/// price counts as invalid.
		/// </summary>
		private bool IsValidPrice()
		{
			if (!LBItemPrice.IsVisible)
				return true;
			try
			{
				// "12.50" gives 12.5 and passes, while "0" fails. A missing FormattedText or an
				// unparseable span throws and is caught, returning false.
				var price = double.Parse(LBItemPrice.FormattedText.Spans[1].Text);
				if (price > 0)
					return true;
				else
					return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Setting placeholder Text turns every selector back into its unchosen state for the save
		/// checks, and it also empties the item number, price, entries and info block.
		/// </summary>
		public void ResetScreen()
		{
			LBService.Text = "Select Service";
			LBType.Text = "Select Type";
			LBRequestType.Text = "Select Request Type";
			LBCostCenter4.Text = "Select Cost Center 4";
			LBCostCenter5.Text = "Select Cost Center 5";
			LBItemName.Text = "Select Item";
			LBItemNo.Text = "";
			LBItemPrice.Text = "";
			EQuantity.Text = EItemSpecification.Text = "";
			LBInfo.Text = "";
		}
	}
}
