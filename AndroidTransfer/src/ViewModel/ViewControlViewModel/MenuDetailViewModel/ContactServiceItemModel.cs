using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using AdHttpCommLibrary.Model;
using AndroidTransfer.iCloud.Model;
using AndroidTransfer.Utilities;
using SyncLibrary.Parsers.Information;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    /// <summary>
    /// One contact of an iPhone (ContactItemEntity) or of iCloud (IcloudContactModel) in a contact list.
    /// CreateContactAPKModel turns it into the companion app's contact for a copy to Android.
    /// </summary>
    public class ContactServiceItemModel : ViewModelBase
    {
        public ContactEntity ContactItemEntity;
        public ContactModel IcloudContactModel;

        public bool _isHasContactImage = false;
        public bool isHeadLoaded = false;
        public bool isLoadingHead = false;

        public ContactServiceItemModel(ContactEntity contactEntity)
        {
            UpdateContactItemViewModel(contactEntity);
        }

        public ContactServiceItemModel(ContactModel icloudContact)
        {
            IcloudContactModel = icloudContact;
            FirstName = icloudContact.FirstName;
            LastName = icloudContact.LastName;
            Key = icloudContact.ContactId;
            _isHasContactImage = icloudContact.ContactPhotoData != null;
        }

        public string Key { get; set; }

        private string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; this.OnPropertyChanged("FirstName"); this.OnPropertyChanged("FullName"); }
        }

        private string _lastName;
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; this.OnPropertyChanged("LastName"); this.OnPropertyChanged("FullName"); }
        }

        /// <summary>
        /// First and last name; else the company; else the resource text for a contact without a name.
        /// </summary>
        public string FullName
        {
            get
            {
                string name = string.Join(" ", new[] { FirstName, LastName }.Where(n => !string.IsNullOrEmpty(n)));
                if (string.IsNullOrEmpty(name))
                {
                    name = ContactItemEntity != null ? ContactItemEntity.CompanyName : IcloudContactModel?.CompanyName;
                }
                return string.IsNullOrEmpty(name) ? LanguageResManager.GetResourceValue("contact_id_48") : name;
            }
        }

        /// <summary>The device contact's phone numbers; null for an iCloud contact.</summary>
        public List<ContactKeyValueEntity> PhoneNumbers
        {
            get { return ContactItemEntity?.PhoneNumberList; }
        }

        private byte[] _image;
        /// <summary>The picture's bytes (from the device, or downloaded from iCloud).</summary>
        public byte[] Image
        {
            get { return _image; }
            set
            {
                _image = value;
                _isHasContactImage = value != null && value.Length > 0;
                ContactHead = _isHasContactImage ? ImageHelper.GetBitmapSource(value) : null;
            }
        }

        /// <summary>Where the picture was saved on the PC, for the copy to Android.</summary>
        public string HeadIMGLocalPath { get; set; }

        private BitmapSource _contactHead;
        public BitmapSource ContactHead
        {
            get { return _contactHead; }
            set { _contactHead = value; this.OnPropertyChanged("ContactHead"); }
        }

        private bool _isCheck;
        public bool IsCheck
        {
            get { return _isCheck; }
            set { _isCheck = value; this.OnPropertyChanged("IsCheck"); }
        }

        /// <summary>
        /// Shows the contact as the device now holds it (after a load or an edit).
        /// </summary>
        public void UpdateContactItemViewModel(ContactEntity contactEntity)
        {
            ContactItemEntity = contactEntity;
            Key = contactEntity.Key;
            FirstName = contactEntity.FirstName;
            LastName = contactEntity.LastName;
            Image = contactEntity.Image;
        }

        /// <summary>
        /// The contact as an entity to write to the device: the loaded entity with the names and
        /// picture shown here. With isIncludeImage false the picture is left out.
        /// </summary>
        public ContactEntity CreateContactEntity(bool isIncludeImage)
        {
            ContactEntity source = ContactItemEntity ?? new ContactEntity { Key = Key };
            ContactEntity entity = (ContactEntity)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(source, null);
            entity.FirstName = FirstName;
            entity.LastName = LastName;
            entity.Image = isIncludeImage ? Image : null;
            return entity;
        }

        /// <summary>
        /// The contact in the companion app's form (labels as the device names them), for a copy to
        /// an Android phone. Null when there is no device contact behind this item.
        /// </summary>
        public HttpContactModel CreateContactAPKModel()
        {
            ContactEntity contact = ContactItemEntity;
            if (contact == null)
            {
                return null;
            }
            HttpContactModel model = new HttpContactModel();
            model.displayname = Value(FullName);
            model.nickname = Value(contact.Nickname);
            model.note = Value(contact.Notes);
            model.companyName = Value(contact.CompanyName);
            model.companyJob = Value(contact.JobTitle);
            if (!string.IsNullOrEmpty(HeadIMGLocalPath) && File.Exists(HeadIMGLocalPath))
            {
                model.headImage = Value(HeadIMGLocalPath);
            }
            else if (Image != null && Image.Length > 0)
            {
                model.isImage = true;
                model.contactPhoto = Image;
            }
            model.phoneData = contact.PhoneNumberList?.Select(p => Label(p.Label ?? p.Type, p.Value)).ToList();
            model.emailData = contact.EmailAddressList?.Select(p => Label(p.Label ?? p.Type, p.Value)).ToList();
            model.relationData = contact.RelatedNameList?.Select(p => Label(p.Label ?? p.Type, p.Value)).ToList();
            model.imData = contact.IMList?.Select(p => Label(p.Service, p.User)).ToList();
            model.addressData = contact.AddressLit?.Select(p => Label(p.Label ?? p.Type,
                string.Join(" ", new[] { p.Street, p.City, p.State, p.PostalCode, p.Country }.Where(v => !string.IsNullOrEmpty(v))))).ToList();
            model.eventData = contact.DateList?.Where(p => p.Value.HasValue).Select(p => Label(p.Label ?? p.Type, p.Value.Value.ToString("yyyy-MM-dd"))).ToList();
            model.websiteData = contact.UrlList?.Select(p => Value(p.Value)).ToList();
            return model;
        }

        private static HttpStringValues Value(string value)
        {
            return string.IsNullOrEmpty(value) ? null : new HttpStringValues { value = value, isdelete = false, dataid = 0 };
        }

        private static HttpLableValues Label(string label, string value)
        {
            return new HttpLableValues { lable = label, labletype = label, value = value, isdelete = false, dataid = 0 };
        }
    }
}
