/*
 * Fills a set of bindable text properties for an about screen, once, when the view model is built.
 * The constructor calls LoadData, which copies each text from the shared Constants.CurrentAppInfo
 * into a property whose setter goes through SetProperty, so bound views get change notifications.
 * Nothing reloads the values later, so changes to the app info after construction are not seen
 * here.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Views;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    public class AboutViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the bindable properties below; each is written only through its
        /// property's SetProperty call.
        /// </summary>
        string appTitle;
        string appVersion;
        string aboutDesc1;
        string aboutDesc2;
        string website;
        string mission;
        string slogan;
        string copyright;
        string companyName;

        public ICommand OpenWebCommand { get; }

        public string AppTitle
        {
            get => appTitle;
            set => SetProperty(ref appTitle, value);
        }
        public string AppVersion
        {
            get => appVersion;
            set => SetProperty(ref appVersion, value);
        }
        public string AboutDesc1
        {
            get => aboutDesc1;
            set => SetProperty(ref aboutDesc1, value);
        }
        public string AboutDesc2
        {
            get => aboutDesc2;
            set => SetProperty(ref aboutDesc2, value);
        }
        public string Website
        {
            get => website;
            set => SetProperty(ref website, value);
        }
        public string Mission
        {
            get => mission;
            set => SetProperty(ref mission, value);
        }
        public string Slogan
        {
            get => slogan;
            set => SetProperty(ref slogan, value);
        }
        public string Copyright
        {
            get => copyright;
            set => SetProperty(ref copyright, value);
        }
        public string CompanyName
        {
            get => companyName;
            set => SetProperty(ref companyName, value);
        }

        public AboutViewModel()
        {
            LoadData();
        }

        /// <summary>
        /// Runs synchronously from the constructor. When CurrentAppInfo is null, every property
        /// stays null and no error is raised. Any exception while reading is passed to
        /// ExceptionHelper instead of escaping the constructor.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The app info is read once into a local, so every property is copied from the
                // same object.
                Models.AppInfo appInfo = Constants.CurrentAppInfo;
                if (appInfo != null)
                {
                    this.AppTitle = appInfo.AppTitle;
                    this.Mission = appInfo.Mission;
                    this.Slogan = appInfo.Slogan;
                    // The version shown is the app's own, not the one in the app info.
                    this.AppVersion = Constants.AppVersion;
                    this.AboutDesc1 = appInfo.AboutDesc1;
                    this.AboutDesc2 = appInfo.AboutDesc2;
                    this.Website = appInfo.Website;
                    this.Copyright = appInfo.Copyright;
                    this.CompanyName = appInfo.CompanyName;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

    }
}
