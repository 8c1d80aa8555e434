/*
 * A cell that draws a row of five star slots across the given width and shows a fractional rating
 * by how much of each active star is exposed. For each slot, the constructor builds an inactive
 * star image and, at the same X position above it, a clipping layout that holds the active star.
 * Setting Rate shows, hides or narrows those clipping layouts. Tapping any star sets Rate to that
 * star's whole number unless IsIndicator is true.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace norroRex
{
    public class RatingBar:ViewCell
    {
        private double w,h;
        private float rate = 0;
        public AbsoluteLayout ALRating;
        public bool IsIndicator = false;
        /// <summary>
        /// Sets the array sizes and the slot width w / MaxRating. Resource names are built from
        /// indexes 1 up to this value.
        /// </summary>
        private int MaxRating = 5;
        CachedImage[] ForgroundStarList;
        CachedImage[] BackgroundStarList;
        AbsoluteLayout[] ALForgroundList;

        public float Rate
        {
            get
            {
                return rate;
            }
            set
            {
                rate = value;
                // Trace for 3.4: Ratefill becomes 3 and RateAdd 0.4, and the increment makes
                // Ratefill 4. Slots 0 to 2 are then full, slot 3 is 0.4 of a slot wide, and slot 4
                // is hidden. For 3.0, slot 3 hides because RateAdd is 0. For 0, every slot hides,
                // and for 5 or more, every slot shows.
                int Ratefill = (int)value;
                float RateAdd = rate - Ratefill;
                Ratefill++;
                for (int i = 0; i < MaxRating; i++)
                {
                    // Resetting the width on every pass stops an earlier partial width from
                    // persisting on a slot that should now be full.
                    ALForgroundList[i].WidthRequest = w / MaxRating;
                    if (i + 1 < Ratefill)
                    {
                        ALForgroundList[i].IsVisible = true;
                    }
                    else if (i + 1 == Ratefill && RateAdd > 0)
                    {
                        ALForgroundList[i].IsVisible = true;
                        ALForgroundList[i].WidthRequest = (w / MaxRating) * RateAdd;
                    }
                    else
                    {
                        ALForgroundList[i].IsVisible = false;
                    }
                }
            }
        }
        public RatingBar(double WidthRequest, double HeightRequest)
        {
            h = HeightRequest;
            w = WidthRequest;
            ALRating = new AbsoluteLayout()
            {
                HeightRequest = HeightRequest,
                WidthRequest = WidthRequest,
            };
            BackgroundStarList = new CachedImage[MaxRating];
            ForgroundStarList = new CachedImage[MaxRating];
            ALForgroundList = new AbsoluteLayout[MaxRating];
            for (int i = 0; i < BackgroundStarList.Length; i++)
            {
                // With a width of 200, each slot is 40 wide, giving X positions of 0, 40, 80, 120
                // and 160.
                double X = i * (WidthRequest / MaxRating);
                BackgroundStarList[i] = new CachedImage()
                {
                    HeightRequest = HeightRequest,
                    WidthRequest = WidthRequest / MaxRating,
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("norroRex.Images.Rating" + (i + 1).ToString() + ".png"),
                };
                ALRating.Children.Add(BackgroundStarList[i], new Point(X, 0));
                ALForgroundList[i] = new AbsoluteLayout()
                {
                    HeightRequest = HeightRequest,
                    WidthRequest = WidthRequest / MaxRating,
                    BackgroundColor = Color.Transparent,
                    IsVisible = false
                };
                // Clipping makes a narrowed container crop its full-width active star instead of
                // squeezing it.
                ALForgroundList[i].IsClippedToBounds = true;
                ForgroundStarList[i] = new CachedImage()
                {
                    HeightRequest = HeightRequest,
                    WidthRequest = WidthRequest / MaxRating,
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("norroRex.Images.Rating" + (i + 1).ToString() + "Active.png"),
                };
                ALForgroundList[i].Children.Add(ForgroundStarList[i], new Point(0, 0));
                ALRating.Children.Add(ALForgroundList[i], new Point(X, 0));
                // A for-loop variable is shared across iterations, so the lambdas need this
                // per-iteration copy. Without it, every tap would pass MaxRating.
                int index = i;
                ForgroundStarList[i].GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        ForgroundStarClick(index);
                    })
                });
                // Hidden foreground layouts cannot be tapped, so the background star takes taps
                // for empty slots too.
                BackgroundStarList[i].GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        ForgroundStarClick(index);
                    })
                });
            }
            View = ALRating;
        }
        private void ForgroundStarClick(int index)
        {
            if (!IsIndicator)
                Rate = index + 1;
        }
    }
}
