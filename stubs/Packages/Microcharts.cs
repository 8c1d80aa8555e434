// Stand-in for Microcharts and Microcharts.Forms, which no registry here serves: the chart and its entries held for the device stand-in to print.
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value)
        {
            Value = value;
        }
        public float Value { get; }
        public SKColor Color { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<Entry> Entries { get; set; }
    }

    public class RadialGaugeChart : Chart
    {
    }
}

namespace Microcharts.Forms
{
    public class ChartView : View
    {
        public Chart Chart { get; set; }
        public bool IgnorePixelScaling { get; set; }
    }
}
