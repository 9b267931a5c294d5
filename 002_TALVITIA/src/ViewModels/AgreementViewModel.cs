/*
 * Has no logic of its own; it only accepts the FuncId navigation query.
 */
using TALVITIA.Core;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    public class AgreementViewModel : BaseViewModel
    {
        public AgreementViewModel()
        {

        }
    }
}
