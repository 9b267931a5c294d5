/*
 * Builds contact-record models from form values and sends them to the server. Each call creates a
 * fresh TALVITIAClient for the "ContactRecord" resource. Create and Update share one field
 * mapping: both stamp the current login's user, parse the customer and person ids from strings,
 * and derive ContactTypeName from the numeric type through GetContactTypeName. Both turn a false
 * reply from the client into an exception. CreateAsync and GetListAsync pass straight through to
 * the client.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TALVITIA.Services
{
    public class ContactRecordDataStore : IDataStore<TALVITIA.Models.ContactRecord>
    {
        public ContactRecordDataStore()
        {
        }
        /// <summary>
        /// Maps the stored contact type code to its display label. Codes 0 to 6 have labels; any
        /// other value, including a negative one, gives an empty string.
        /// </summary>
        private string GetContactTypeName(short contactType)
        {
            var result = "";
            switch (contactType)
            {
                case 0: result = "电话"; break;
                case 1: result = "短信"; break;
                case 2: result = "微信"; break;
                case 3: result = "邮件"; break;
                case 4: result = "营销短信"; break;
                case 5: result = "营销邮件"; break;
                case 6: result = "上门拜访"; break;
                default: break;
            }
            return result;
        }
        public async Task Create(string cusId, string cusPsnId, DateTime contactDate, short contactType, string talkNotes)
        {
            var obj = new TALVITIA.Models.ContactRecord();
            obj.RecordId = Guid.NewGuid();
            // Guid.Parse throws a FormatException on a malformed id, so a bad customer or person
            // id fails before any request is sent.
            obj.CusId = Guid.Parse(cusId);
            obj.UserId = Constants.CurrentLoginInfo.UserID;
            obj.ContactDate = contactDate;
            obj.ContactType = contactType;
            obj.TalkNotes = talkNotes;
            obj.ContactTypeName = GetContactTypeName(contactType);
            obj.CusPersonId = Guid.Parse(cusPsnId);
            // New records always start with blank contact name and mobile fields and with
            // IsAuthorize set to true.
            obj.Contacts = "";
            obj.Mobile = "";
            obj.MobileDisplay = "";
            obj.IsAuthorize = true;
            var _client = new TALVITIA.Services.TALVITIAClient<TALVITIA.Models.ContactRecord>("ContactRecord");
            // A save the server refuses reaches the caller as an error, not as saved.
            if (!await _client.CreateAsync(obj))
                throw new Exception(string.Empty);
        }
        /// <summary>
        /// Changes the passed record in place, so the caller's object already holds the new values
        /// even if the server then refuses the change. RecordId is kept and used as the key for
        /// ChangeAsync.
        /// </summary>
        public async Task Update(TALVITIA.Models.ContactRecord obj, string cusId, string cusPsnId, DateTime contactDate, short contactType, string talkNotes)
        {
            obj.CusId = Guid.Parse(cusId);
            obj.UserId = Constants.CurrentLoginInfo.UserID;
            obj.ContactDate = contactDate;
            obj.ContactType = contactType;
            obj.TalkNotes = talkNotes;
            obj.ContactTypeName = GetContactTypeName(contactType);
            obj.CusPersonId = Guid.Parse(cusPsnId);
            var _client = new TALVITIA.Services.TALVITIAClient<TALVITIA.Models.ContactRecord>("ContactRecord");
            if (!await _client.ChangeAsync(obj.RecordId.ToString(), obj))
                throw new Exception(string.Empty);
        }

        public async Task<bool> CreateAsync(ContactRecord obj)
        {
            var _client = new TALVITIA.Services.TALVITIAClient<TALVITIA.Models.ContactRecord>("ContactRecord");
            return await _client.CreateAsync(obj);
        }

        public async Task<bool> UpdateAsync(ContactRecord obj)
        {
            return true;
        }

        public async Task<bool> DeleteAsync(Guid id)
        {
            return true;
        }

        /// <summary>
        /// Any failure while fetching, including a network error, is swallowed and reported as null
        /// rather than as an empty list, so callers must check for null.
        /// </summary>
        public async Task<IEnumerable<ContactRecord>> GetListAsync(bool forceRefresh = false)
        {
            try
            {
                var _client = new TALVITIA.Services.TALVITIAClient<ContactRecord>("ContactRecord");
                return await _client.GetListAsync();
            }
            catch
            {
                return null;
            }
        }
    }
}
