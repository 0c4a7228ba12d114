// Stand-in for SignaturePad.Forms: the package draws through platform renderers, so this view keeps the
// strokes (the headless device adds its touches as strokes) and draws them itself with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        /// <summary>
        /// ClearText, ClearTextColor and CaptionText are only stored here; nothing in this view
        /// draws them, unlike the package's pad, which shows the caption and the clear label on
        /// screen.
        /// </summary>
        public static readonly BindableProperty ClearTextProperty =
            BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), null);

        public static readonly BindableProperty ClearTextColorProperty =
            BindableProperty.Create(nameof(ClearTextColor), typeof(Color), typeof(SignaturePadView), Color.Default);

        public static readonly BindableProperty CaptionTextProperty =
            BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), null);

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        public Color ClearTextColor
        {
            get => (Color)GetValue(ClearTextColorProperty);
            set => SetValue(ClearTextColorProperty, value);
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        // Each stroke is a list of points; a list of one point is a dot.
        public IEnumerable<IEnumerable<Point>> Strokes { get; set; } = Array.Empty<IEnumerable<Point>>();

        public bool IsBlank => Strokes == null || !Strokes.Any(s => s != null && s.Any());

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            if (IsBlank)
                return Task.FromResult<Stream>(null);

            var strokes = Strokes.Where(s => s != null).Select(s => s.ToList()).Where(s => s.Count > 0).ToList();
            var all = strokes.SelectMany(s => s).ToList();
            var margin = Math.Max(StrokeWidth, 1f);
            var left = (float)all.Min(p => p.X) - margin;
            var top = (float)all.Min(p => p.Y) - margin;
            var width = (int)Math.Ceiling(all.Max(p => p.X) - all.Min(p => p.X) + 2 * margin);
            var height = (int)Math.Ceiling(all.Max(p => p.Y) - all.Min(p => p.Y) + 2 * margin);

            var background = BackgroundColor == Color.Default ? Color.White : BackgroundColor;

            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint
            {
                Color = ToSK(StrokeColor),
                StrokeWidth = StrokeWidth,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true,
            })
            {
                canvas.Clear(ToSK(background));
                canvas.Translate(-left, -top);
                foreach (var stroke in strokes)
                {
                    if (stroke.Count == 1)
                    {
                        // A round-capped zero-length line draws a dot of the pen's width.
                        var p = stroke[0];
                        canvas.DrawLine((float)p.X, (float)p.Y, (float)p.X, (float)p.Y, paint);
                        continue;
                    }
                    using var path = new SKPath();
                    path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                    foreach (var p in stroke.Skip(1))
                        path.LineTo((float)p.X, (float)p.Y);
                    canvas.DrawPath(path, paint);
                }
            }

            using var image = SKImage.FromBitmap(bitmap);
            var skFormat = format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png;
            using var data = image.Encode(skFormat, 100);
            Stream stream = new MemoryStream(data.ToArray());
            return Task.FromResult(stream);
        }

        static SKColor ToSK(Color c) =>
            new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
    }
}
