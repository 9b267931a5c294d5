using Xamarin.Forms;
namespace TALVITIA.Views
{
	public partial class SendPlanDetailAuditPage : ContentPage
	{
		/// <summary>
		/// Code-behind only builds the XAML; page logic lives elsewhere.
		/// </summary>
		public SendPlanDetailAuditPage()
		{
			// Must run first so XAML-named elements exist before use.
			InitializeComponent();
		}
	}
}
