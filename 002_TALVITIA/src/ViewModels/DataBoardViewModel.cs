/*
 * Holds the text for a data board page. The constructor keeps the page, creates a client for the
 * "Log" resource and starts LoadData, which fetches the "DataBoard" string into DataBoardString
 * for binding.
 */
using System;
using Xamarin.Forms;
using TALVITIA.Models;
using System.Text;
using TALVITIA.Services;
using TALVITIA.Views;
using System.Text.Json;

namespace TALVITIA.ViewModels
{
    [QueryProperty("FuncId", "FuncId")]
    public class DataBoardViewModel : BaseViewModel
    {
        #region 变量
        TALVITIAClient<Log> _client;
        DataBoardPage _page;

        string dataBoardString;
        #endregion

        #region 属性
        /// 数据看板
        public string DataBoardString
        {
            get { return dataBoardString; }
            set { SetProperty(ref dataBoardString, value); }
        }
        #endregion

        public DataBoardViewModel(DataBoardPage page)
        {
            _page = page;

            _client = new TALVITIAClient<Log>("Log");
            LoadData();
        }

        /// 加载数据
        public async void LoadData()
        {
            try
            {
                // LoadData is async void, so the constructor returns before this finishes. A
                // failed request goes to the shared exception handler and leaves DataBoardString
                // unchanged.
                DataBoardString = await _client.GetString("DataBoard");
            }
            catch(Exception ex)
            {
                Core.ExceptionHelper.HandlingExceptions(ex);
            }
        }
    }
}
