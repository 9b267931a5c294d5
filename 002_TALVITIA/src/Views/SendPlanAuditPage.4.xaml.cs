using TALVITIA.Models;
using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [QueryProperty(nameof(ITEMID), nameof(ITEMID))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendPlanAuditPage : TabbedPage
    {
        #region 
        /// <summary>
        /// Set from the ITEMID query parameter during Shell navigation; write-only, so the page
        /// keeps no copy of the ID.
        /// </summary>
        public string ITEMID
        {
            set
            {
                // Every tab gets the same plan ID, so each one loads the same plan.
                this.items.ItemID = value;

                this.agrees.ItemID = value;
                this.clickeds.ItemID = value;
            }
        }
        #endregion
    }
}
