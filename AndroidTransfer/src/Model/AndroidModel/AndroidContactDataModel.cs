/*
 * Holds one Android contact as bindable state and converts it to and from HttpContactModel
 * records. ToLocalContactModel fills the fields and label/value collections from a record, and
 * ToAddLocalContactsModel merges a second record into what is already loaded.
 * ToSeverceContactModel builds an outgoing record from the edited collections, while
 * AddContactModel and CreateContactEntity work from the raw record kept in ContactData.
 * SaveAsOutLookContact writes the loaded values into an Outlook ContactItem and saves it. The
 * conversions share the collections and the name fields, so the load methods must run before any
 * of the export methods.
 */
using AdHttpCommLibrary.Model;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using ToolsHelper.Tool;

namespace AndroidTransfer.Model.AndroidModel
{
    /// <summary>
    /// IsNeedAdd and OnPropertyChanged are used here but declared in AndroidBaseDataModel, so their
    /// behaviour beyond the calls shown lives in the base class.
    /// </summary>
    public class AndroidContactDataModel : AndroidBaseDataModel
    {
        private string _id;
        private string _note;
        private bool _isImage;

        private string _lastName;

        private string _firstName;

        private string _namePrefix;

        private string _middleName;

        private string _displayName;

        private string _namePostfix;

        private byte[] _contactPhoto;

        private string _structuredName;

        /// <summary>
        /// Each ContactListModel collection below is either null or non-empty once
        /// ToLocalContactModel returns, because that method nulls any list left with no items.
        /// ToAddLocalContactsModel does not null them, so after it runs a list can be empty when
        /// every incoming value was empty.
        /// </summary>
        private ObservableCollection<ContactListModel> _phoneData;

        private ObservableCollection<ContactListModel> _emailData;

        private ObservableCollection<ContactListModel> _websiteData;

        private ObservableCollection<ContactListModel> _imData;

        private ObservableCollection<ContactListModel> _addressData;

        private ObservableCollection<ContactListModel> _eventData;

        private ObservableCollection<ContactListModel> _relationData;

        private BitmapSource _headImageSource;

        public bool isDefaultHeadImage = true;

        private string _nickName = "";

        private string _companyName = "";

        private string _contactName;

        private string _jobDescription;

        private string _cachesNote = "";
        private string _cachesNickName = "";
        private string _cachesDisplayName = "";
        private string _cachesJobDescription = "";

        public bool companyDelete;
        public bool noteDelete;
        public bool contactNameDelete;

        public delegate void AndroidContactDataModelIsCheckedChangedHandle(bool? isChecked);
        /// <summary>
        /// Raised from the IsChecked setter on every assignment, including when the value is
        /// unchanged, and before the IsChecked property notification. Handlers always receive a
        /// non-null bool, even though the delegate takes bool?.
        /// </summary>
        public event AndroidContactDataModelIsCheckedChangedHandle AndroidContactDataModelIsCheckedChangedEvent;
 
        public AndroidContactDataModel()
        {

        }

        private string _deviceNumber;

        public string DeviceNumber
        {
            get { return this._deviceNumber; }
            set { this._deviceNumber = value; }
        }

        /// <summary>
        /// Raw record behind this contact. ToLocalContactModel falls back to it on refresh, and
        /// AddContactModel and CreateContactEntity read from it instead of from the edited
        /// collections.
        /// </summary>
        private HttpContactModel _contectsData;

