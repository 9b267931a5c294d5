// Stand-in for the Rg.Plugins.Popup package, which no registry here serves: only the members TALVITIA calls.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// A popup animation. PopupNavigation calls Preparing before the page is shown, Appearing
    /// after it is shown and Disappearing before it is removed.
    /// </summary>
    public abstract class BaseAnimation
    {
        /// <summary>Milliseconds the content takes to come in (and, since the app names no other, to go out).</summary>
        public uint DurationIn { get; set; } = 200;

        /// <summary>Easing on the way in; XAML names it as in Easing's type converter, e.g. "BounceOut".</summary>
        public Easing EasingIn { get; set; }

        public abstract void Preparing(View content, PopupPage page);

        public abstract Task Appearing(View content, PopupPage page);

        public abstract Task Disappearing(View content, PopupPage page);
    }

    /// <summary>
    /// Scales the content from ScaleIn to 1 while it slides in from PositionIn; on the way out it
    /// scales to ScaleOut and slides towards PositionOut.
    /// </summary>
    public class ScaleAnimation : BaseAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;

        public double ScaleIn { get; set; } = 1;

        public double ScaleOut { get; set; } = 1;

        public override void Preparing(View content, PopupPage page)
        {
            content.Scale = ScaleIn;
            Offset(PositionIn, page, out double x, out double y);
            content.TranslationX = x;
            content.TranslationY = y;
        }

        public override Task Appearing(View content, PopupPage page)
        {
            return MoveTo(content, 1, 0, 0, EasingIn);
        }

        public override Task Disappearing(View content, PopupPage page)
        {
            Offset(PositionOut, page, out double x, out double y);
            return MoveTo(content, ScaleOut, x, y, EasingIn);
        }

        Task MoveTo(View content, double scale, double x, double y, Easing easing)
        {
            // Nothing to move: finish at once instead of waiting out the duration.
            if (content.Scale == scale && content.TranslationX == x && content.TranslationY == y)
            {
                return Task.CompletedTask;
            }
            return Task.WhenAll(
                content.ScaleTo(scale, DurationIn, easing),
                content.TranslateTo(x, y, DurationIn, easing));
        }

        /// <summary>
        /// Where the content stands off screen for a position: one page size away on that side.
        /// A page not laid out yet (size -1) has no offset.
        /// </summary>
        static void Offset(MoveAnimationOptions position, PopupPage page, out double x, out double y)
        {
            double width = page.Width > 0 ? page.Width : 0;
            double height = page.Height > 0 ? page.Height : 0;
            x = 0;
            y = 0;
            switch (position)
            {
                case MoveAnimationOptions.Left:
                    x = -width;
                    break;
                case MoveAnimationOptions.Right:
                    x = width;
                    break;
                case MoveAnimationOptions.Top:
                    y = -height;
                    break;
                case MoveAnimationOptions.Bottom:
                    y = height;
                    break;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    /// <summary>The side a popup's content comes in from or goes out to.</summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}
