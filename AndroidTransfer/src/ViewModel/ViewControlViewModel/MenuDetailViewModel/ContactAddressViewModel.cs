/*
 * Holds one postal address of a contact as bindable properties and turns it back into a
 * ContactAddressEntity. An instance is filled empty for a new address, from a stored
 * ContactAddressEntity, or from an iCloud StreetAddressesModel. The UI then edits it through
 * setters that raise OnPropertyChanged, except ModifiedType. CreateAddressEntity reads the current
 * values at save time, picks keys by whether the contact is being modified, and normalises a type
 * that matches its label.
 */
using AndroidTransfer.Utilities;
using SyncLibrary.Parsers.Information;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel
{
    public class ContactAddressViewModel : ViewModelBase
    {
        private string _contactKey = "";

        private string _key = "";
        /// <summary>
        /// Only the entity constructor overwrites this, so the parameterless and iCloud
        /// constructors keep the address category.
        /// </summary>
        private ContactInfoCategoryEnum _contactCategory = ContactInfoCategoryEnum.address;

        private string _country = "";

        private string _postalCode = "";

        private string _state = "";

        private string _street = "";

        private string _type = "";

        private string _showType = "";

        private string _label = "";

        private string _city = "";

        private string _recordEntityName = "";

        /// <summary>
        /// Unlike the string fields above, this starts as null rather than empty.
        /// </summary>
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
        /// <summary>
        /// The setter raises no OnPropertyChanged, and CreateAddressEntity does not copy this
        /// value.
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
        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                _country = value;
                OnPropertyChanged("Country");
            }
        }

        public string PostalCode
        {
            get
            {
                return _postalCode;
            }
            set
            {
                _postalCode = value;
                OnPropertyChanged("PostalCode");
            }
        }

        public string State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public string Street
        {
            get
            {
                return _street;
            }
            set
            {
                _street = value;
                OnPropertyChanged("Street");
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

        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;
                OnPropertyChanged("City");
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
        /// A new address gets the street address record name and the localized contact_id_5 string
        /// as its Type. Keys stay empty, so CreateAddressEntity takes Key from its key argument.
        /// </summary>
        public ContactAddressViewModel()
        {
            RecordEntityName = "com.apple.contacts.Street Address";
            Type = LanguageResManager.GetResourceValue("contact_id_5");
        }

        /// <summary>
        /// ShowType is seeded from the entity's Type, so the shown type starts equal to the stored
        /// one.
        /// </summary>
        public ContactAddressViewModel(ContactAddressEntity addressEntity)
        {
            ContactKey = addressEntity.ContactKey;
            Key = addressEntity.Key;
            ContactCategory = addressEntity.ContactCategory;
            Country = addressEntity.Country;
            PostalCode = addressEntity.PostalCode;
            State = addressEntity.State;
            Street = addressEntity.Street;
            Type = addressEntity.Type;
            ShowType = addressEntity.Type;
            Label = addressEntity.Label;
            City = addressEntity.City;
            RecordEntityName = addressEntity.RecordEntityName;

        }
        /// <summary>
        /// Keys, postal code, state and entity name stay empty strings here. The single LabelText
        /// fills Type, ShowType and Label, so Type equals Label, and a non-empty LabelText becomes
        /// "other" in CreateAddressEntity unless Type is edited first.
        /// </summary>
        public ContactAddressViewModel(AndroidTransfer.iCloud.Model.StreetAddressesModel addressEntity)
        {
            Country = addressEntity.Fields.Country;
            Street = addressEntity.Fields.Street;
            Type = addressEntity.LabelText;
            ShowType = addressEntity.LabelText;
            Label = addressEntity.LabelText;
            City = addressEntity.Fields.City;

        }
        /// <summary>
        /// The recordEntityName argument, not the RecordEntityName property, becomes the entity's
        /// name.
        /// </summary>
        public ContactAddressEntity CreateAddressEntity(string recordEntityName, bool isModify, int key)
        {
            ContactAddressEntity entity = new ContactAddressEntity();

            // When modifying, ContactKey is kept as is. Key is kept unless it is null or empty, in
            // which case key.ToString() is used, e.g. key 3 gives "3".
            if (isModify)
            {
                entity.ContactKey = ContactKey;
                if (!string.IsNullOrEmpty(Key))
                {
                    entity.Key = Key;
                }
                else
                {
                    entity.Key = @key.ToString();
                }
                
            }
            else
            {
                // For a new contact, ContactKey is always "2147483647" (int.MaxValue) and Key
                // always comes from the argument, whatever the view model holds.
                entity.ContactKey = int.MaxValue.ToString();
                entity.Key = @key.ToString();
            }

            entity.ContactCategory = ContactCategory;

            entity.Country = Country;

            entity.PostalCode = PostalCode;

            entity.State = State;

            entity.Street = Street;

            // A Type equal to a non-empty Label is stored as "other", e.g. Type "Work" with Label
            // "Work" yields "other". Type "Work" with Label "" or "Home" stays "Work", and Label
            // is copied unchanged.
            if(!string.IsNullOrEmpty(Label))
            {
                if(Type == Label)
                {
                    entity.Type = "other";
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

            entity.City = City;

            entity.RecordEntityName = recordEntityName;

            return entity;
        }
    }
}