        /// <summary>
        /// Setting this only stores the record and calls OnPropertyChanged. Nothing is copied into
        /// the other fields until ToLocalContactModel runs.
        /// </summary>
        public HttpContactModel ContactData
        {
            get
            {
                return _contectsData;
            }
            set
            {
                _contectsData = value;
                OnPropertyChanged("ContactData");
            }
        }
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _rowId;
        public string RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }


        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                _note = value;
                OnPropertyChanged("Note");
            }
        }
        public string CachesNote
        {
            get { return _cachesNote; }
            set { _cachesNote = value; }
        }

        public bool IsImage
        {
            get { return _isImage; }
            set
            {
                _isImage = value;
                OnPropertyChanged("IsImage");
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public string NickName
        {
            get
            {
                return _nickName;
            }
            set
            {
                _nickName = value;
                OnPropertyChanged("NickName");
            }
        }
        public string CachesNickName
        {
            get { return _cachesNickName; }
            set { _cachesNickName = value; }
        }


        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }

        }

        public string NamePrefix
        {
            get
            {
                return _namePrefix;
            }
            set
            {
                _namePrefix = value;
                OnPropertyChanged("NamePrefix");
            }
        }

        public string MiddleName
        {
            get
            {
                return _middleName;
            }
            set
            {
                _middleName = value;
                OnPropertyChanged("MiddleName");
            }
        }


        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public string CachesDisplayName
        {
            get { return _cachesDisplayName; }
            set { _cachesDisplayName = value; }
        }

        public string NamePostfix
        {
            get
            {
                return _namePostfix;
            }
            set
            {
                _namePostfix = value;
                OnPropertyChanged("NamePostfix");
            }
        }

        /// <summary>
        /// The setter does not call OnPropertyChanged, so a binding on ContactPhoto is not told
        /// when the bytes are replaced.
        /// </summary>
        public byte[] ContactPhoto
        {
            get
            {
                return this._contactPhoto;
            }
            set
            {
                _contactPhoto = value;

            }
        }

        public string StructuredName
        {
            get
            {
                return _structuredName;
            }
            set
            {
                _structuredName = value;
                OnPropertyChanged("StructuredName");
            }
        }
        public ObservableCollection<ContactListModel> PhoneData
        {
            get
            {
                return _phoneData;
            }
            set
            {
                _phoneData = value;
                OnPropertyChanged("PhoneData");
            }
        }
        public ObservableCollection<ContactListModel> EmailData
        {
            get
            {
                return _emailData;
            }
            set
            {
                _emailData = value;
                OnPropertyChanged("EmailData");
            }
        }

        public ObservableCollection<ContactListModel> WebsiteData
        {
            get
            {
                return _websiteData;
            }
            set
            {
                _websiteData = value;
                OnPropertyChanged("WebsiteData");
            }
        }

        public ObservableCollection<ContactListModel> ImData
        {
            get
            {
                return _imData;
            }
            set
            {
                _imData = value;
                OnPropertyChanged("ImData");
            }
        }

        public ObservableCollection<ContactListModel> AddressData
        {
            get
            {
                return _addressData;
            }
            set
            {
                _addressData = value;
                OnPropertyChanged("AddressData");
            }
        }

        public ObservableCollection<ContactListModel> EventData
        {
            get
            {
                return _eventData;
            }
            set
            {
                _eventData = value;
                OnPropertyChanged("EventData");
            }
        }
        public ObservableCollection<ContactListModel> RelationData
        {
            get
            {
                return _relationData;
            }
            set
            {
                _relationData = value;
                OnPropertyChanged("RelationData");
            }
        }


        public BitmapSource HeadImageSource
        {
            get
            {
                return _headImageSource;
            }
            set
            {
                _headImageSource = value;
                OnPropertyChanged("HeadImageSource");
            }
        }

        private string _headImgPath;
        public string HeadImgPath
        {
            get
            {
                return _headImgPath;
            }
            set
            {
                _headImgPath = value;
            }
        }


        /// <summary>
        /// Unlike most properties here, neither setter calls OnPropertyChanged, so bindings are not
        /// refreshed when CompanyName is assigned.
        /// </summary>
        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }

        public string ContactName
        {
            get
            {
                return _contactName;
            }
            set
            {
                // A null is stored as a single space. Because of this, later string.IsNullOrEmpty
                // checks on ContactName see " " as non-empty, and the name-building branches in
                // the two load methods behave differently for null and "" inputs.
                value = value == null ? " " : value;
                _contactName = value;
                OnPropertyChanged("ContactName");
            }
        }

        public string JobDescription
        {
            get
            {
                return _jobDescription;
            }
            set
            {
                _jobDescription = value;
                OnPropertyChanged("JobDescription");
            }
        }

        public string CachesJobDescription
        {
            get { return _cachesJobDescription; }
            set { _cachesJobDescription = value; }
        }

        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // The field is written before the event fires, so a handler that reads IsChecked
                // already sees the new value.
                _isChecked = value;
                if (AndroidContactDataModelIsCheckedChangedEvent != null)
                {
                    AndroidContactDataModelIsCheckedChangedEvent(value);
                }
                OnPropertyChanged("IsChecked");
            }
        }


        /// <summary>
        /// Copies a record into this model, replacing each collection's contents and then deriving
        /// ContactName and JobDescription. FirstName, LastName and MiddleName are not read from the
        /// record, so the name fallback uses whatever those fields already hold.
        /// </summary>
        public void ToLocalContactModel(HttpContactModel _contactModel, bool isRefresh = false)
        {
            // On refresh a null argument means reload from the stored ContactData. Without
            // isRefresh, a null argument goes straight to the guard below.
            if (isRefresh)
            {
                if (_contactModel == null)
                {
                    _contactModel = this._contectsData;
                }
            }

            // With no record at all, the contact is marked as not needing to be added and every
            // field keeps its previous value.
            if (_contactModel == null)
            {
                this.IsNeedAdd = false;
                return;
            }

            // Scalar fields are copied only when their wrapper object is present. A missing note,
            // nickname or company therefore leaves the old value in place and does not clear it.
            RowId = _contactModel.rowContactId;
            this.Id = _contactModel.id;
            if (_contactModel.note != null)
            {
                Note = _contactModel.note.value;
            }
            IsImage = _contactModel.isImage;
            if (_contactModel.nickname != null)
            {
                NickName = _contactModel.nickname.value;
            }
            if (_contactModel.displayname != null)
            {
                // DisplayName and ContactName start equal. Only ContactName later gets a nickname
                // suffix, while DisplayName may instead be replaced by the first phone or email
                // when it is empty.
                DisplayName = _contactModel.displayname.value;
                ContactName = _contactModel.displayname.value;
            }

            if (_contactModel.companyName != null)
            {
                CompanyName = _contactModel.companyName.value;
            }

            ContactPhoto = _contactModel.contactPhoto;

            // An existing collection is cleared and reused, not replaced, so a control bound to
            // the same instance keeps its reference and sees the Clear and Add calls.
            if (_contactModel.phoneData != null && _contactModel.phoneData.Count > 0)
            {
                if (PhoneData == null)
                {
                    PhoneData = new ObservableCollection<ContactListModel>();
                }
                else
                {
                    PhoneData.Clear();
                }
                foreach (var item in _contactModel.phoneData)
                {
                    // Null entries and entries with an empty value are dropped. Only entries that
                    // carry a value become list items.
                    if (item != null && !string.IsNullOrEmpty(item.value))
                    {
                        ContactListModel contactPhoneModel = new ContactListModel();
                        contactPhoneModel.CreateMenuItemPhone();
                        // An empty device label is replaced by the localized resource string for
                        // the category, so every loaded phone entry shows a label.
                        if (!string.IsNullOrEmpty(item.lable))
                        {
                            contactPhoneModel.Lable = item.lable;
                        }
                        else
                        {
                            contactPhoneModel.Lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_phone");
                        }
                        contactPhoneModel.Labletype = item.labletype;
                        contactPhoneModel.Value = item.value;
                        // Duplicates are matched on exact value, and the first one wins. For
                        // example, two entries both valued "5551234", the first labelled Home and
                        // the second Work, give one item labelled Home.
                        if (PhoneData.ToList().Find(phone => phone.Value == item.value) == null)
                        {
                            PhoneData.Add(contactPhoneModel);
                        }
                    }
                }
                // A contact with no display name is shown by its first kept phone number. For
                // example, with displayname empty and phones "5551234" and "5559876", DisplayName
                // becomes "5551234".
                if (string.IsNullOrEmpty(DisplayName) && PhoneData.Count > 0)
                {
                    DisplayName = PhoneData[0].Value;
                }
                // Reusing the existing collection bypasses the PhoneData setter, so the property
                // notification is raised explicitly here. The other categories have no such call.
                OnPropertyChanged("PhoneData");
            }
            else
            {
                this.PhoneData = null;
            }
            // This covers the case where every incoming entry was dropped by the filter, which
            // would otherwise leave an empty list in place.
            if (this.PhoneData != null && this.PhoneData.Count == 0)
            {
                this.PhoneData = null;
            }
            if (_contactModel.emailData != null && _contactModel.emailData.Count > 0)
            {
                if (EmailData == null)
                {
                    EmailData = new ObservableCollection<ContactListModel>();
                }
                else
                {
                    EmailData.Clear();
                }
                foreach (var item in _contactModel.emailData)
                {
                    if (item != null && !string.IsNullOrEmpty(item.value))
                    {
                        ContactListModel contactEmailModel = new ContactListModel();
                        contactEmailModel.CreateMenuItemEmail();
                        if (!string.IsNullOrEmpty(item.lable))
                        {
                            contactEmailModel.Lable = item.lable;
                        }
                        else
                        {
                            contactEmailModel.Lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_email");
                        }
                        contactEmailModel.Labletype = item.labletype;
                        contactEmailModel.Value = item.value;
                        // Emails get the same exact-value de-duplication as phones. Website, IM,
                        // address, event and relation entries below are added without any
                        // duplicate check.
                        if (EmailData != null && EmailData.ToList().Find(phone => phone.Value == item.value) == null)
                        {
                            EmailData.Add(contactEmailModel);
                        }
                    }
                }
                // The first email is used only when neither the record nor a phone number supplied
                // a display name, because the phone fallback above runs first.
                if (string.IsNullOrEmpty(DisplayName) && EmailData.Count > 0)
                {
                    DisplayName = EmailData[0].Value;
                }
            }
            else
            {
                this.EmailData = null;
            }
            if (this.EmailData != null && this.EmailData.Count == 0)
            {
                this.EmailData = null;
            }

            // Website entries ignore the incoming label and labletype, and always take the
            // localized website label. Repeated URLs are all kept.
            if (_contactModel.websiteData != null && _contactModel.websiteData.Count > 0)
            {
                if (WebsiteData == null)
                {
                    WebsiteData = new ObservableCollection<ContactListModel>();
                }
                else
                {
                    WebsiteData.Clear();
                }
                foreach (var item in _contactModel.websiteData)
                {
                    if (item != null && !string.IsNullOrEmpty(item.value))
                    {
                        ContactListModel contactWesiteModel = new ContactListModel();
                        contactWesiteModel.CreateMenuItemURL();
                        contactWesiteModel.Lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_website");
                        contactWesiteModel.Value = item.value;
                        WebsiteData.Add(contactWesiteModel);
                    }
                }
            }
            else
            {
                this.WebsiteData = null;
            }
            if (this.WebsiteData != null && this.WebsiteData.Count == 0)
            {
                this.WebsiteData = null;
            }
            if (_contactModel.imData != null && _contactModel.imData.Count > 0)
            {
                if (ImData == null)
                {
                    ImData = new ObservableCollection<ContactListModel>();
                }
                else
                {
                    ImData.Clear();
                }
                foreach (var item in _contactModel.imData)
                {
                    if (item != null && !string.IsNullOrEmpty(item.value))
                    {
                        ContactListModel contactImModel = new ContactListModel();
                        // Each category calls its own CreateMenuItem method on the new item before
                        // the label and value are set, just as phones and emails do above.
                        contactImModel.CreateMenuItmeInstance();
                        if (!string.IsNullOrEmpty(item.lable))
                        {
                            contactImModel.Lable = item.lable;
                        }
                        else
                        {
                            contactImModel.Lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_im");
                        }
                        contactImModel.Labletype = item.labletype;
                        contactImModel.Value = item.value;
                        ImData.Add(contactImModel);
                    }
                }
            }
            else
            {
                this.ImData = null;
            }
            if (this.ImData != null && this.ImData.Count == 0)
            {
                this.ImData = null;
            }

            // Addresses, events and relations follow the same reuse, filter, label-fallback and
            // null-if-empty steps as IMs.
            if (_contactModel.addressData != null && _contactModel.addressData.Count > 0)
            {
                if (AddressData == null)
                {
                    AddressData = new ObservableCollection<ContactListModel>();
                }
                else
                {
                    AddressData.Clear();
                }
                foreach (var item in _contactModel.addressData)
                {
                    if (item != null && !string.IsNullOrEmpty(item.value))
                    {
                        ContactListModel contanctAddressModel = new ContactListModel();
                        contanctAddressModel.CreateMenuItmeStreet();
                        if (!string.IsNullOrEmpty(item.lable))
                        {
                            contanctAddressModel.Lable = item.lable;
                        }
                        else
                        {
                            contanctAddressModel.Lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_postaddress"); ;
                        }
                        contanctAddressModel.Labletype = item.labletype;
                        contanctAddressModel.Value = item.value;
                        AddressData.Add(contanctAddressModel);
                    }
                }
            }
            else
            {
                this.AddressData = null;
            }
            if (this.AddressData != null && this.AddressData.Count == 0)
            {
                this.AddressData = null;
            }

            if (_contactModel.eventData != null && _contactModel.eventData.Count > 0)
            {
                if (EventData == null)
                {
                    EventData = new ObservableCollection<ContactListModel>();
                }
                else
                {
                    EventData.Clear();
                }
                foreach (var item in _contactModel.eventData)
                {
                    if (item != null && !string.IsNullOrEmpty(item.value))
                    {
                        ContactListModel contactEventModel = new ContactListModel();
                        contactEventModel.CreateMenuItmeDate();
                        if (!string.IsNullOrEmpty(item.lable))
                        {
                            contactEventModel.Lable = item.lable;
                        }
                        else
                        {
                            contactEventModel.Lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_event"); ;
                        }
                        contactEventModel.Labletype = item.labletype;
                        contactEventModel.Value = item.value;
                        EventData.Add(contactEventModel);
                    }
                }
            }
            else
            {
                this.EventData = null;
            }
            if (this.EventData != null && this.EventData.Count == 0)
            {
                this.EventData = null;
            }

            if (_contactModel.relationData != null && _contactModel.relationData.Count > 0)
            {
                if (RelationData == null)
                {
                    RelationData = new ObservableCollection<ContactListModel>();
                }
                else
                {
                    RelationData.Clear();
                }
                foreach (var item in _contactModel.relationData)
                {
                    if (item != null && !string.IsNullOrEmpty(item.value))
                    {
                        ContactListModel contactRelationModel = new ContactListModel();
                        contactRelationModel.CreateMenuItmeRelated();
                        if (!string.IsNullOrEmpty(item.lable))
                        {
                            contactRelationModel.Lable = item.lable;
                        }
                        else
                        {
                            contactRelationModel.Lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_relation"); ;
                        }
                        contactRelationModel.Labletype = item.labletype;
                        contactRelationModel.Value = item.value;
                        RelationData.Add(contactRelationModel);
                    }
                }
            }
            else
            {
                this.RelationData = null;
            }
            if (this.RelationData != null && this.RelationData.Count == 0)
            {
                this.RelationData = null;
            }



            // Builds the shown name when the record gave none. For example, with MiddleName null,
            // LastName "Li", FirstName "Lei" and NickName "LL", the parts join to " Li Lei" and
            // the nickname is then appended, giving " Li Lei(LL)". If the joined name is only
            // spaces, the nickname alone is used, and failing that the "Unknown_MG" resource
            // string.
            if (ContactName == null || string.IsNullOrEmpty(ContactName))
            {
                ContactName = MiddleName + " " + LastName + " " + FirstName;
                if (string.IsNullOrEmpty(ContactName.Replace(" ", "").ToString()))
                {
                    // When NickName is null the ContactName setter stores " ", so the
                    // space-stripping check below still catches it and falls through to the
                    // unknown label.
                    ContactName = NickName;
                    if (ContactName == null || string.IsNullOrEmpty(ContactName.Replace(" ", "").ToString()))
                    {
                        ContactName = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("Unknown_MG"); ;
                    }
                }
                else
                {
                    // The nickname is appended only when it has a non-space character, so "Li Lei"
                    // with nickname "  " stays "Li Lei".
                    if (NickName != null && !string.IsNullOrEmpty(NickName.Replace(" ", "").ToString()))
                    {
                        ContactName += "(" + NickName + ")";
                    }
                }
            }
            else
            {
                // This branch also runs when displayname.value was null, because the setter stored
                // " ". In that case a nickname "LL" yields " (LL)" and not the unknown label.
                if (NickName != null && !string.IsNullOrEmpty(NickName.Replace(" ", "").ToString()))
                {
                    ContactName += "(" + NickName + ")";
                }
            }

            // The job title comes first, followed by the company after a comma. For example, job
            // "Dev" and company "Shop" give "Dev,Shop", while a blank job with company "Shop"
            // gives "Shop". Values made only of spaces count as missing.
            if (_contactModel.companyJob != null && _contactModel.companyJob.value != null && !string.IsNullOrEmpty(_contactModel.companyJob.value.Replace(" ", "").ToString()))
            {
                JobDescription = _contactModel.companyJob.value;
                if (_contactModel.companyName != null && _contactModel.companyName.value != null && !string.IsNullOrEmpty(_contactModel.companyName.value.Replace(" ", "").ToString()))
                {
                    JobDescription += "," + _contactModel.companyName.value;
                }

            }
            else
            {
                // When both the job and the company are blank, JobDescription keeps its previous
                // value because nothing assigns it.
                if (_contactModel.companyName != null && _contactModel.companyName.value != null && !string.IsNullOrEmpty(_contactModel.companyName.value.Replace(" ", "").ToString()))
                {
                    JobDescription = _contactModel.companyName.value;
                }
            }
        }

        /// <summary>
        /// Merges another record into the already loaded contact. Phones are merged into the
        /// existing list using a loose number match, while every other category that has incoming
        /// items is replaced by a fresh collection. Categories that arrive empty keep their current
        /// lists.
        /// </summary>
        public void ToAddLocalContactsModel(HttpContactModel _contactModel)
        {
            if (_contactModel == null)
            {
                return;
            }
            ContactListModel contactModel = null;
            // Unlike ToLocalContactModel, incoming phone entries are not checked for null and
            // their labels are not given a localized fallback.
            if (_contactModel.phoneData != null && _contactModel.phoneData.Count > 0)
            {
                if (this.PhoneData == null)
                {
                    this.PhoneData = new ObservableCollection<ContactListModel>();
                }
                foreach (var item in _contactModel.phoneData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        contactModel = null;
                        // Two numbers of five characters or fewer match only when they are equal.
                        // Two longer numbers match when their last four characters are equal. A
                        // short number never matches a long one. For example, "+15551234" and
                        // "5551234" share "1234" and count as the same number, but "12345" and
                        // "9912345" do not match.
                        foreach (var phoneModel in this.PhoneData)
                        {
                            if (phoneModel.Value.Length <= 5 && item.value.Length <= 5)
                            {
                                if (item.value == phoneModel.Value)
                                {
                                    contactModel = phoneModel;
                                    break;
                                }
                            }
                            else if (phoneModel.Value.Length > 5 && item.value.Length <= 5)
                            {

                            }
                            else if (phoneModel.Value.Length <= 5 && item.value.Length > 5)
                            {

                            }
                            else
                            {
                                // Both values are longer than five characters here, so taking the
                                // last four characters cannot go out of range.
                                string phoneSubStr = phoneModel.Value.Substring(phoneModel.Value.Length - 4, 4);
                                string itemSubStr = item.value.Substring(item.value.Length - 4, 4);
                                if (phoneSubStr == itemSubStr)
                                {
                                    contactModel = phoneModel;
                                    break;
                                }
                            }
                        }
                        // Only an unmatched number is appended. A matched number leaves the
                        // existing item, with its label and labletype, unchanged.
                        if (contactModel == null)
                        {
                            contactModel = new ContactListModel();
                            contactModel.Lable = item.lable;
                            contactModel.Labletype = item.labletype;
                            contactModel.Value = item.value;
                            this.PhoneData.Add(contactModel);
                        }
                    }
                }

                // The same phone-then-email fallback for DisplayName as in ToLocalContactModel,
                // except that here the phone list may include numbers kept from before the merge.
                if (string.IsNullOrEmpty(DisplayName) && this.PhoneData.Count > 0)
                {
                    DisplayName = this.PhoneData[0].Value;
                }
            }
            if (_contactModel.emailData != null && _contactModel.emailData.Count > 0)
            {
                // A new collection replaces any existing one, so emails loaded earlier are
                // discarded rather than merged. The same applies to websites, IMs, addresses,
                // events and relations below.
                EmailData = new ObservableCollection<ContactListModel>();
                foreach (var item in _contactModel.emailData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        contactModel = new ContactListModel();
                        contactModel.Lable = item.lable;
                        contactModel.Labletype = item.labletype;
                        contactModel.Value = item.value;
                        this.EmailData.Add(contactModel);
                    }
                }
                if (string.IsNullOrEmpty(DisplayName) && this.EmailData.Count > 0)
                {
                    DisplayName = this.EmailData[0].Value;
                }
            }
            if (_contactModel.websiteData != null && _contactModel.websiteData.Count > 0)
            {
                WebsiteData = new ObservableCollection<ContactListModel>();
                foreach (var item in _contactModel.websiteData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        contactModel = new ContactListModel();
                        // Website items again always take the localized website label and no
                        // labletype.
                        contactModel.Lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_website"); ;
                        contactModel.Value = item.value;
                        this.WebsiteData.Add(contactModel);
                    }
                }
            }
            if (_contactModel.imData != null && _contactModel.imData.Count > 0)
            {
                ImData = new ObservableCollection<ContactListModel>();
                foreach (var item in _contactModel.imData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        contactModel = new ContactListModel();
                        contactModel.Lable = item.lable;
                        contactModel.Labletype = item.labletype;
                        contactModel.Value = item.value;
                        this.ImData.Add(contactModel);
                    }
                }
            }
            if (_contactModel.addressData != null && _contactModel.addressData.Count > 0)
            {
                this.AddressData = new ObservableCollection<ContactListModel>();
                foreach (var item in _contactModel.addressData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        contactModel = new ContactListModel();
                        contactModel.Lable = item.lable;
                        contactModel.Labletype = item.labletype;
                        contactModel.Value = item.value;
                        this.AddressData.Add(contactModel);
                    }
                }
            }
            if (_contactModel.eventData != null && _contactModel.eventData.Count > 0)
            {
                this.EventData = new ObservableCollection<ContactListModel>();
                foreach (var item in _contactModel.eventData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        contactModel = new ContactListModel();
                        contactModel.Lable = item.lable;
                        contactModel.Labletype = item.labletype;
                        contactModel.Value = item.value;
                        this.EventData.Add(contactModel);
                    }
                }
            }
            if (_contactModel.relationData != null && _contactModel.relationData.Count > 0)
            {
                this.RelationData = new ObservableCollection<ContactListModel>();
                foreach (var item in _contactModel.relationData)
                {
                    if (!string.IsNullOrEmpty(item.value))
                    {
                        contactModel = new ContactListModel();
                        contactModel.Lable = item.lable;
                        contactModel.Labletype = item.labletype;
                        contactModel.Value = item.value;
                        this.RelationData.Add(contactModel);
                    }
                }
            }
            // ContactName is reset from DisplayName, which discards any nickname suffix added by
            // an earlier load. If DisplayName is null the setter stores " ", and the fallback
            // below is skipped. Only an empty DisplayName triggers it.
            ContactName = DisplayName;
            if (string.IsNullOrEmpty(ContactName))
            {
                ContactName = MiddleName + " " + LastName + " " + FirstName;
                if (string.IsNullOrEmpty(ContactName.Replace(" ", "").ToString()))
                {
                    // A null NickName becomes " " through the setter, so the Replace call on
                    // ContactName is reached with a non-null string.
                    ContactName = NickName;
                    if (string.IsNullOrEmpty(ContactName.Replace(" ", "").ToString()))
                    {
                        ContactName = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("Unknown_MG"); ;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(NickName.Replace(" ", "").ToString()))
                    {
                        ContactName += "(" + NickName + ")";
                    }
                }
            }
            // Runs last so it sees the merged state. It can only clear IsNeedAdd and never sets it
            // back to true.
            CheckNeedAdd();
        }


        /// <summary>
        /// Builds an outgoing record from the current, possibly edited, collections and fields.
        /// Each entry's isdelete mirrors the item's IsDelete flag, and empty labels and labletypes
        /// get fixed defaults. Website entries and RowId are not copied into the result.
        /// </summary>
        public HttpContactModel ToSeverceContactModel()
        {
            HttpContactModel _contactModel = new HttpContactModel();

            if (this.AddressData != null && this.AddressData.Count > 0)
            {
                _contactModel.addressData = new List<HttpLableValues>();
                foreach (var item in this.AddressData)
                {
                    HttpLableValues address = new HttpLableValues();
                    // Address entries are the only list items whose dataid is set explicitly here.
                    // The other categories keep the HttpLableValues default.
                    address.dataid = 0;
                    if (item.IsDelete)
                    {
                        address.isdelete = true;
                    }
                    else
                    {
                        address.isdelete = false;
                    }
                    // Addresses have no label fallback, so an empty label is left unset on the
                    // outgoing entry.
                    if (!string.IsNullOrEmpty(item.Lable))
                    {
                        address.lable = item.Lable;
                    }
                    if (!string.IsNullOrEmpty(item.Labletype))
                    {
                        address.labletype = item.Labletype;
                    }
                    else
                    {
                        // An address with no labletype is sent as "1". Phones default to "0" and
                        // every other category to "1".
                        address.labletype = "1";
                    }
                    address.value = item.Value;
                    _contactModel.addressData.Add(address);
                }
            }

            if (this.PhoneData != null && this.PhoneData.Count > 0)
            {
                _contactModel.phoneData = new List<HttpLableValues>();
                foreach (var item in this.PhoneData)
                {
                    HttpLableValues phone = new HttpLableValues();
                    if (item.IsDelete)
                    {
                        phone.isdelete = true;
                    }
                    else
                    {
                        phone.isdelete = false;
                    }
                    if (!string.IsNullOrEmpty(item.Lable))
                    {
                        phone.lable = item.Lable;
                    }
                    else
                    {
                        // Phones, emails, IMs, events and relations fall back to their localized
                        // category label when the item label is empty.
                        phone.lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_phone");
                    }
                    if (!string.IsNullOrEmpty(item.Labletype))
                    {
                        phone.labletype = item.Labletype;
                    }
                    else
                    {
                        phone.labletype = "0";
                    }
                    phone.value = item.Value;
                    _contactModel.phoneData.Add(phone);
                }
            }

            if (EmailData != null && EmailData.Count > 0)
            {
                _contactModel.emailData = new List<HttpLableValues>();
                foreach (var item in this.EmailData)
                {
                    HttpLableValues email = new HttpLableValues();
                    if (item.IsDelete)
                    {
                        email.isdelete = true;
                    }
                    else
                    {
                        email.isdelete = false;
                    }
                    if (!string.IsNullOrEmpty(item.Lable))
                    {
                        email.lable = item.Lable;
                    }
                    else
                    {
                        email.lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_email");
                    }
                    if (!string.IsNullOrEmpty(item.Labletype))
                    {
                        email.labletype = item.Labletype;
                    }
                    else
                    {
                        email.labletype = "1";
                    }
                    email.value = item.Value;
                    _contactModel.emailData.Add(email);
                }
            }
            if (this.ImData != null && this.ImData.Count > 0)
            {
                _contactModel.imData = new List<HttpLableValues>();
                foreach (var item in this.ImData)
                {
                    HttpLableValues imData = new HttpLableValues();
                    if (item.IsDelete)
                    {
                        imData.isdelete = true;
                    }
                    else
                    {
                        imData.isdelete = false;
                    }
                    if (!string.IsNullOrEmpty(item.Lable))
                    {
                        imData.lable = item.Lable;
                    }
                    else
                    {
                        imData.lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_im");
                    }
                    if (!string.IsNullOrEmpty(item.Labletype))
                    {
                        imData.labletype = item.Labletype;
                    }
                    else
                    {
                        imData.labletype = "1";
                    }
                    imData.value = item.Value;
                    _contactModel.imData.Add(imData);
                }
            }
            if (this.EventData != null && this.EventData.Count > 0)
            {
                _contactModel.eventData = new List<HttpLableValues>();
                foreach (var item in this.EventData)
                {
                    HttpLableValues eventData = new HttpLableValues();
                    if (item.IsDelete)
                    {
                        eventData.isdelete = true;
                    }
                    else
                    {
                        eventData.isdelete = false;
                    }
                    if (!string.IsNullOrEmpty(item.Lable))
                    {
                        eventData.lable = item.Lable;
                    }
                    else
                    {
                        eventData.lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_event");
                    }
                    if (!string.IsNullOrEmpty(item.Labletype))
                    {
                        eventData.labletype = item.Labletype;
                    }
                    else
                    {
                        eventData.labletype = "1";
                    }
                    eventData.value = item.Value;
                    _contactModel.eventData.Add(eventData);
                }
            }
            if (this.RelationData != null && this.RelationData.Count > 0)
            {
                _contactModel.relationData = new List<HttpLableValues>();
                foreach (var item in this.RelationData)
                {
                    HttpLableValues relationData = new HttpLableValues();
                    if (item.IsDelete)
                    {
                        relationData.isdelete = true;
                    }
                    else
                    {
                        relationData.isdelete = false;
                    }
                    if (!string.IsNullOrEmpty(item.Lable))
                    {
                        relationData.lable = item.Lable;
                    }
                    else
                    {
                        relationData.lable = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("contactLable_relation");
                    }
                    if (!string.IsNullOrEmpty(item.Labletype))
                    {
                        relationData.labletype = item.Labletype;
                    }
                    else
                    {
                        relationData.labletype = "1";
                    }
                    relationData.value = item.Value;
                    _contactModel.relationData.Add(relationData);
                }
            }

            _contactModel.id = this.Id;
            // Every scalar wrapper is sent with isdelete set to true, regardless of its value, and
            // a null Note, CompanyName or NickName still produces a wrapper holding null.
            _contactModel.note = new HttpStringValues() { value = this.Note, isdelete = true };

            _contactModel.companyName = new HttpStringValues() { value = this.CompanyName, isdelete = true };

            _contactModel.isImage = this.IsImage;

            _contactModel.nickname = new HttpStringValues() { value = NickName, isdelete = true };
            // An empty DisplayName falls back to ContactName, which may carry a "(nickname)"
            // suffix or the unknown label produced during loading.
            if (string.IsNullOrEmpty(DisplayName))
            {
                _contactModel.displayname = new HttpStringValues() { value = ContactName, isdelete = true };
            }
            else
            {
                _contactModel.displayname = new HttpStringValues() { value = DisplayName, isdelete = true };
            }


            // ContactPhoto is passed on as it stands, including null when no photo was loaded.
            _contactModel.contactPhoto = this.ContactPhoto;
            return _contactModel;
        }

        /// <summary>
        /// Builds an outgoing record from the raw ContactData, not from the edited collections.
        /// Every copied entry has isdelete true and dataid 0. When ContactData is null, only an
        /// empty HttpContactModel is returned, without even the Id.
        /// </summary>
        public HttpContactModel AddContactModel()
        {
            HttpContactModel _contactModel = new HttpContactModel();
            if (ContactData != null)
            {
                _contactModel.id = Id;
                // Missing note, nickname or display-name wrappers are copied as wrappers holding a
                // null value, so the result always has these three wrappers.
                _contactModel.note = new HttpStringValues() { value = ContactData.note == null ? null : ContactData.note.value, isdelete = true, dataid = 0 };
                // The company wrapper is taken over from ContactData as it is, so its isdelete and
                // dataid are not reset like the three wrappers around it.
                _contactModel.companyName = ContactData.companyName;
                _contactModel.nickname = new HttpStringValues() { value = ContactData.nickname == null ? null : ContactData.nickname.value, isdelete = true, dataid = 0 };
                _contactModel.displayname = new HttpStringValues() { value = ContactData.displayname == null ? null : ContactData.displayname.value, isdelete = true, dataid = 0 };
                _contactModel.contactPhoto = ContactData.contactPhoto;
                if (ContactData.addressData != null && ContactData.addressData.Count > 0)
                {
                    _contactModel.addressData = new List<HttpLableValues>();
                    foreach (var item in ContactData.addressData)
                    {
                        HttpLableValues address = new HttpLableValues();
                        address.isdelete = true;
                        address.dataid = 0;
                        address.lable = item.lable;
                        address.labletype = item.labletype;
                        address.value = item.value;
                        _contactModel.addressData.Add(address);
                    }
                }

                if (ContactData.phoneData != null && ContactData.phoneData.Count > 0)
                {
                    _contactModel.phoneData = new List<HttpLableValues>();
                    foreach (var item in ContactData.phoneData)
                    {
                        HttpLableValues phone = new HttpLableValues();
                        phone.isdelete = true;
                        phone.dataid = 0;
                        phone.lable = item.lable;
                        phone.labletype = item.labletype;
                        phone.value = item.value;
                        _contactModel.phoneData.Add(phone);
                    }
                }
                if (ContactData.emailData != null && ContactData.emailData.Count > 0)
                {
                    _contactModel.emailData = new List<HttpLableValues>();
                    foreach (var item in ContactData.emailData)
                    {
                        HttpLableValues email = new HttpLableValues();
                        email.isdelete = true;
                        email.dataid = 0;
                        email.lable = item.lable;
                        email.labletype = item.labletype;
                        email.value = item.value;
                        _contactModel.emailData.Add(email);
                    }
                }
                if (ContactData.imData != null && ContactData.imData.Count > 0)
                {
                    _contactModel.imData = new List<HttpLableValues>();
                    foreach (var item in ContactData.imData)
                    {
                        HttpLableValues imData = new HttpLableValues();
                        imData.isdelete = true;
                        imData.dataid = 0;
                        imData.lable = item.lable;
                        imData.labletype = item.labletype;
                        imData.value = item.value;
                        _contactModel.imData.Add(imData);
                    }
                }
                if (ContactData.eventData != null && ContactData.eventData.Count > 0)
                {
                    _contactModel.eventData = new List<HttpLableValues>();
                    foreach (var item in ContactData.eventData)
                    {
                        HttpLableValues eventData = new HttpLableValues();
                        eventData.isdelete = true;
                        eventData.dataid = 0;
                        eventData.lable = item.lable;
                        eventData.labletype = item.labletype;
                        eventData.value = item.value;
                        _contactModel.eventData.Add(eventData);
                    }
                }
                if (ContactData.relationData != null && ContactData.relationData.Count > 0)
                {
                    _contactModel.relationData = new List<HttpLableValues>();
                    foreach (var item in ContactData.relationData)
                    {
                        HttpLableValues relationData = new HttpLableValues();
                        relationData.isdelete = true;
                        relationData.dataid = 0;
                        relationData.lable = item.lable;
                        relationData.labletype = item.labletype;
                        relationData.value = item.value;
                        _contactModel.relationData.Add(relationData);
                    }
                }
                // Websites are sent as HttpStringValues, which carry no label or labletype, so
                // only the value is copied.
                if (ContactData.websiteData != null && ContactData.websiteData.Count > 0)
                {
                    _contactModel.websiteData = new List<HttpStringValues>();
                    foreach (var item in ContactData.websiteData)
                    {
                        HttpStringValues website = new HttpStringValues();
                        website.isdelete = true;
                        website.dataid = 0;
                        website.value = item.value;
                        _contactModel.websiteData.Add(website);
                    }
                }
            }
            return _contactModel;
        }

        /// <summary>
        /// Returns a data URI for JPEG bytes. For example, bytes {1, 2, 3} give
        /// "data:image/jpeg;base64,AQID". Convert.ToBase64String throws ArgumentNullException on
        /// null input.
        /// </summary>
        private string ConvertPhotoDataToString(byte[] photoData)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("data:image/jpeg;");
            sb.Append("base64,");
            sb.Append(Convert.ToBase64String(photoData));
            return sb.ToString();
        }

        /// <summary>
        /// Maps the raw ContactData to a ContactEntity. It needs ContactData, and its displayname,
        /// nickname, companyName and note wrappers, to be non-null, since each is dereferenced
        /// without a check.
        /// </summary>
        public SyncLibrary.Parsers.Information.ContactEntity CreateContactEntity()
        {

            var contact = ContactData;
            SyncLibrary.Parsers.Information.ContactEntity contactEntity = new SyncLibrary.Parsers.Information.ContactEntity();
            // The key is always the string "2147483647", whichever contact is converted.
            contactEntity.Key = Int32.MaxValue.ToString();

            // FirstName comes from the display name, or from the nickname when the display name is
            // empty, and in both cases is passed through Tools.CorrectFileName.
            if (!string.IsNullOrEmpty(contact.displayname.value))
            {
                contactEntity.FirstName = Tools.CorrectFileName(contact.displayname.value);
            }
            else
            {
                contactEntity.FirstName = Tools.CorrectFileName(contact.nickname.value);
            }

            contactEntity.Image = contact.contactPhoto;
            contactEntity.CompanyName = contact.companyName.value;
            contactEntity.Nickname = contact.nickname.value;
            contactEntity.Notes = contact.note.value;

            return contactEntity;
        }

        /// <summary>
        /// A contact is treated as not worth adding only when all seven collections are null and
        /// the note is empty. Names, the nickname and the company are not considered. With
        /// ToLocalContactModel's null-if-empty rule, a list that lost all its entries also counts
        /// as absent.
        /// </summary>
        private void CheckNeedAdd()
        {
            if (PhoneData == null && EmailData == null && WebsiteData == null && AddressData == null && EventData == null && RelationData == null && ImData == null && string.IsNullOrEmpty(Note))
            {
                this.IsNeedAdd = false;
            }
        }

        /// <summary>
        /// Appends one blank phone item, creating the collection on first use. The item gets the
        /// phone menu setup but no label or value.
        /// </summary>
        public void AddOnePhoneNumber()
        {

            ContactListModel phoneModel = new ContactListModel();
            phoneModel.CreateMenuItemPhone();
            if (PhoneData == null)
            {
                PhoneData = new ObservableCollection<ContactListModel>();
            }
            PhoneData.Add(phoneModel);
        }

        public void AddOneEmailData()
        {
        }

        /// <summary>
        /// Copies the loaded values onto an Outlook contact and saves it. It returns true only when
        /// Save completes without throwing, and false for a null item or a failed save.
        /// </summary>
        public bool SaveAsOutLookContact(ContactItem outLookContactItem)
        {
            bool retValue = false;
            if (outLookContactItem == null)
            {
                return false;
            }
            if (this.EventData != null)
            {
                // Only the first event whose labletype is "3" is used as the birthday. Other
                // events are not written.
                var birth = EventData.FirstOrDefault(p => p.Labletype == "3");
                if (birth != null)
                {
                    try
                    {
                        // A value that Convert.ToDateTime cannot parse throws, and that exception
                        // is swallowed, so the birthday is left as it was and the rest of the save
                        // continues.
                        outLookContactItem.Birthday = Convert.ToDateTime(birth.Value);
                    }
                    catch
                    {

                    }
                }
            }
            // The note is written to the contact body, and a null Note is assigned as it is.
            outLookContactItem.Body = Note;
            if (this.PhoneData != null)
            {
                // Each labletype listed below is written to one Outlook phone field. If several
                // items share a labletype the last one wins, and items with any other labletype
                // are not written.
                foreach (var item in this.PhoneData)
                {
                    switch (item.Labletype)
                    {
                        case "1":
                            outLookContactItem.Home2TelephoneNumber = item.Value;
                            break;
                        case "2":
                            outLookContactItem.MobileTelephoneNumber = item.Value;
                            break;
                        case "3":
                            outLookContactItem.BusinessTelephoneNumber = item.Value;
                            break;
                        case "4":
                            outLookContactItem.BusinessFaxNumber = item.Value;
                            break;
                        case "5":
                            outLookContactItem.HomeFaxNumber = item.Value;
                            break;
                        case "9":
                            outLookContactItem.CarTelephoneNumber = item.Value;
                            break;
                        case "10":
                            outLookContactItem.CompanyMainTelephoneNumber = item.Value;
                            break;
                        case "19":
                            outLookContactItem.AssistantTelephoneNumber = item.Value;
                            break;
                    }
                }
            }
            // Addresses with labletype "1" go to the home address and "2" to the business address.
            // Other labletypes are skipped, and for repeated labletypes the last item wins.
            if (this.AddressData != null)
            {
                foreach (var item in this.AddressData)
                {
                    if (item.Labletype == "1")
                    {
                        outLookContactItem.HomeAddress = item.Value;
                    }
                    if (item.Labletype == "2")
                    {
                        outLookContactItem.BusinessAddress = item.Value;
                    }
                }
            }
            // Only the first website is written. Any further URLs have no matching Outlook field
            // in this code.
            if (this.WebsiteData != null && WebsiteData.Count > 0)
            {
                outLookContactItem.BusinessHomePage = WebsiteData[0].Value;
            }

            outLookContactItem.CompanyName = CompanyName;
            outLookContactItem.JobTitle = JobDescription;
            // Up to three emails are written in list order. For example, with four emails, the
            // fourth is dropped.
            if (EmailData != null && EmailData.Count > 0)
            {
                outLookContactItem.Email1Address = EmailData[0].Value;
                if (EmailData.Count > 1)
                {
                    outLookContactItem.Email2Address = EmailData[1].Value;
                }
                if (EmailData.Count > 2)
                {
                    outLookContactItem.Email3Address = EmailData[2].Value;
                }
            }
            outLookContactItem.FirstName = FirstName;
            outLookContactItem.HomeAddress = FirstName;
            // Only the first IM entry is written, to IMAddress.
            if (ImData != null && ImData.Count > 0)
            {
                outLookContactItem.IMAddress = ImData[0].Value;
            }
            outLookContactItem.MiddleName = MiddleName;
            outLookContactItem.NickName = NickName;
            outLookContactItem.LastName = LastName;
            // FullName takes DisplayName, not ContactName, so the "(nickname)" suffix built during
            // loading is not written.
            outLookContactItem.FullName = DisplayName;
            try
            {
                // Any exception from Save is swallowed, and retValue stays false in that case.
                outLookContactItem.Save();
                retValue = true;
            }
            catch
            {

            }
            return retValue;
        }
    }
}
