// Stand-in for the Rg.Plugins.Popup package, which no registry here serves: only the members TALVITIA calls.
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown above the current page. PopupNavigation keeps it on the popup stack; the
    /// device host shows the top of that stack.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(BaseAnimation), typeof(PopupPage), null);

        /// <summary>
        /// How the content moves in when pushed and out when popped; null means no animation.
        /// </summary>
        public BaseAnimation Animation
        {
            get { return (BaseAnimation)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        /// <summary>
        /// False lets the back button close the popup (the host pops it).
        /// </summary>
        protected override bool OnBackButtonPressed() => false;
    }
}
