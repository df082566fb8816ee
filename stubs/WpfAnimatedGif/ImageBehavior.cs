// Stand-in for WpfAnimatedGif.ImageBehavior (the WpfAnimatedGif package is not served here).
// Only the members the client calls (CaptureFrameControl): an Image given an animated source shows the
// GIF's frames one after the other, composed on the GIF's canvas, through WPF's GifBitmapDecoder and a
// key-frame animation of Image.Source.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    /// <summary>
    /// An Image with no AnimatedSource set keeps whatever Source it had, because Animation_Changed
    /// only runs when one of these two properties changes.
    /// </summary>
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached(
            "AnimatedSource", typeof(ImageSource), typeof(ImageBehavior), new PropertyMetadata(null, Animation_Changed));

        /// <summary>
        /// The default here is a single play, RepeatBehavior(1). In WpfAnimatedGif the default is
        /// an unset RepeatBehavior, which makes the GIF use its own loop count.
        /// </summary>
        public static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached(
            "RepeatBehavior", typeof(RepeatBehavior), typeof(ImageBehavior), new PropertyMetadata(new RepeatBehavior(1), Animation_Changed));

        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.SetValue(AnimatedSourceProperty, value);
        }

        public static void SetRepeatBehavior(Image image, RepeatBehavior value)
        {
            image.SetValue(RepeatBehaviorProperty, value);
        }

        static void Animation_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = d as Image;
            if (image == null)
            {
                return;
            }
            // The running animation is dropped; a null source leaves the image without one.
            image.BeginAnimation(Image.SourceProperty, null);
            var source = image.GetValue(AnimatedSourceProperty) as BitmapImage;
            if (source == null || source.UriSource == null)
            {
                return;
            }
            var animation = MakeAnimation(source.UriSource);
            if (animation == null)
            {
                return;
            }
            animation.RepeatBehavior = (RepeatBehavior)image.GetValue(RepeatBehaviorProperty);
            image.BeginAnimation(Image.SourceProperty, animation);
        }

        /// <summary>One key frame per GIF frame, each drawn over the frames before it as the GIF's disposal says.</summary>
        static ObjectAnimationUsingKeyFrames MakeAnimation(Uri uri)
        {
            var decoder = new GifBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            // A GIF with fewer than two frames gets no animation in this stub, and Image.Source is
            // left untouched. WpfAnimatedGif instead shows such a source as a still image.
            if (decoder.Frames.Count < 2)
            {
                return null;
            }
            BitmapMetadata screen = null;
            try
            {
                screen = decoder.Metadata;
            }
            catch (NotSupportedException)
            {
            }
            int width = Query(screen, "/logscrdesc/Width", decoder.Frames[0].PixelWidth);
            int height = Query(screen, "/logscrdesc/Height", decoder.Frames[0].PixelHeight);
            var animation = new ObjectAnimationUsingKeyFrames();
            var time = TimeSpan.Zero;
            BitmapSource previous = null;
            foreach (var frame in decoder.Frames)
            {
                var metadata = frame.Metadata as BitmapMetadata;
                var rect = new Rect(Query(metadata, "/imgdesc/Left", 0), Query(metadata, "/imgdesc/Top", 0), frame.PixelWidth, frame.PixelHeight);
                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    if (previous != null)
                    {
                        context.DrawImage(previous, new Rect(0, 0, width, height));
                    }
                    context.DrawImage(frame, rect);
                }
                var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                bitmap.Freeze();
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(bitmap, KeyTime.FromTimeSpan(time)));
                // Delay is in hundredths of a second; 0 is shown as 1/10 s, as browsers do.
                int delay = Query(metadata, "/grctlext/Delay", 10);
                time += TimeSpan.FromMilliseconds((delay > 0 ? delay : 10) * 10);
                // Disposal 2 clears the frame's area before the next one, 3 restores what was under it.
                int disposal = Query(metadata, "/grctlext/Disposal", 0);
                if (disposal == 2)
                {
                    var cleared = new DrawingVisual();
                    using (var context = cleared.RenderOpen())
                    {
                        context.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, width, height)), new RectangleGeometry(rect)));
                        context.DrawImage(bitmap, new Rect(0, 0, width, height));
                    }
                    var next = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                    next.Render(cleared);
                    next.Freeze();
                    previous = next;
                }
                else if (disposal != 3)
                {
                    previous = bitmap;
                }
            }
            animation.Duration = time;
            return animation;
        }

        static int Query(BitmapMetadata metadata, string query, int defaultValue)
        {
            try
            {
                var value = metadata?.GetQuery(query);
                return value == null ? defaultValue : Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
