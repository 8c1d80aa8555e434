/*
 * Builds a sign-in screen entirely in code. A Grid holds a fixed-height top bar above a scrolling
 * AbsoluteLayout, and in that layout the logo, a hidden company entry, the user name and password
 * entries, a show/hide toggle, two radio choices, a sign-in label and a register/forgot link sit
 * at absolute points. Those points come from the given width and height, with a y cursor that
 * moves down one row at a time. Taps on these controls swap the radio selection, toggle password
 * masking, or replace home.Content with another screen held on Settings. Sign-in looks up the
 * company and stores its data in Settings.cash, then posts the login to that company's web service
 * and turns the reply into a message in Settings.Message or a logged-in user.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Xamarin.Forms;

using Newtonsoft.Json;
using FFImageLoading.Forms;

using AsNum.XFControls;

namespace norroRex
{
	public class LogInScreen
	{
		/// <summary>
		/// Root view: row 0 holds MenuBar and row 1 holds Scroll, which wraps Container.
		/// </summary>
		public Grid MainLayout;
		private AbsoluteLayout Container;
		public ScrollView Scroll = new ScrollView();

		private Color MainColor = Color.White;
		private Color CustomLabelColor = Color.Black;
		private Color ButtonColor = Settings.DarkColor;

		public HomePage home;

		/// <summary>
		/// Screen size that every absolute position in InitializeComponents is computed from.
		/// </summary>
		private int w, h;

		private Entry ECompany, EUserName, EPassword;
		private Radio RCustomer, REmployee;

		private CustomLabel LBShowPassword, BTLogIn, LBForgotPassword, LBTop;

		private CachedImage ImgLogo;

		private Point BTLogInLocation;
		private ActivityIndicator AILoading;
		private Point AILoadingLocation;

		/// <summary>
		/// Set to false while a sign-in request is running, so repeated taps on Sign In do not
		/// start overlapping requests.
		/// </summary>
		private bool IsReady = true;

		private AbsoluteLayout MenuBar;

		public LogInScreen(int w, int h, HomePage home)
		{
			this.home = home;

			this.w = w;
			this.h = h;

			MainLayout = new Grid
			{
				RowSpacing = 0,
				BackgroundColor = MainColor,
			};

			Container = new AbsoluteLayout
			{
				WidthRequest = w,
				BackgroundColor = MainColor
			};

			// Must run before the rows are defined, because the first row's height is read from
			// LBTop and MenuBar is added below, and both are created here.
			InitializeComponents();

			Scroll.Content = Container;

			// Row 0 takes the top bar height (23 * 2 + 20 = 66), and row 1 takes the remaining
			// space for the scrolling form.
			MainLayout.RowDefinitions.Add(new RowDefinition { Height = LBTop.HeightRequest });
			MainLayout.RowDefinitions.Add(new RowDefinition());

			MainLayout.Children.Add(Scroll, 0, 1);
			MainLayout.Children.Add(MenuBar, 0, 0);

			Settings.SetFont(ref Container);

			// LBTop sits in MenuBar rather than Container, so it gets its font directly.
			LBTop.FontFamily = Settings.EnglishFontFamily;

		}

		private void InitializeComponents()
		{
			double fontsize = Settings.FontSize;
			int rowHeight = 45;

			// Form fields span two thirds of the screen and are centred by x below; for example, w
			// = 360 gives width = 240 and x = 60.
			double width = (double)w * 2 / 3;

			int SmallRowHeight = 23;

			MenuBar = new AbsoluteLayout
			{
				BackgroundColor = Color.White,
				WidthRequest = w,
				HeightRequest = SmallRowHeight * 2 + 20
			};

			LBTop = new CustomLabel
			{
				WidthRequest = w,
				HeightRequest = SmallRowHeight * 2 + 20,
				TextColor = Color.White,
				FontSize = fontsize + 2,
				Text = "",
				BackgroundColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold
			};

			MenuBar.Children.Add(LBTop, new Point(0, 0));

			ImgLogo = new CachedImage()
			{
				HeightRequest = 250,
				WidthRequest = 250
			};

			ImgLogo.Aspect = Aspect.Fill;
			ImgLogo.Source = ImageSource.FromResource("norroRex.Images.Logo.png");

			Container.Children.Add(ImgLogo, new Point((w - 250) / 2, 0));

			Settings.Message = "";

			// Starts the form so that an estimated block (top bar, five button heights and one
			// label height) is vertically centred; for example, with h = 640, ButtonHeight 50 and
			// CustomLabelheight 30, y = (640 - 346) / 2 = 147.
			double y = (h - (LBTop.HeightRequest + Settings.ButtonHeight *5 + Settings.CustomLabelheight)) / 2;

			// When the block is taller than the screen, y would be zero or negative, so the form
			// starts 20 units down instead.
			y = y > 0 ? y : 20;
                
			double x = (w - width) / 2;

			// Hidden and pre-filled, so the company check in BTLogIn_Clicked passes and the preset
			// value is the one sent to SelectCompanyAsync; it still takes up the first row.
			ECompany = new Entry
			{
				WidthRequest = width,
				HeightRequest = rowHeight,
				TextColor = CustomLabelColor,
				FontSize = fontsize,
				Placeholder = "Company Id",
				Text = "Potential",
				HorizontalTextAlignment = TextAlignment.Start,
				BackgroundColor = Color.White,
				IsVisible = false

			};

			Point companypoint = new Point(x, y );

			Container.Children.Add(ECompany, companypoint);

			EUserName = new Entry
			{
				WidthRequest = width,
				HeightRequest = rowHeight,
				TextColor = CustomLabelColor,
				FontSize = fontsize,
				Placeholder = "Email or Mobile Number",
				Text = "",
				HorizontalTextAlignment = TextAlignment.Start,
				BackgroundColor = Color.White
			};

			y += rowHeight;

			Point userNamePoint = new Point(x, y );

			Container.Children.Add(EUserName, userNamePoint);

			EPassword = new Entry
			{
				WidthRequest = width,
				HeightRequest = rowHeight,
				TextColor = CustomLabelColor,
				FontSize = fontsize,
				FontFamily = Settings.EnglishFontFamily,
				Placeholder = "Password",
				Text = "",
				IsPassword = true,
				BackgroundColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Start
			};

			y += rowHeight;

			Point paswordpoint = new Point(x, y );

			Container.Children.Add(EPassword, paswordpoint);

			LBShowPassword = new CustomLabel
			{
				WidthRequest = 50,
				HeightRequest = rowHeight,
				TextColor = Settings.UnFocusColor,
				FontSize = fontsize - 2,
				Text = "Show",
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
			};

			// Since w - x equals x + width, this puts the 50-wide label flush with the right edge
			// of the password field; for example, 360 - (60 + 50) = 250 = 60 + 240 - 50.
			Point showPaswordpoint = new Point(w - (x + 50), y-1);

			Container.Children.Add(LBShowPassword, showPaswordpoint);

			RCustomer = new Radio
			{
				Text = "Tenant",
				IsSelected = true,
				TextAlignment = TextAlignment.Start,
				WidthRequest = EPassword.WidthRequest / 2,
				HeightRequest = SmallRowHeight
			};

			// Radios go one row below the password field plus a 5-unit gap, each half the field
			// width, with Employee placed right after Tenant.
			y += 5 + rowHeight;

			Point RCustomerPoint = new Point(x + 5, y );

			Container.Children.Add(RCustomer, RCustomerPoint);

			REmployee = new Radio
			{
				Text = "Employee",
				IsSelected = false,
				TextAlignment = TextAlignment.Start,
				WidthRequest = EPassword.WidthRequest / 2,
				HeightRequest = SmallRowHeight
			};

			Point REmployeePoint = new Point(x + REmployee.WidthRequest + 5, y );

			Container.Children.Add(REmployee, REmployeePoint);

			SetImagesForRadio();

			BTLogIn = new CustomLabel
			{
				WidthRequest = width / 2,
				HeightRequest = rowHeight,
				TextColor = Color.White,
				BackgroundColor = Settings.AppColor,
				FontSize = fontsize,
				Text = "Sign In",
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, 0, 0, 0),
			};

			// The clipping Frame with CornerRadius 10 gives the label-based button its rounded
			// corners.
			Frame BTLogInContainer = new Frame
			{
				HeightRequest = BTLogIn.HeightRequest,
				WidthRequest = BTLogIn.WidthRequest,
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				HasShadow = false,
				IsClippedToBounds = true,
				CornerRadius = 10,
				Content = BTLogIn,
			};

			y += rowHeight;

			// Shifting by a quarter of the field width centres the half-width button under the
			// fields; for example, 60 + 60 = 120 for a 120-wide button in a 240-wide field.
			BTLogInLocation = new Point(x + width/4, y );

			Container.Children.Add(BTLogInContainer, BTLogInLocation);

			LBForgotPassword = new CustomLabel
			{
				WidthRequest = width,
				HeightRequest = SmallRowHeight,
				TextColor = Settings.AppColor,
				FontSize = fontsize,
				Text = "Register/Forgot Password?",
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
			};


			y += 5 + rowHeight;

			Point ForgotPasswordPoint = new Point(x, y );

			Container.Children.Add(LBForgotPassword, ForgotPasswordPoint);

			// The buttons and radios here are labels or custom views, so taps are wired through
			// TapGestureRecognizer commands.
			BTLogIn.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					BTLogIn_Clicked();
				})
			});

			LBForgotPassword.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					LBForgotPasswordClick();
				})
			});

			LBShowPassword.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					LBShowPasswordClick();
				})
			});

			// Lets the loading indicator follow the scroll offset.
			Scroll.Scrolled += Scroll_Scrolled;

			AILoading = new ActivityIndicator
			{
				WidthRequest = w,
				Color = Color.Blue,
				IsRunning = false,
			};

			// Places the indicator roughly at mid-screen, pulled up by the top bar height plus 30.
			AILoadingLocation = new Point(0, h / 2 - (LBTop.HeightRequest + 30));

			Container.Children.Add(AILoading, AILoadingLocation);

			REmployee.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					REmployeeClick();
				})
			});

			RCustomer.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					RCustomerClick();
				})
			});

		}

		private void SetImagesForRadio()
		{
			RCustomer.OnImg = ImageSource.FromResource("norroRex.Images.On.png");
			RCustomer.OffImg = ImageSource.FromResource("norroRex.Images.Off.png");

			REmployee.OnImg = ImageSource.FromResource("norroRex.Images.On.png");
			REmployee.OffImg = ImageSource.FromResource("norroRex.Images.Off.png");
		}

		/// <summary>
		/// Acts only when Tenant is not already selected, so a second tap cannot leave both radios
		/// off, and it restores the shorter user-name hint.
		/// </summary>
		private void RCustomerClick()
		{
			if (RCustomer.IsSelected == false)
			{
				RCustomer.IsSelected = true;
				REmployee.IsSelected = false;
				EUserName.Placeholder = "Email or Mobile Number";
			}
		}

		/// <summary>
		/// Mirror of RCustomerClick; employees may also sign in with a user name, so the hint says
		/// so.
		/// </summary>
		private void REmployeeClick()
		{
			if (REmployee.IsSelected == false)
			{
				REmployee.IsSelected = true;
				RCustomer.IsSelected = false;
				EUserName.Placeholder = "Email or Mobile Number or User Name";
			}
		}

		private void LBShowPasswordClick()
		{
			if (EPassword.IsPassword)
			{
				EPassword.IsPassword = false;
				LBShowPassword.Text = "Hide";
			}
			else
			{
				EPassword.IsPassword = true;
				LBShowPassword.Text = "Show";
			}

		}

		/// <summary>
		/// Offsetting by ScrollY keeps the indicator at the same visible spot while the form
		/// scrolls.
		/// </summary>
		void Scroll_Scrolled(object sender, ScrolledEventArgs e)
		{
			AILoading.TranslationY = e.ScrollY;
		}


		/// <summary>
		/// Removing and re-adding the indicator puts it last in Container, so it draws above the
		/// other children, at its stored location; nothing happens if it is absent.
		/// </summary>
		private void RedrawAILoading()
		{
			if (Container.Children.Contains(AILoading))
			{
				Container.Children.Remove(AILoading);
				Container.Children.Add(AILoading, AILoadingLocation);
			}

		}

		private void LBForgotPasswordClick()
		{
			home.Content = Settings.forgotPassword.MainLayout;
		}

		private async void BTLogIn_Clicked()
		{

			bool Valid = false;

			// The first failing check sets the message; a one-character user name passes the empty
			// check but fails the length check below it.
			if (ECompany.Text.Length < 1)
			{
				Settings.Message = "Please Enter Company Id";
			}
			else if (EUserName.Text.Length < 1)
			{
				Settings.Message = "Please Enter Your Email Or Phone Number";
			}
			else if (EPassword.Text.Length < 1)
			{
				Settings.Message = "Please Enter Password";
			}
			else if (EUserName.Text.Length < 2)
			{
				Settings.Message = "Please Enter Correct Email Or Phone Number";
			}
			else
			{
				Valid = true;
			}

			// If validation fails, nothing is sent and only Settings.Message changes.
			if (Valid == true && IsReady)
			{
				IsReady = false;
				AILoading.IsRunning = true;
				// A null result falls through to the incorrect Company Id message.
				Company selCompany = await Settings.SelectCompanyAsync(ECompany.Text);

				if (selCompany != null)
				{
					try
					{
						// The company's service URL and database names are cached and saved first,
						// because the login request below reads them from Settings.cash.
						Settings.cash.SelectedCompany = selCompany;
						Settings.cash.WebServiceUrl = selCompany.WebServiceUrl;

						Settings.cash.CompanyLogo = selCompany.CompanyLogo;
						Settings.cash.DBName = selCompany.DBName;
						Settings.cash.BaseDBName = selCompany.BaseDBName;
						Settings.SaveCash();

						var Login = new Login
						{
							CompanyId = selCompany.CompanyId,
							UserName = EUserName.Text,
							Password = EPassword.Text,
							UserType = RCustomer.IsSelected == true ? "Customer" : "Employee",
							AppKey = Settings.AppKey,
							BaseDBName = Settings.cash.BaseDBName,
							DBName = Settings.cash.DBName
						};

						string content = JsonConvert.SerializeObject(Login);

						// The serialized login travels as a single form field named "Content".
						var httpContent = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("Content", content)});

						var response = await Settings.httpClient.PostAsync(new Uri(Settings.cash.WebServiceUrl + "/Login"), httpContent);

						// A non-success status throws, and any exception in this block, including
						// a failed deserialization, ends in the catch with the connection message.
						response.EnsureSuccessStatusCode();

						string js = await response.Content.ReadAsStringAsync();

						string r = Settings.GetJson(js);

						Settings.Message = "";

						// Fixed reply strings map to error messages, and any other reply is parsed
						// as a User.
						switch (r)
						{
							case "no rows":
								Settings.Message = "User is not found";
								break;
							case "Wrong Password":
								Settings.Message = "Password is not correct please check your password or reset it using \"Forgot Passord\"";
								break;
							case "false":
								Settings.Message = "An error occured please try again later";
								break;
							default:

								User user = JsonConvert.DeserializeObject<User>(r);

								if (RCustomer.IsSelected == true)
								{
									// Tenant

									Settings.cash.DBName = Settings.cash.SelectedCompany.DBName;
									Settings.cash.SelectedCompany.CompanyName = Settings.cash.SelectedCompany.CompanyName;
									Settings.SaveCash();
								}

								Point userLocation = new Point(0, 0);
								// A location is requested only for non-customer users whose Exp5
								// is not "false".
								if (user.UserType != "Customer" && user.Exp5 != "false")
								{
									userLocation = await Settings.GetUserLocation();
								}

								// A (0, 0) point is taken to mean no location was obtained; break
								// leaves the switch, and the flags are reset again afterwards.
								if (userLocation.X == 0 && userLocation.Y == 0 && user.UserType != "Customer" && user.Exp5 != "false")
								{
									Settings.Message = "Please open location";
									AILoading.IsRunning = false;
									IsReady = true;
									break;
								}
                                else
                                {
									// App data is loaded only when nothing is cached yet.
									if (Settings.AppData == null)
                                    {
										await Settings.LoadAppDataAsync();
                                    }
                                }

								user.CompanyId = selCompany.CompanyId;

								Settings.cash.user = user;

								Settings.cash.LoggedIn = true;

								Settings.SaveCash();
								// When Exp7 is "1", the user goes to the reset-password screen
								// with cleared fields and their RecordId; otherwise they go to the
								// main page with their role.
								if (user.Exp7 == "1")
								{
									home.Content = Settings.resetPassword.MainLayout;
									Settings.resetPassword.EPassword.Text = "";
									Settings.resetPassword.ERepeatPassword.Text = "";

									Settings.resetPassword.RecordId = user.RecordId;
								}
								else
								{
									home.Content = Settings.mainPage.MainLayout;

									Settings.mainPage.ResetImageListAsync(user.UserRole);
								}

								break;
						}

					}
					catch
					{
						Settings.Message = "Please check your internet connection";
					}
					// Reached after every switch case and after the catch, so the button is usable
					// again and the spinner stops.
					IsReady = true;
					AILoading.IsRunning = false;

				}
				else 
				{
					Settings.Message = "Company Id is not correct please contact your support for more information about Company Id";
					IsReady = true;
					AILoading.IsRunning = false;
				}
			}

		}

	}
}
