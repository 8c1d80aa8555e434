/*
 * Builds the rules screen in code with the same layout as the about screen. A colored bar with a
 * centered "RULES" title and a back image sits over a scroll view, whose padded stack holds one
 * long formatted block of numbered tenancy clauses and a blue acceptance sentence. Order matters
 * in the constructor: the stack must exist before InitializeComponents adds to it, and the bar
 * must exist before the grid sizes its first row from it. The finished two-row grid is exposed
 * through MainLayout, and the back image forwards a back press to the HomePage passed in.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;

namespace norroRex
{
    /// <summary>
    /// Every view is built once in the constructor; after that, only the two tap commands run.
    /// </summary>
    public class RulesScreen
    {
        /// <summary>
        /// w drives every width on the screen: the stack at w and both labels at w - 40. h is kept
        /// beside it.
        /// </summary>
        int w, h;

        /// <summary>
        /// Exists from field initialization but stays empty until the constructor sets its Content
        /// to the filled stack.
        /// </summary>
        public ScrollView Scroll = new ScrollView() { BackgroundColor = Settings.MainColor };


        /// <summary>
        /// Public entry point for this screen: row 0 holds the bar at its fixed height and row 1
        /// holds the scroll view.
        /// </summary>
        public Grid MainLayout;

        StackLayout Container;

        /// <summary>
        /// Kept so the back image can forward presses to it.
        /// </summary>
        HomePage home;
        Color MainColor = Settings.MainColor;
        Color CustomLabelColor = Color.Black;

        AbsoluteLayout MenuBar;

        FFImageLoading.Forms.CachedImage ImgBack;
        CustomLabel LBTop, LBRules;

        public RulesScreen(int w, int h, HomePage home)
        {
            this.home = home;
            // Turns the host page's background black, the value held in CustomLabelColor; the grid
            // drawn on it uses Settings.MainColor instead.
            home.BackgroundColor = CustomLabelColor;
            this.w = w;
            this.h = h;

            // Padding of 20 on both sides leaves w - 40 for content, which is the width both
            // labels request. Spacing puts 20 units between the clause block and the acceptance
            // line.
            Container = new StackLayout
            {
                WidthRequest = w,
                BackgroundColor = Settings.MainColor,
                Padding = new Thickness(20, 20, 20, 20),
                Spacing = 20
            };

            // Runs between creating the stack and defining the grid rows, because it needs
            // Container to exist and it creates MenuBar, whose HeightRequest the first row reads.
            InitializeComponents();

            // The scroll view takes the stack as its only child, so the long clause block scrolls
            // while the bar in the other row stays fixed.
            Scroll.Content = Container;

            MainLayout = new Grid { RowSpacing = 0, BackgroundColor = Settings.MainColor };
            // Gives the first row an absolute height taken from the bar, e.g.
            // Settings.CustomLabelheight 30 makes a 50-unit row. The second, default row is
            // star-sized and fills the rest.
            MainLayout.RowDefinitions.Add(new RowDefinition { Height = MenuBar.HeightRequest });
            MainLayout.RowDefinitions.Add(new RowDefinition());

            // Row 1 is for the scroll view and row 0 for the bar; the order of these two Add calls
            // does not change placement, since the views sit in different rows.
            MainLayout.Children.Add(Scroll, 0, 1);
            MainLayout.Children.Add(MenuBar, 0, 0);
        }

        private void InitializeComponents()
        {
            // The bar is the label height plus 20; the back image below is 10 units smaller and
            // inset by 5, which centers it vertically.
            MenuBar = new AbsoluteLayout
            {
                BackgroundColor = Settings.AppColor,
                WidthRequest = w,
                HeightRequest = Settings.CustomLabelheight + 20
            };

            // Fills the full bar width and height, so the centered title sits in the middle of the
            // bar whatever the back image occupies at the left.
            LBTop = new CustomLabel
            {
                WidthRequest = w,
                HeightRequest = MenuBar.HeightRequest,
                TextColor = Color.White,
                FontSize = Settings.FontSize + 5,
                Text = "RULES",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Settings.AppColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Added before the back image, so the image is drawn above this label.
            MenuBar.Children.Add(LBTop, new Point(0, 0));

            ImgBack = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,

                Source = ImageSource.FromResource("norroRex.Images.Back.png"),
                DownsampleToViewSize = true,
                BitmapOptimizations = true
            };
            // For example, a 50-unit bar yields a 40x40 image; with AspectFit the artwork is
            // scaled inside that square without cropping.
            ImgBack.WidthRequest = ImgBack.HeightRequest = MenuBar.HeightRequest - 10;
            MenuBar.Children.Add(ImgBack, new Point(5, 5));

            // The empty Text is only a starting value; the visible content comes from
            // FormattedText, assigned just below.
            LBRules = new CustomLabel
            {
                WidthRequest = w - 40,
                TextColor = Color.Black,
                FontSize = Settings.FontSize + 2,
                Text = "",
                BackgroundColor = Settings.MainColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            Container.Children.Add(LBRules);

            LBRules.HorizontalTextAlignment = TextAlignment.Start;
            // A single span carries every clause, with blank lines between clauses and a tab after
            // most numbers. Its FontSize of base plus 1 applies to that text instead of the
            // label's base plus 2.
            LBRules.FormattedText = new FormattedString
            {
                Spans ={
                        new Span {
                            // Color and font family are set on the span itself, so the clause text
                            // does not depend on the label's own TextColor.
                            FontSize = Settings.FontSize + 1 ,
                            ForegroundColor = Color.Black,
                            FontFamily = Settings.EnglishFontFamily,
                            Text = "1.\tThe tenant acknowledges that he has received the leased property in good condition and free from defects and the tenant undertakes to restore the leased property to its original conditions as he had received it at the start of the tenancy contract. And in case of any damages, the tenant shall make necessary repairs regardless of their costs or the cost will be deducted from unit security deposit amount.\r\n\r\n2.\tThe tenant undertakes to handover the leased property empty and clean. Otherwise, the security deposit will be fully deducted. \r\n\r\n3.\tIf a tenant wishes to make any repairs / changes to the subject of tenancy, he shall do so at his expense with a notice to and permission from Landlord /Lessor.\r\n\r\n4.\tAt the time of vacating the Tenant undertakes not to remove anything fixed or nailed on wall, such as electric wires, water pipes, sanitary fixtures etc, which could result damages to the leased property after removal. \r\n\r\n5.\tThe tenant undertakes to pay all taxes levied by the govt. on the subject of tenancy such as municipal or other govt. taxes applicable now or in future. \r\n\r\n6.  A) The tenant should not sublease all or any part of the leased property to subtenant unless he has obtained approval or permission of the Landlord / Lessor.\r\n\r\nB) If the tenant subleased the leased property at the consent of the landlord / Lessor, the new tenant must follow the first tenant with respect to all rights and obligations resulting from the original contract.\r\n\r\nC) If the tenancy contract concluded between the original tenant and the Landlord / Lessor is terminated, and then the Landlord / Lessor shall be entitled to terminate the contract with the second tenant and recover the leased property.\r\n\r\n7.\t If a tenant wishes to terminate this contract prior to its expiry, he shall pay three months’ rent (except in Sharjah, the tenant must pay 30 % of the remaining period amount as administrative fees to Harborview Properties. \r\n\r\n8.\tThis tenancy agreement shall be terminated automatically if the tenant prejudiced his obligation with respect to payment of rental till the date of vacating the unit or in case of using the leased unit for a purpose other than what appropriated.\r\n\r\n9.\tThe tenant should not move his furniture or belongings from the leased premises during the contract period or when it expired, unless there is a written permission from the Landlord / Lessor, or a clearance in case of leaving.\r\n\r\n10.\tIf the tenant wishes to Add/Remove/Modify all or any part of ( Tenant Name, Sponsor name, Trade name, partner, activity, manager, investor, and, ....etc.), then this tenancy contract will be cancelled and considered NULL & VOID, and the Tenant will have to pay the penalty of Termination/Cancellation fees mentioned in Clause No. (6) . Also the landlord/Lessor have full right to accept or refuse/reject of such changes, where it is considered to be as a new contract with amended terms, conditions, rent increment, new commission and security deposit. \r\n\r\n11.\tWater and electricity consumption shall be charged to the tenant.\r\n\r\n12.\tThe tenant not allowed installing dishes (satellite) anywhere in the building.  In case of violation of owner’s right, owner has right to remove it without any notice.\r\n\r\n13.\tThe tenant undertakes to get DEWA/FEWA/SEWA final bill of electricity and water and delivered to Landlord / Lessor when vacating the leased property. And any financial dues, unpaid rent, fines, bills including electricity, water, cooling or any other bills and any damages or defects in the premises, will be deducted from the security deposit, based on the inspection report submitted by the maintenance department.\r\n\r\n14.\t If car parking is rented/given , then the car is under the responsibility of the tenant , and the tenant is committed to use the located parking position, otherwise the landlord/Lessor have right to cancel the car parking.\r\n\r\n15.\tThe tenant is not allowed to keep any pets in the building/unit.\r\n\r\n16.\tThe tenant undertakes to insure the contents of the premises against damages and risks such as fire, hail-storm and any other unexpected natural disasters.. The landlord  and/or his agent/Lessor will not be responsible for any accident / injury / loss of property or loss of life.\r\n\r\n17.\tThe tenant must pay AED (100) daily to Harborview Properties as administrative fees for the delay of the renewal if the tenant fails to renew the tenancy contract after the expiry date.\r\n\r\n18.\tIf any cheque returned from the bank for any reason, The tenant must pay AED (1,000) to Harborview Properties administrative fees.\r\n\r\n19.\t.If a tenant violates any of the conditions hereof, Landlord / Lessor may request him to vacate the premises instantly and a tenant loses his rights hereunder.\r\n\r\n20.\t  In case of conflict between the Arabic text and the English text in this contract, the Arabic text will be considered by the both parties as the legally binding text."
                    },
                }
            };

            // The acceptance sentence; its tap handler does nothing.
            var LBAcceptance = new CustomLabel
            {
                WidthRequest = w - 40,
                TextColor = Color.Blue,
                FontSize = Settings.FontSize + 4,
                Text = "The tenant undertakes to work in accordance with this Rules / Terms & Conditions.",
                BackgroundColor = Settings.MainColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
            };
            // Appended after the clause block, so it appears at the bottom of the scroll content,
            // below a 20-unit gap.
            Container.Children.Add(LBAcceptance);
            // The recognizer wraps the handler in a Command, so each tap calls LBAcceptanceClick
            // with no parameter.
            LBAcceptance.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    LBAcceptanceClick();
                })
            }

            );

            // The back image gets its own recognizer, separate from the acceptance label's, and it
            // is attached last.
            ImgBack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ImgBackClick();
                })
            });
        }

        private void LBAcceptanceClick()
        {

        }

        private void ImgBackClick()
        {
            // Passes the press to the host page; where the user lands afterwards is decided by
            // that page's back handling, not here.
            home.SendBackButtonPressed();
        }
    }
}
