/*
 * Holds one dated entry of a contact, a nullable date with its type and label, as bindable
 * properties and rebuilds a ContactDateEntity from them. It is created empty for a given record
 * entity name, from a stored ContactDateEntity, or from iCloud ContactDates, then edited through
 * setters that raise OnPropertyChanged. CreateDateEntity uses the same key rules as the address
 * view model. It maps a type equal to the label to a localized resource string.
 */
using System;
using AndroidTransfer.Utilities;
using SyncLibrary.Parsers.Information;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class ContactDateViewModel : ViewModelBase
    {
        private string _contactKey = "";

        private string _key = "";
        private ContactInfoCategoryEnum _contactCategory =ContactInfoCategoryEnum.date;

        private string _type = "";
        
        private string _showType = "";

        private string _label = "";

        /// <summary>
        /// A date that was never set stays null, and CreateDateEntity passes it through as null.
        /// </summary>
        private DateTime? _value;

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
        /// <summary>
        /// Raises no change notification, and CreateDateEntity does not copy it.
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

        public DateTime? Value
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
        /// A new date entry's Type starts as the literal "home", not a localized string. Label,
        /// Value and keys stay unset.
        /// </summary>
        public ContactDateViewModel(string recordEntityName)
        {
            RecordEntityName = recordEntityName;
            Type = "home";
        }
        /// <summary>
        /// ShowType starts equal to the stored Type, and Value is copied as is, including null.
        /// </summary>
        public ContactDateViewModel(ContactDateEntity contactDateEntity)
        {
            ContactKey = contactDateEntity.ContactKey;
            Key = contactDateEntity.Key;
            ContactCategory = contactDateEntity.ContactCategory;
            Type = contactDateEntity.Type;
            ShowType = contactDateEntity.Type;
            Label = contactDateEntity.Label;
            Value = contactDateEntity.Value;
            RecordEntityName = contactDateEntity.RecordEntityName;
        }
        /// <summary>
        /// Only LabelText is taken from iCloud, filling Type, ShowType and Label. Value stays null
        /// and keys and RecordEntityName stay empty, so no date is carried unless Value is set
        /// afterwards.
        /// </summary>
        public ContactDateViewModel(AndroidTransfer.iCloud.Model.ContactDates contactDateEntity)
        {
            Type = contactDateEntity.LabelText;
            ShowType = contactDateEntity.LabelText;
            Label = contactDateEntity.LabelText;
         
        }
        /// <summary>
        /// When modifying, ContactKey is kept, and Key is kept unless it is null or empty, then
        /// key.ToString() is used. Otherwise ContactKey becomes "2147483647" and Key comes from
        /// key, e.g. key 7 gives "7".
        /// </summary>
        public ContactDateEntity CreateDateEntity(string recordEntityName,bool isModify, int key)
        {
            ContactDateEntity entity = new ContactDateEntity();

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

            // A Type equal to a non-empty Label is replaced by the localized contact_id_8 string,
            // not the literal "other" used by the address view model. Otherwise Type is copied.
            if(!string.IsNullOrEmpty(Label))
            {
                if(Type == Label)
                {
                    entity.Type = LanguageResManager.GetResourceValue("contact_id_8");
                }
                else
                {
                    entity.Type = Type;
                }
            }
            else
            {
                entity.Type = Type;
            }

            entity.Label = Label;
            entity.Value = Value;
            // The argument, not the RecordEntityName property, names the entity.
            entity.RecordEntityName = recordEntityName;

            return entity;
        }
    }
}
