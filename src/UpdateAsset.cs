/*
 * Builds an add-or-edit asset form and posts it to the web service. The form is a Grid with a
 * fixed title bar row above a scrolling AbsoluteLayout of entries, two tap-to-select labels and
 * Continue/Cancel buttons. Callers set Operation first, which blanks the form through the Asset
 * setter, and then may set Asset to fill it for editing; Picture replaces the shown image with raw
 * bytes. Tapping the image picks a photo and hands it to the shared image cropper, while the
 * labels open SelectionPopup lists built from the app data and show the choice when the popup
 * closes. Continue validates the fields, serializes them with the session and database names into
 * JSON form content, and on success returns to the asset screen through the shared page stack.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace norroRex
{
	public class UpdateAsset
	{
		/// <summary>
		/// Screen width and height passed to the constructor; every position and size below is
		/// computed from them.
		/// </summary>
		int w, h;
		public Grid MainLayout;
		public ScrollView Scroll = new ScrollView();
		AbsoluteLayout Container;
		HomePage home;
		AbsoluteLayout MenuBar;
		CachedImage ImgBack;
		CustomLabel LBTop;
		CachedImage ImgAsset;
		readonly Color MainColor = Settings.MainColor, CustomLabelColor = Color.Black, ButtonColor = Settings.DarkColor;
		readonly ImageSource ImgAddImage = ImageSource.FromResource("norroRex.Images.AddImage.png");
		Entry EAssetNo, EAssetName, EAssetValue, ESerialNo, EModel;
		CustomLabel LBLocation, LBCostCenter1;
		Entry ERemarks;
		Button BTContinue, BTCancel;
		/// <summary>
		/// Content width w - 20, leaving a 10-unit margin on each side of the entries and labels.
		/// </summary>
		int width;
		ActivityIndicator AILoading;
		Point AILoadingLocation;
		/// <summary>
		/// Cleared while a save request is in flight, so a second Continue tap during the await is
		/// ignored.
		/// </summary>
		bool IsReady = true;

		AssetDetails asset;
		public AssetDetails Asset
		{
			get
			{
				return asset;
			}
			set
			{
				// Every field is cleared first so values from a previous asset never linger, and a
				// value shorter than two characters then keeps its placeholder.
				asset = value;

				ResetScreen();

				// The image string goes through ImageSource's implicit conversion from string; one
				// character or less falls back to the add-image placeholder.
				ImgAsset.Source = value.Image.Length > 1 ? value.Image : ImgAddImage;
				EAssetNo.Text = value.AssetNo;
				EAssetName.Text = value.AssetName;
				ESerialNo.Text = value.SerialNo;
				EModel.Text = value.Model;
				EAssetValue.Text = value.AssetValue;
				// Location and cost center keep the grey prompt set by ResetScreen unless the
				// value has at least two characters.
				if (value.CostCenter1.Length > 1)
				{
					LBCostCenter1.FormattedText = Settings.SetFormattedText("Cost Center 1: ", value.CostCenter1, Color.Blue, Color.Black);
				}
				if (value.Location.Length > 1)
				{
					LBLocation.FormattedText = Settings.SetFormattedText("Location: ", value.Location, Color.Blue, Color.Black);
				}
				ERemarks.Text = value.Remarks;
			}
		}

		string operation = "Add";
		public string Operation
		{
			get
			{
				return operation;
			}
			set
			{
				// Any value other than exactly "Add" is treated as an edit, which locks the asset
				// number entry.
				if (value == "Add")
				{
					LBTop.Text = "Add Asset";
					EAssetNo.IsEnabled = true;
				}
				else
				{
					LBTop.Text = "Edit Asset";
					EAssetNo.IsEnabled = false;
				}
				// Clears the stored picture and assigns a blank AssetDetails, so setting Operation
				// wipes the form; assign Asset after Operation, not before, or its values are
				// lost.
				picture = new byte[0];
				Asset = new AssetDetails() { AssetName = "", AssetNo = "", AssetValue = "", CostCenter1 = "", Image = "", Location = "", Model = "", RecordId = "", Remarks = "", SerialNo = "" };
				operation = value;
			}
		}

		byte[] picture = new byte[0];
		public byte[] Picture
		{
			get
			{
				return picture;
			}
			set
			{
				// Stored even when null or empty, but only a non-empty array changes the displayed
				// image.
				picture = value;
				if (value != null)
				{
					if (value.Length > 0)
					{
						ImgAsset.ClearValue(FFImageLoading.Forms.CachedImage.SourceProperty);
						// The factory reads the picture field each time it runs and wraps it in a
						// new MemoryStream, so every load of this source gets its own stream.
						ImgAsset.Source = ImageSource.FromStream(() =>
						{
							return new MemoryStream(picture);
						});
					}
				}
			}
		}
		/// <summary>
		/// InitializeComponents has to run before the scroll content and grid rows are set, because
		/// the title row height comes from LBTop; with menuHeight 23 that row is 43 units and row 1
		/// takes the rest.
		/// </summary>
		public UpdateAsset(int w, int h, HomePage home)
		{
			home.BackgroundColor = CustomLabelColor;
			this.home = home;
			this.w = w;
			this.h = h;
			Container = new AbsoluteLayout { WidthRequest = w, BackgroundColor = MainColor };

			InitializeComponents();

			Scroll.Content = Container;

			MainLayout = new Grid { RowSpacing = 0 };
			MainLayout.BackgroundColor = Settings.MainColor;
			MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
			MainLayout.RowDefinitions.Add(new RowDefinition());

			MainLayout.Children.Add(Scroll, 0, 1);
			MainLayout.Children.Add(MenuBar, 0, 0);

			Settings.SetFont(ref Container);
			LBTop.FontFamily = Settings.EnglishFontFamily;
		}
		/// <summary>
		/// Places every control at absolute points, adding to previousHeight as it goes down; with
		/// w = 400 the image is 133 square at (133.5, 10), the asset number entry starts at y =
		/// 148, and each later entry sits 45 lower.
		/// </summary>
		void InitializeComponents()
		{
			double FontSize = Settings.FontSize;
			int entryHeight = 45;
			width = w - 20;
			int menuHeight = 23;
			MenuBar = new AbsoluteLayout()
			{
				BackgroundColor = Settings.DarkColor,
				WidthRequest = w,
				HeightRequest = menuHeight + 20,
			};
			LBTop = new CustomLabel()
			{
				WidthRequest = w,
				HeightRequest = menuHeight + 20,
				TextColor = Color.White,
				FontSize = FontSize + 2,
				Text = "Add Asset",
				BackgroundColor = Settings.AppColor,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
			};
			MenuBar.Children.Add(LBTop, new Point(0, 0));

			ImgBack = new CachedImage
			{
				Aspect = Aspect.AspectFill,
				Source = ImageSource.FromResource("norroRex.Images.Back.png"),
				WidthRequest = LBTop.HeightRequest - 10,
				HeightRequest = LBTop.HeightRequest - 10
			};
			// The icon is 10 units smaller than the 43-unit bar, so placing it at (5, 5) centres
			// it vertically.
			MenuBar.Children.Add(ImgBack, new Point(5, 5));

			double previousHeight = 0;

			ImgAsset = new CachedImage
			{
				WidthRequest = w / 3,
				HeightRequest = w / 3,
				Aspect = Aspect.AspectFill,
				Source = ImgAddImage
			};
			previousHeight += 10;
			Container.Children.Add(ImgAsset, new Point((w - ImgAsset.WidthRequest) / 2, previousHeight));

			EAssetNo = new Entry()
			{
				WidthRequest = width,
				HeightRequest = entryHeight,
				Text = "",
				Placeholder = "Asset No",
				FontSize = FontSize,
				BackgroundColor = Color.White,
			};

			previousHeight += ImgAsset.HeightRequest + 5;
			Container.Children.Add(EAssetNo, new Point(10, previousHeight));

			EAssetName = new Entry()
			{
				WidthRequest = width,
				HeightRequest = entryHeight - 2,
				Text = "",
				Placeholder = "Asset Name",
				FontSize = FontSize,
				BackgroundColor = Color.White,
			};

			previousHeight += entryHeight;
			Container.Children.Add(EAssetName, new Point(10, previousHeight));

			EAssetValue = new Entry()
			{
				WidthRequest = width,
				HeightRequest = entryHeight - 2,
				Text = "",
				Placeholder = "Asset Value",
				Keyboard = Keyboard.Numeric,
				FontSize = FontSize,
				BackgroundColor = Color.White,
			};

			previousHeight += entryHeight;
			Container.Children.Add(EAssetValue, new Point(10, previousHeight));

			ESerialNo = new Entry()
			{
				WidthRequest = width,
				HeightRequest = entryHeight - 2,
				Text = "",
				Placeholder = "Serial No",
				FontSize = FontSize,
			};

			previousHeight += entryHeight;
			Container.Children.Add(ESerialNo, new Point(10, previousHeight));

			EModel = new Entry()
			{
				WidthRequest = width,
				HeightRequest = entryHeight - 2,
				Text = "",
				Placeholder = "Model",
				FontSize = FontSize,
				BackgroundColor = Color.White,
			};

			previousHeight += entryHeight;
			Container.Children.Add(EModel, new Point(10, previousHeight));

			ERemarks = new Entry()
			{
				WidthRequest = width,
				HeightRequest = entryHeight,
				FontSize = FontSize,
				Text = "",
				Placeholder = "Remarks",
				BackgroundColor = Color.White,
			};

			previousHeight += entryHeight;
			Container.Children.Add(ERemarks, new Point(10, previousHeight));

			// The two selection labels step by CustomLabelheight + 5 rather than by entryHeight.
			previousHeight += entryHeight;
			LBLocation = new CustomLabel()
			{
				WidthRequest = width,
				HeightRequest = Settings.CustomLabelheight + 5,
				Text = "Select Location",
				TextColor = Settings.UnFocusColor,
				FontSize = FontSize,
				VerticalTextAlignment = TextAlignment.Center,
			};
			Container.Children.Add(LBLocation, new Point(10, previousHeight));

			previousHeight += Settings.CustomLabelheight + 5;
			LBCostCenter1 = new CustomLabel()
			{
				WidthRequest = width,
				HeightRequest = Settings.CustomLabelheight + 5,
				Text = "Select Cost Center 1",
				TextColor = Settings.UnFocusColor,
				FontSize = FontSize,
				VerticalTextAlignment = TextAlignment.Center,
			};
			Container.Children.Add(LBCostCenter1, new Point(10, previousHeight));

			// With width 380 each button is 390 / 2 - 1 = 194 wide; Continue sits at x 5 and
			// Cancel at 5 + 194 + 2 = 201, leaving 5 units on the right.
			BTContinue = new Button()
			{
				WidthRequest = (width + 10) / 2.0 - 1,
				HeightRequest = entryHeight,
				TextColor = Color.White,
				BackgroundColor = Settings.AppColor,
				FontSize = FontSize,
				Text = "Continue",
			};
			previousHeight += Settings.CustomLabelheight + 5;
			Container.Children.Add(BTContinue, new Point(5, previousHeight));

			BTCancel = new Button()
			{
				WidthRequest = (width + 10) / 2.0 - 1,
				HeightRequest = entryHeight,
				TextColor = Color.White,
				BackgroundColor = Settings.DarkColor,
				FontSize = FontSize,
				Text = "Cancel"
			};
			Container.Children.Add(BTCancel, new Point(5 + BTCancel.WidthRequest + 2, previousHeight));

			BTContinue.Clicked += BTContinue_Clicked;
			BTCancel.Clicked += BTCancel_Clicked;

			ImgAsset.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => ImgAssetClickAsync())
			});
			LBLocation.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => LBLocationClickAsync())
			});
			LBCostCenter1.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => LBCostCenter1ClickAsync())
			});
			ImgBack.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => ImgBackClick())
			});

			Scroll.Scrolled += Scroll_Scrolled;

			// Added last so it lies above the form; with h = 800 and the 43-unit title bar its y
			// is 400 - 103 = 297.
			AILoading = new ActivityIndicator { WidthRequest = w, Color = Color.Blue, IsRunning = false };
			AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 60));
			Container.Children.Add(AILoading, AILoadingLocation);
		}
		/// <summary>
		/// The picked photo is copied into memory before the using declaration disposes the plugin
		/// file at method end, and the platform IImageResource supplies its pixel size. A zero
		/// width or height is rejected with a message. The cropper's layout then replaces the home
		/// page content, and any exception ends the tap silently.
		/// </summary>
		async Task ImgAssetClickAsync()
		{
			try
			{
				await CrossMedia.Current.Initialize();
				using Plugin.Media.Abstractions.MediaFile mediaFile = await CrossMedia.Current.PickPhotoAsync();
				if (mediaFile == null)
				{
					return;
				}
				var memoryStream = new MemoryStream();
				using (var stream = mediaFile.GetStream()) stream.CopyTo(memoryStream);

				var size = DependencyService.Get<IImageResource>().GetSize(mediaFile.Path);
				MediaFile result = new MediaFile
				{
					Height = (int)size.Height,
					Width = (int)size.Width,
					Source = memoryStream
				};
				if (result.Width == 0 || result.Height == 0)
				{
					Settings.Message = "Please choose another picture";
					return;
				}
				Settings.imageCropper.Type = "AssetImage";
				Settings.imageCropper.MediaFile = result;
				home.Content = Settings.imageCropper.MainLayout;
			}
			catch (Exception)
			{
				return;
			}
		}
		/// <summary>
		/// Builds the popup list from the location descriptions in order, mapping a null
		/// description to an empty string. Disappearing is subscribed only after the push
		/// completes, and each tap creates a new popup, so each popup gets the handler once.
		/// </summary>
		async Task LBLocationClickAsync()
		{
			SelectionPopup popup = new SelectionPopup(w, h, home) { Tag = "Location" };
			string[] list = new string[Settings.AppData.AssetLocationList.Length];
			for (int i = 0; i < list.Length; i++)
			{
				list[i] = Settings.AppData.AssetLocationList[i].Description ?? "";
			}
			popup.SelectionList = list;
			await home.Navigation.PushPopupAsync(popup);
			popup.Disappearing += SelectionPopup_DisappearingAsync;
		}
		/// <summary>
		/// Same flow as the location picker, tagged CostCenter1 so the shared handler updates the
		/// other label.
		/// </summary>
		async Task LBCostCenter1ClickAsync()
		{
			SelectionPopup popup = new SelectionPopup(w, h, home) { Tag = "CostCenter1" };
			string[] list = new string[Settings.AppData.CostCenter1List.Length];
			for (int i = 0; i < list.Length; i++)
			{
				list[i] = Settings.AppData.CostCenter1List[i].Description ?? "";
			}
			popup.SelectionList = list;
			await home.Navigation.PushPopupAsync(popup);
			popup.Disappearing += SelectionPopup_DisappearingAsync;
		}
		/// <summary>
		/// An empty SelectedItem leaves both labels unchanged; otherwise the popup's Tag picks the
		/// label to update, and an unknown tag does nothing.
		/// </summary>
		async void SelectionPopup_DisappearingAsync(object sender, EventArgs e)
		{
			SelectionPopup popup = (SelectionPopup)sender;
			if (popup.SelectedItem != "")
			{
				switch (popup.Tag)
				{
					case "Location":
						LBLocation.FormattedText = Settings.SetFormattedText("Location: ", popup.SelectedItem, Color.Blue, Color.Black);
						break;
					case "CostCenter1":
						LBCostCenter1.FormattedText = Settings.SetFormattedText("Cost Center 1: ", popup.SelectedItem, Color.Blue, Color.Black);
						break;
					default:
						break;
				}
			}
		}
		/// <summary>
		/// Moves the indicator down by the scroll offset so it stays at the same spot in the
		/// visible area while the form scrolls.
		/// </summary>
		void Scroll_Scrolled(object sender, ScrolledEventArgs e)
		{
			AILoading.TranslationY = e.ScrollY;
		}
		/// <summary>
		/// Re-adding the indicator at its original point moves it to the end of the children, which
		/// AbsoluteLayout draws on top; nothing happens if it is not in the container.
		/// </summary>
		void RedrawAILoading()
		{
			if (Container.Children.Contains(AILoading))
			{
				Container.Children.Remove(AILoading);
				Container.Children.Add(AILoading, AILoadingLocation);
			}
		}
		void ImgBackClick()
		{
			home.SendBackButtonPressed();
		}
		/// <summary>
		/// Pops one entry from the shared page stack before the home page refreshes; a successful
		/// save pops two.
		/// </summary>
		void BTCancel_Clicked(object sender, EventArgs e)
		{
			Settings.PageStack.Pop();
			home.RefreshContent();
		}
		async void BTContinue_Clicked(object sender, EventArgs e)
		{
			// isValid is true only when asset number and name are present and the value is empty
			// or numeric.
			bool isValid = false;
			// Parse output only; for example "12.5" passes, "abc" gets the invalid value message,
			// and an empty value passes, with TryParse using the current culture.
			double x;
			if (EAssetNo.Text.Length < 1)
			{
				Settings.Message = "Please Enter Asset No";
			}
			else if (EAssetName.Text.Length < 1)
			{
				Settings.Message = "Please Enter Asset Name";
			}
			else if (!double.TryParse(EAssetValue.Text, out x))
			{
				if (EAssetValue.Text != "")
				{
					Settings.Message = "Please Enter Valid Asset Value";
				}
				else
				{
					isValid = true;
				}
			}
			else
			{
				isValid = true;
			}
			if (isValid)
			{
				// The guard and the indicator are restored after both success and any caught
				// exception.
				if (IsReady)
				{
					IsReady = false;
					AILoading.IsRunning = true;
					try
					{
						if (Asset == null)
						{
							Asset = new AssetDetails();
						}
						// Remarks are written into the held asset before the request, so they stay
						// even if the save fails.
						Asset.Remarks = ERemarks.Text;
						string cachedImage = "";
						// When the upper-cased source text names a UriImageSource, no image bytes
						// are sent; otherwise Picture goes as base64, except that a
						// StreamImageSource with an empty Picture also sends an empty string.
						string imageString = ImgAsset.Source.ToString().ToUpper();
						if (!imageString.Contains("URIIMAGESOURCE"))
						{
							if (!imageString.Contains("STREAMIMAGESOURCE") || Picture.Length != 0)
								cachedImage = Convert.ToBase64String(Picture);
						}
						AddUpdateAsset addUpdateAsset = new AddUpdateAsset()
						{
							RecordId = Asset.RecordId,
							CachedImage = cachedImage,
							AssetName = EAssetName.Text,
							AssetNo = EAssetNo.Text,
							SerialNo = ESerialNo.Text,
							AssetValue = EAssetValue.Text,
							Model = EModel.Text,
							CostCenter1 = LBCostCenter1.Text != null ? "" : LBCostCenter1.FormattedText.Spans[1].Text,
							Location = LBLocation.Text != null ? "" : LBLocation.FormattedText.Spans[1].Text,
							Remarks = ERemarks.Text,
							Operation = Operation,
							UserName = Settings.cash.user.UserName,
							AppKey = Settings.AppKey,
							BaseDBName = Settings.cash.BaseDBName,
							DBName = Settings.cash.DBName
						};

						string json = JsonConvert.SerializeObject(addUpdateAsset);
						// The whole JSON travels as a single form field named Content.
						var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
						{
							new KeyValuePair<string, string>("Content",json)
						});

						HttpResponseMessage response = await Settings.httpClient.PostAsync(new Uri($"{Settings.cash.WebServiceUrl}/AddUpdateAsset"), content);
						// A non-success status throws into the catch, which reports a connection
						// problem.
						response.EnsureSuccessStatusCode();
						string result = Settings.GetJson(await response.Content.ReadAsStringAsync());
						Settings.Message = "";
						// Any reply other than "false" or "duplicate" counts as success.
						if (result != "false" && result != "duplicate")
						{
							await home.DisplayAlert("Potential", Operation == "Add" ? "Asset was added successfully" : "Asset was updated successfully", "Ok");
							if (operation == "Add")
							{
								// After an add, the asset screen is reset to its top level, its
								// row 2 is collapsed and its list is reloaded; only a successful
								// reload pops two pages and shows that screen.
								Settings.assetScreen.RecordIdStack.Clear();
								Settings.assetScreen.RecordIdStack.Push("Current");
								Settings.assetScreen.MainLayout.RowDefinitions[2].Height = 0;
								if (await Settings.assetScreen.LoadAssets(true))
								{
									Settings.PageStack.Pop();
									Settings.PageStack.Pop();
									home.Content = Settings.assetScreen.MainLayout;
								}
								else
								{
									Settings.Message = "An error occured please try again later";
								}
							}
							else
							{
								Settings.PageStack.Pop();
								Settings.PageStack.Pop();
								// On an edit, a reply other than "true" is stored as the asset's
								// new image value.
								if (result != "true")
								{
									Asset.Image = result;
								}
								Asset.AssetName = addUpdateAsset.AssetName;
								Asset.AssetValue = addUpdateAsset.AssetValue;
								Asset.CostCenter1 = addUpdateAsset.CostCenter1;
								Asset.Location = addUpdateAsset.Location;
								Asset.Model = addUpdateAsset.Model;
								Asset.Remarks = addUpdateAsset.Remarks;
								Asset.SerialNo = addUpdateAsset.SerialNo;
								// Self-assignment makes the AssetList setter run again with the
								// edited asset in place.
								Settings.assetScreen.AssetList = Settings.assetScreen.AssetList;
								home.Content = Settings.assetScreen.MainLayout;
							}
						}
						else
						{
							if (result == "duplicate")
							{
								Settings.Message = "Duplicate Entery Please Change Asset No";
							}
							else
							{
								Settings.Message = "An error occured please try again later";
							}
						}
					}
					catch (Exception)
					{
						Settings.Message = "Please check your internet connection";
					}
					IsReady = true;
					AILoading.IsRunning = false;
				}
			}
		}
		/// <summary>
		/// Returns every entry to empty, the image to the add placeholder, and both labels to grey
		/// prompts; the picture bytes are left as they are.
		/// </summary>
		public void ResetScreen()
		{
			EAssetNo.Text = "";
			EAssetName.Text = "";
			EAssetValue.Text = "";
			ESerialNo.Text = "";
			EModel.Text = "";
			ImgAsset.Source = ImgAddImage;
			LBLocation.TextColor = Settings.UnFocusColor;
			LBLocation.Text = "Select Location";
			LBCostCenter1.TextColor = Settings.UnFocusColor;
			LBCostCenter1.Text = "Select Cost Center 1";
			ERemarks.Text = "";
		}
	}
}
