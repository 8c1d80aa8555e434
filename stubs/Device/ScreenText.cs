// Part of the device stand-in: prints what the phone's screen shows as text, numbering every element a user can act on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsNum.XFControls;
using FFImageLoading.Forms;
using Microcharts.Forms;
using SignaturePad.Forms;
using SkiaSharp;
using Xamarin.Forms;

namespace norroRex.Device
{
    public class ScreenText
    {
        readonly StringBuilder text = new StringBuilder();
        public readonly List<object> Numbered = new List<object>();

        public string Print(View content, View popup, Xamarin.Forms.Internals.AlertArguments alert)
        {
            text.Clear();
            Numbered.Clear();
            Walk(content, "");
            if (popup != null)
            {
                text.AppendLine("--- popup ---");
                Walk(popup, "");
            }
            if (alert != null)
            {
                text.AppendLine("--- alert ---");
                Line("", alert.Title);
                Line("", alert.Message);
                Line("", alert.Accept == null ? "(ok) " + alert.Cancel : "(yes) " + alert.Accept + "   (no) " + alert.Cancel);
            }
            return text.ToString();
        }

        void Line(string indent, string line)
        {
            if (!string.IsNullOrWhiteSpace(line)) text.AppendLine(indent + line.Replace("\n", "\n" + indent));
        }

        string Number(object target)
        {
            Numbered.Add(target);
            return "[" + Numbered.Count + "] ";
        }

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        void Walk(Element element, string indent)
        {
            var view = element as View;
            if (view == null || !view.IsVisible || view.Opacity == 0) return;
            string tap() => Tappable(view) ? Number(view) : "";
            switch (view)
            {
                case ListView list:
                    for (int i = 0; i < list.TemplatedItems.Count; i++)
                    {
                        var row = Number(new ListRow(list, i));
                        var start = text.Length;
                        if (list.TemplatedItems[i] is ViewCell cell) Walk(cell.View, indent + "    ");
                        else if (list.TemplatedItems[i] is TextCell textCell) Line(indent + "    ", textCell.Text);
                        // A row of one plain line is printed on the line of its number.
                        var cellText = text.ToString(start, text.Length - start);
                        text.Length = start;
                        if (cellText.Trim().Contains('\n') || cellText.TrimStart().StartsWith("[")) Line(indent, row + "row " + (i + 1) + "\n" + cellText.TrimEnd());
                        else Line(indent, row + cellText.Trim());
                    }
                    break;
                case Label label:
                    Line(indent, tap() + (label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text));
                    break;
                case Button button:
                    Line(indent, Number(button) + "( " + button.Text + " )");
                    break;
                case Entry entry:
                    Line(indent, Number(entry) + (entry.IsEnabled ? "____ " : "(fixed) ") + entry.Placeholder + ": " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text));
                    break;
                case Editor editor:
                    Line(indent, Number(editor) + "____ " + editor.Placeholder + ": " + editor.Text);
                    break;
                case SearchBar search:
                    Line(indent, Number(search) + "search " + search.Placeholder + ": " + search.Text);
                    break;
                case DatePicker date:
                    Line(indent, Number(date) + "date: " + date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d-MMM-yyyy" : date.Format));
                    break;
                case TimePicker time:
                    Line(indent, Number(time) + "time: " + new DateTime(time.Time.Ticks).ToString("HH:mm"));
                    break;
                case Radio radio:
                    Line(indent, tap() + (radio.IsSelected ? "(*) " : "( ) ") + radio.Text);
                    break;
                case CachedImage cached:
                    Picture(indent, view, cached.Source);
                    break;
                case Image image:
                    Picture(indent, view, image.Source);
                    break;
                case WebView web:
                    Line(indent, "web: " + (web.Source as UrlWebViewSource)?.Url);
                    break;
                case ChartView chart:
                    Line(indent, "chart: " + (chart.Chart == null ? "" : string.Join(" ", chart.Chart.Entries.Select(e => e.Value))));
                    break;
                case SignaturePadView pad:
                    Line(indent, Number(pad) + "signature pad: " + pad.Strokes.Count + " strokes");
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning) Line(indent, "(loading...)");
                    break;
                case ScrollView scroll:
                    Walk(scroll.Content, indent);
                    break;
                case ContentView contentView:
                    Walk(contentView.Content, indent);
                    break;
                case Grid grid:
                    if (Tappable(view)) { Line(indent, tap() + "tap:"); indent += "    "; }
                    foreach (var cell in grid.Children.Where(c => c.IsVisible).GroupBy(c => (Grid.GetRow(c), Grid.GetColumn(c))).OrderBy(g => g.Key))
                    {
                        var row = cell.Key.Item1;
                        if (row < grid.RowDefinitions.Count && grid.RowDefinitions[row].Height.IsAbsolute && grid.RowDefinitions[row].Height.Value == 0) continue;
                        // A child with a background of its own covers those added before it in the same cell.
                        var children = cell.ToList();
                        var top = children.FindLastIndex(c => c.BackgroundColor.A > 0);
                        foreach (var child in children.Skip(Math.Max(top, 0))) Walk(child, indent);
                    }
                    break;
                case AbsoluteLayout absolute:
                    if (Tappable(view)) { Line(indent, tap() + "tap:"); indent += "    "; }
                    foreach (var child in absolute.Children.OrderBy(c => AbsoluteLayout.GetLayoutBounds(c).Y).ThenBy(c => AbsoluteLayout.GetLayoutBounds(c).X))
                        Walk(child, indent);
                    break;
                case Layout<View> layout:
                    if (Tappable(view)) { Line(indent, tap() + "tap:"); indent += "    "; }
                    foreach (var child in layout.Children) Walk(child, indent);
                    break;
                default:
                    if (Tappable(view)) Line(indent, tap() + "tap");
                    break;
            }
        }

