using Xamarin.Forms;

namespace TALVITIA.Components
{
    /// <summary>
    /// The list of the plan audit tabs.
    /// </summary>
    public class MyListview : ListView
    {
    }
}
