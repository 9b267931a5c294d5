/*
 * Starts the Xamarin.Forms application and decides its first screen. The constructor loads the
 * XAML resources, registers the contact-record data store with DependencyService and forces the
 * light theme. It then registers the Shell navigation routes and loads the tag and district lookup
 * data through Constants. Last, it checks the static login flag to choose between the
 * not-logged-in Shell and the logged-in path.
 */
using TALVITIA.Views;
using TALVITIA.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA
{
    public partial class App :Application 
    {
        /// <summary>
        /// Static, so it defaults to false and the app opens on AppShellNotLogin unless the flag is
        /// set to true before this constructor runs; the constructor reads it only once.
        /// </summary>
        public static bool IsUserLoggedIn { get; set; }

        public App()
        {   
            InitializeComponent();

            // Lets pages and view models resolve the contact-record store through
            // DependencyService instead of constructing it themselves.
            DependencyService.Register<ContactRecordDataStore>();

            // Overrides the device setting, so AppThemeBinding values and theme-dependent
            // resources always resolve to their light variants, even in system dark mode.
            Application.Current.UserAppTheme = OSAppTheme.Light;

            // Routes are registered before MainPage is set, so any navigation started while the
            // first page is built can already resolve these names.
            RegisterRoutes();

            // 加载标签库
            Constants.LoadTags();
            // The tag and district data is loaded before any page is created, so pages built
            // afterwards can use it.
            Constants.LoadDistricts();

            // MainPage is assigned here only when the flag is false; the other branch leaves the
            // starting page to Constants.AppLogin.
            if (!IsUserLoggedIn)
                MainPage = new AppShellNotLogin();
            else
                Constants.AppLogin();
        }

        /// <summary>
        /// Maps each route name to a page type for Shell navigation by name. Each name here matches
        /// its class name, so callers can navigate using either the literal string or nameof of the
        /// page.
        /// </summary>
        void RegisterRoutes()
        {
            Routing.RegisterRoute("Login1Page", typeof(Login1Page));
            Routing.RegisterRoute("Login2Page", typeof(Login2Page));
            Routing.RegisterRoute("Login3Page", typeof(Login3Page));
            Routing.RegisterRoute("Login4Page", typeof(Login4Page));
            Routing.RegisterRoute("Register1Page", typeof(Register1Page));
            Routing.RegisterRoute("Register2Page", typeof(Register2Page));
            Routing.RegisterRoute("Register3Page", typeof(Register3Page));
            Routing.RegisterRoute("Register4Page", typeof(Register4Page));
            Routing.RegisterRoute("Register5Page", typeof(Register5Page));
            Routing.RegisterRoute("Register6Page", typeof(Register6Page));
            Routing.RegisterRoute("ResourceDetailPage", typeof(ResourceDetailPage));
            Routing.RegisterRoute("ProductPage", typeof(ProductPage));
            Routing.RegisterRoute("CreateProductPage", typeof(CreateProductPage));
            Routing.RegisterRoute("ProductDetailPage", typeof(ProductDetailPage));
            Routing.RegisterRoute("CluePage", typeof(CluePage));
            Routing.RegisterRoute("ClueDetailPage", typeof(ClueDetailPage));
            Routing.RegisterRoute("SendPlanPage", typeof(SendPlanPage));
            Routing.RegisterRoute("CreateSendPlanPage", typeof(CreateSendPlanPage));
            Routing.RegisterRoute("SendPlanDetailPage", typeof(SendPlanDetailPage));
            Routing.RegisterRoute("SendLogPage", typeof(SendLogPage));
            Routing.RegisterRoute("CsmDetailPage", typeof(CsmDetailPage));
            Routing.RegisterRoute("AddCustomerPage", typeof(AddCustomerPage));
            Routing.RegisterRoute("CreateCustomerPersonPage", typeof(CreateCustomerPersonPage));
            Routing.RegisterRoute("CreateContactRecordPage", typeof(CreateContactRecordPage));
            Routing.RegisterRoute("AboutPage", typeof(AboutPage));
            Routing.RegisterRoute("LogoffPage", typeof(LogoffPage));
            Routing.RegisterRoute("MyAccountPage", typeof(MyAccountPage));
            Routing.RegisterRoute("MyBillPage", typeof(MyBillPage));
            Routing.RegisterRoute("MyInfoPage", typeof(MyInfoPage));
            Routing.RegisterRoute("MyServiceOrderPage", typeof(MyServiceOrderPage));
            Routing.RegisterRoute("PaymentPage", typeof(PaymentPage));
            Routing.RegisterRoute("PrivacyPolicyPage", typeof(PrivacyPolicyPage));
            Routing.RegisterRoute("ServiceAgreementPage", typeof(ServiceAgreementPage));
            Routing.RegisterRoute("WechatPayPage", typeof(WechatPayPage));
            Routing.RegisterRoute("FeedbackPage", typeof(FeedbackPage));
            Routing.RegisterRoute("CreateFeedbackPage", typeof(CreateFeedbackPage));
            Routing.RegisterRoute("FeedbackDetailPage", typeof(FeedbackDetailPage));
            Routing.RegisterRoute("SendPlanAuditPage", typeof(SendPlanAuditPage));
            Routing.RegisterRoute("SendPlanDetailAuditPage", typeof(SendPlanDetailAuditPage));
            Routing.RegisterRoute("FeedbackReplyPage", typeof(FeedbackReplyPage));
            Routing.RegisterRoute("FeedbackDetailReplyPage", typeof(FeedbackDetailReplyPage));
            Routing.RegisterRoute("DataBoardPage", typeof(DataBoardPage));
            Routing.RegisterRoute("UserPage", typeof(UserPage));
            Routing.RegisterRoute("RegFailPage", typeof(RegFailPage));
            Routing.RegisterRoute("LogPage", typeof(LogPage));
            Routing.RegisterRoute("MisSendLogPage", typeof(MisSendLogPage));
            
        }

        /// <summary>
        /// These lifecycle hooks do nothing, so IsUserLoggedIn is kept only in memory and is not
        /// saved when the app sleeps.
        /// </summary>
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
