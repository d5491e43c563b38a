/*
 * Holds one generic labelled value of a contact, such as a phone number, email address, URL or
 * related name, and converts it into a ContactKeyValueEntity. When an entry is created from a
 * record entity name, that name decides the default type. Entries can also come from a stored
 * ContactKeyValueEntity or from one of four iCloud models, whose label text is lowercased for
 * display. Setters raise OnPropertyChanged except for ModifiedType and IsCustomLable.
 * CreateKeyValueEntity uses the shared key rules and, when IsCustomLable is set, stores the type
 * as "other" with the Type text as the label.
 */
using AndroidTransfer.Utilities;
using SyncLibrary.Parsers.Information;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class ContactKeyValueViewModel : ViewModelBase
    {
        /// <summary>
        /// Record entity names compared against RecordEntityName in the name-based constructor.
        /// </summary>
        private const string PHONE_NUMBER_ENTITY_NAME = "com.apple.contacts.Phone Number";

        private const string EMAIL_ADDRESS_ENTITY_NAME = "com.apple.contacts.Email Address";

        private const string STREET_ADDRESS_ENTITY_NAME = "com.apple.contacts.Street Address";

        private const string RELATED_NAME_ENTITY_NAME = "com.apple.contacts.Related Name";

        private const string IM_ENTITY_NAME = "com.apple.contacts.IM";

        private const string DATE_ENTITY_NAME = "com.apple.contacts.Date";

        private const string URL_ENTITY_NAME = "com.apple.contacts.URL";

        private string _contactKey = "";

        private string _key = "";

        /// <summary>
        /// This has no initializer, so it holds the enum's default value until assigned. Only the
        /// entity constructor assigns it.
        /// </summary>
        private ContactInfoCategoryEnum _contactCategory;

        private string _type = "";

        private string _showType = "";

        private string _label = "";

        /// <summary>
        /// Set only from outside, and read by CreateKeyValueEntity to decide how Type and Label are
        /// stored.
        /// </summary>
        private bool _isCustomLable;

        private string _value = "";

        private string _recordEntityName = "";

        private string _modifiedType;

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

        /// <summary>
        /// Plain flag with no change notification. When it is true, CreateKeyValueEntity moves the
        /// Type text into Label.
        /// </summary>
        public bool IsCustomLable
        {
            get
            {
                return _isCustomLable;
            }
            set
            {
                _isCustomLable = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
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
        /// The default Type depends on the record name: phone numbers get contact_id_4, email
        /// addresses and URLs get contact_id_5, and related names get contact_id_8. Any other name,
        /// including the street address, IM and date names, leaves Type empty.
        /// </summary>
        public ContactKeyValueViewModel(string recordName)
        {
            RecordEntityName = recordName;

            // The _type field is assigned directly, so no Type notification is raised during
            // construction.
            if (RecordEntityName == PHONE_NUMBER_ENTITY_NAME)
            {
                _type = LanguageResManager.GetResourceValue("contact_id_4");
            }
            else if (RecordEntityName == EMAIL_ADDRESS_ENTITY_NAME)
            {
                _type = LanguageResManager.GetResourceValue("contact_id_5");
            }
            else if (RecordEntityName == URL_ENTITY_NAME)
            {
                _type = LanguageResManager.GetResourceValue("contact_id_5");
            }
            else if (RecordEntityName == RELATED_NAME_ENTITY_NAME)
            {
                _type = LanguageResManager.GetResourceValue("contact_id_8");
            }
            
        }
        /// <summary>
        /// ShowType starts equal to the stored Type.
        /// </summary>
        public ContactKeyValueViewModel(ContactKeyValueEntity keyValueEntity)
        {
            ContactKey = keyValueEntity.ContactKey;
            Key = keyValueEntity.Key;
            ContactCategory = keyValueEntity.ContactCategory;
            Type = keyValueEntity.Type;
            ShowType = keyValueEntity.Type;
            Label = keyValueEntity.Label;
            Value = keyValueEntity.Value;
            RecordEntityName = keyValueEntity.RecordEntityName;
        }

        /// <summary>
        /// Type keeps LabelText as given, while ShowType and Label get it lowercased, e.g. "Mobile"
        /// gives Type "Mobile" and ShowType and Label "mobile". An empty or null LabelText leaves
        /// ShowType and Label as empty strings. Keys, category and entity name are not set.
        /// </summary>
        public ContactKeyValueViewModel(AndroidTransfer.iCloud.Model.PhoneModel keyValueEntity)
        {
            Type = keyValueEntity.LabelText;
            if (!string.IsNullOrEmpty(keyValueEntity.LabelText))
            {
                ShowType = keyValueEntity.LabelText.ToLower();
                Label = keyValueEntity.LabelText.ToLower();
            }
           
            Value = keyValueEntity.FieldText;

        }
        /// <summary>
        /// Same label and value mapping as the phone constructor, for an iCloud URL.
        /// </summary>
        public ContactKeyValueViewModel(AndroidTransfer.iCloud.Model.URLsModel keyValueEntity)
        {
            Type = keyValueEntity.LabelText;
            if (!string.IsNullOrEmpty(keyValueEntity.LabelText))
            {
                ShowType = keyValueEntity.LabelText.ToLower();
                Label = keyValueEntity.LabelText.ToLower();
            }

            Value = keyValueEntity.FieldText;

        }
        /// <summary>
        /// Same label and value mapping, for an iCloud email address.
        /// </summary>
        public ContactKeyValueViewModel(AndroidTransfer.iCloud.Model.EmailsModel keyValueEntity)
        {
            Type = keyValueEntity.LabelText;
            if (!string.IsNullOrEmpty(keyValueEntity.LabelText))
            {
                ShowType = keyValueEntity.LabelText.ToLower();
                Label = keyValueEntity.LabelText.ToLower();
            }

            Value = keyValueEntity.FieldText;

        }
        /// <summary>
        /// Same label and value mapping, for an iCloud related name.
        /// </summary>
        public ContactKeyValueViewModel(AndroidTransfer.iCloud.Model.RelatedNames keyValueEntity)
        {
            Type = keyValueEntity.LabelText;
            if (!string.IsNullOrEmpty(keyValueEntity.LabelText))
            {
                ShowType = keyValueEntity.LabelText.ToLower();
                Label = keyValueEntity.LabelText.ToLower();
            }

            Value = keyValueEntity.FieldText;

        }
        /// <summary>
        /// Modifying keeps ContactKey and a non-empty Key, else key.ToString() is used. A new
        /// contact gets ContactKey "2147483647" and Key from key, e.g. key 5 gives "5".
        /// ContactCategory is copied whatever value it holds.
        /// </summary>
        public ContactKeyValueEntity CreateKeyValueEntity(string recordEntityName, bool isModify, int key)
        {
            ContactKeyValueEntity entity = new ContactKeyValueEntity();

            if (isModify)
            {
                entity.ContactKey = ContactKey;
                if (!string.IsNullOrEmpty(Key))
                {
                    entity.Key = Key;
                }
                else { entity.Key = @key.ToString(); }
                
            }
            else
            {
                entity.ContactKey = int.MaxValue.ToString();
                entity.Key = @key.ToString();
            }

            entity.ContactCategory = ContactCategory;
  
            // With a custom label, Type is stored as "other" and the Type text becomes the entity
            // Label, e.g. Type "Gym" gives Type "other" and Label "Gym", and the Label property is
            // ignored. Otherwise Type and Label pass through unchanged.
            if (IsCustomLable)
            {
                entity.Type = "other";
                entity.Label = Type;
            }
            else
            {
                entity.Type = Type;
                entity.Label = Label;
            }
            entity.Value = Value;

            // The argument, not RecordEntityName, names the entity. ModifiedType and ShowType are
            // not copied.
            entity.RecordEntityName = recordEntityName;

            return entity;
        }
    }
}
