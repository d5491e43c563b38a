/*
 * Holds one instant-messaging account of a contact (service, user name, type and label) as
 * bindable properties and turns it back into a ContactIMEntity. Instances come from a record
 * entity name for a new entry, a stored ContactIMEntity, or an iCloud IMsModel. Setters raise
 * OnPropertyChanged so edits reach bindings. CreateIMEntity keys the entity like the address and
 * date view models, but always stores the type as "other" and resolves the service through
 * LanguageResManager, clearing the label when no service name comes back.
 */
using AndroidTransfer.Utilities;
using SyncLibrary.Parsers.Information;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class ContactIMViewModel : ViewModelBase
    {
        private string _contactKey = "";

        private string _key = "";
        /// <summary>
        /// Only the entity constructor overwrites this category.
        /// </summary>
        private ContactInfoCategoryEnum _contactCategory =ContactInfoCategoryEnum.im;

        private string _service = "";

        private string _type = "";

        private string _showType = "";

        private string _label = "";

        private string _user = "";

        private string _recordEntityName = "";

        /// <summary>
        /// Starts as null, unlike the string fields above.
        /// </summary>
        private string _modifiedType;

        private string _fileForeGround = "#000000";

        public string ContactKey
        {
            get
            {
                return _contactKey;
            }
            set
            {
                _contactKey = value;
                OnPropertyChanged("ContactKey");
            }
        }
        /// <summary>
        /// No change notification, and CreateIMEntity does not copy it.
        /// </summary>
        public string ModifiedType
        {
            get
            {
                return _modifiedType;
            }
            set
            {
                _modifiedType = value;
            }
        }
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }
        public ContactInfoCategoryEnum ContactCategory
        {
            get
            {
                return _contactCategory;
            }
            set
            {
                _contactCategory = value;
                OnPropertyChanged("ContactCategory");
            }
        }

        public string Service
        {
            get
            {
                return _service;
            }
            set
            {
                _service = value;
                OnPropertyChanged("Service");
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        public string ShowType
        {
            get
            {
                return _showType;
            }
            set
            {
                _showType = value;
                OnPropertyChanged("ShowType");
            }
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
                OnPropertyChanged("Label");
            }
        }

        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }

        public string RecordEntityName
        {
            get
            {
                return _recordEntityName;
            }
            set
            {
                _recordEntityName = value;
                OnPropertyChanged("RecordEntityName");
            }
        }
        /// <summary>
        /// Reads always return the localized RoutineStrFontColor value. The setter stores into
        /// _fileForeGround and raises the notification.
        /// </summary>
        public string FileForeGround
        {
            get { return LanguageResManager.GetResourceValue("RoutineStrFontColor"); }
            set
            {
                _fileForeGround = value;
                OnPropertyChanged("FileForeGround");
            }
        }
        /// <summary>
        /// Type starts as the localized contact_id_5 string, while service, user and label stay
        /// empty.
        /// </summary>
        public ContactIMViewModel(string recordEntityName)
        {
            RecordEntityName = recordEntityName;
            Type = LanguageResManager.GetResourceValue("contact_id_5");

        }

        /// <summary>
        /// ShowType starts equal to the stored Type.
        /// </summary>
        public ContactIMViewModel(ContactIMEntity imEntity)
        {
            ContactKey = imEntity.ContactKey;
            Key = imEntity.Key;
            ContactCategory = imEntity.ContactCategory;
            Service = imEntity.Service;
            Type = imEntity.Type;
            ShowType = imEntity.Type;
            Label = imEntity.Label;
            User = imEntity.User;
            RecordEntityName = imEntity.RecordEntityName;

        }
        
        /// <summary>
        /// The iCloud user name fills both TitleName, which this class inherits, and User.
        /// LabelText fills Type, ShowType and Label, while keys and RecordEntityName stay empty.
        /// </summary>
        public ContactIMViewModel(AndroidTransfer.iCloud.Model.IMsModel imEntity)
        {
            TitleName = imEntity.Fields.UserName;
            Service = imEntity.Fields.IMServiceData;
            Type = imEntity.LabelText;
            ShowType = imEntity.LabelText;
            Label = imEntity.LabelText;
            User = imEntity.Fields.UserName;
        }
        /// <summary>
        /// When modifying, ContactKey is kept, and Key falls back to key.ToString() only if it is
        /// null or empty. For a new contact, ContactKey is "2147483647" and Key comes from key,
        /// e.g. key 2 gives "2".
        /// </summary>
        public ContactIMEntity CreateIMEntity(string recordEntityName, bool isModify, int key)
        {
            ContactIMEntity entity = new ContactIMEntity();

            if (isModify)
            {
                entity.ContactKey = ContactKey;
                if (!string.IsNullOrEmpty(Key))
                {
                    entity.Key = Key;
                }
                else { entity.Key = @key.ToString();}
                
            }
            else
            {
                entity.ContactKey = int.MaxValue.ToString();
                entity.Key = @key.ToString();
            }

            entity.ContactCategory = ContactCategory;

            // Type is fixed to "other" whatever the Type property holds.
            entity.Type = "other";

            // Service is replaced by whatever GetContactServiceName returns for it. A null or
            // empty result is stored as the service and also blanks the entity Label. Otherwise
            // both the looked-up name and the Label property are stored.
            var serviceName = LanguageResManager.GetContactServiceName(Service);
            if (string.IsNullOrEmpty(serviceName))
            {
                entity.Label = "";
                entity.Service = serviceName;
            }
            else
            {
                entity.Service = serviceName;
                entity.Label = Label;
            }
            // User is copied unchanged, and the recordEntityName argument, not the property, names
            // the entity.
            entity.User = User;

            entity.RecordEntityName = recordEntityName;

            return entity;
        }
    }
}