        /// <summary>Builds the cells of the lists on the screen, as a phone's list does when it lays them out.</summary>
        public static void Realize(Element element)
        {
            switch (element)
            {
                case View view when !view.IsVisible:
                    break;
                case ListView list:
                    for (int i = 0; i < list.TemplatedItems.Count; i++)
                        if (list.TemplatedItems[i] is ViewCell cell) Realize(cell.View);
                    break;
                case ScrollView scroll:
                    Realize(scroll.Content);
                    break;
                case ContentView content:
                    Realize(content.Content);
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children.ToList()) Realize(child);
                    break;
            }
        }

        void Picture(string indent, View view, ImageSource source)
        {
            var name = ImageName(source);
            // Pictures from the app's own resources are shown only where they take a tap.
            if (name != null && (Tappable(view) || name.Contains(' ') || name.Contains('/')))
                Line(indent, (Tappable(view) ? Number(view) : "") + "image " + name);
        }

        public static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case StreamImageSource stream:
                    var resource = ResourceName(stream.Stream, 0);
                    if (resource != null) return resource;
                    try
                    {
                        using (var data = Task.Run(() => stream.Stream(CancellationToken.None)).Result)
                        using (var bitmap = SKBitmap.Decode(data))
                            return "picture " + bitmap.Width + "x" + bitmap.Height;
                    }
                    catch { return "picture ?"; }
                default: return null;
            }
        }

        // ImageSource.FromResource keeps the resource's name in the closure that opens it.
        static string ResourceName(Delegate opener, int depth)
        {
            if (opener?.Target == null || depth > 3) return null;
            foreach (var field in opener.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(opener.Target);
                if (value is string s && s.StartsWith("norroRex.Images.")) return s.Substring("norroRex.Images.".Length);
                if (value is Delegate inner && ResourceName(inner, depth + 1) is string found) return found;
            }
            return null;
        }
    }

    public class ListRow
    {
        public readonly ListView List;
        public readonly int Index;
        public ListRow(ListView list, int index) { List = list; Index = index; }
    }
}
