/*
 * Models one labelled value of a contact, such as a number or address, together with the label
 * picker that goes with it. Each CreateMenuItem method replaces MenuItemList with a fixed set of
 * items built from resource keys. It then copies the first item's localized name into Lable and
 * marks that item selected. The item type turns its key into display text when the key is assigned
 * and again whenever the language changes. GetLableValues and GetStringValues pack the current
 * value into the HTTP library's models for sending.
 */
using AndroidTransfer.ViewModel;
using System.Windows;
using AndroidTransfer.Utilities;
using System.Collections.ObjectModel;

namespace AndroidTransfer.Model.AndroidModel
{
    public class ContactListModel : AndroidBaseDataModel
    {
        /// <summary>
        /// Bound label text. Every CreateMenuItem method sets it to the localized name of the first
        /// item in the freshly built list.
        /// </summary>
        string _lable;
        public string Lable
        {
            get { return _lable; }
            set { _lable = value; OnPropertyChanged("Lable"); }
        }
        private string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        /// <summary>
        /// Plain storage without change notification. It starts as "", whereas Value starts as
        /// null.
        /// </summary>
        public string CachesValue
        {
            get { return _cachesValue; }
            set { _cachesValue = value; }
        }
        private string _cachesValue = "";
        private string _labletype;
        public string Labletype
        {
            get { return _labletype; }
            set { _labletype = value; }
        }

        /// <summary>
        /// The address parts and the delete flag below are plain fields without change
        /// notification, so UI bound to them does not refresh when code changes them.
        /// </summary>
        private string street;
        public string Street
        {
            get { return street; }
            set { street = value; }
        }
        private string city;
        public string City
        {
            get { return city; }
            set { city = value; }
        }
        private string state;
        public string State
        {
            get { return state; }
            set { state = value; }
        }
        private string postalcode;
        public string PostalCode
        {
            get { return postalcode; }
            set { postalcode = value; }
        }
        private string country;
        public string Country
        {
            get { return country; }
            set { country = value; }
        }
        private bool isDelete;
        public bool IsDelete
        {
            get { return isDelete; }
            set { isDelete = value; }
        }

        private ObservableCollection<ConatctMenuItemModel> _menuItemList;
        public ObservableCollection<ConatctMenuItemModel> MenuItemList
        {
            get { return _menuItemList; }
            // Replacing the collection raises MenuItemList so that bindings move to the new
            // instance. Items added to it afterwards are reported by the collection's own change
            // events.
            set
            {
                _menuItemList = value;
                OnPropertyChanged("MenuItemList");
            }
        }

        /// <summary>
        /// Builds ten items. The loop adds nine keys, contact_id_4 through contact_id_12, and
        /// contact_id_13, marked IsCustomize, follows as the last entry.
        /// </summary>
        public void CreateMenuItemPhone()
        {
            // All steps run in one delegate handed to FunctionInvoke.InvokeByMainThread, as in
            // every CreateMenuItem method here. The list is therefore replaced, filled and given
            // its first selection in a single call.
            FunctionInvoke.InvokeByMainThread(() =>
            {
                MenuItemList = new ObservableCollection<ConatctMenuItemModel>();

                for (int i = 4; i <= 12; i++)
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_" + i;
                    MenuItemList.Add(model);
                }
                ConatctMenuItemModel tempModel = new ConatctMenuItemModel();
                tempModel.ItemNameKey = "contact_id_13";
                tempModel.IsCustomize = true;
                MenuItemList.Add(tempModel);

                // ItemName is already filled here because the ItemNameKey setter looked it up on
                // assignment, so Lable takes the first item's localized text. Index 0 always
                // exists because the list was just filled.
                this.Lable = MenuItemList[0].ItemName;


                // No other item needs deselecting because every item in the new list starts
                // unselected.
                MenuItemList[0].IsSelected = true;
            });
        }
        /// <summary>
        /// Four items in this order: contact_id_5, contact_id_6, contact_id_8, then the
        /// customizable contact_id_13. Lable therefore starts as the text for contact_id_5.
        /// </summary>
        public void CreateMenuItemEmail()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                MenuItemList = new ObservableCollection<ConatctMenuItemModel>();

                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_5";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_6";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_8";
                    MenuItemList.Add(model);
                }
                ConatctMenuItemModel tempModel = new ConatctMenuItemModel();
                tempModel.ItemNameKey = "contact_id_13";
                tempModel.IsCustomize = true;
                MenuItemList.Add(tempModel);
                this.Lable = MenuItemList[0].ItemName;


                MenuItemList[0].IsSelected = true;
            });
        }
        /// <summary>
        /// Four items in this order: contact_id_14, contact_id_5, contact_id_6 and contact_id_8.
        /// Unlike the phone and e-mail lists, this one has no customizable entry.
        /// </summary>
        public void CreateMenuItemURL()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                MenuItemList = new ObservableCollection<ConatctMenuItemModel>();
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_14";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_5";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_6";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_8";
                    MenuItemList.Add(model);
                }
                this.Lable = MenuItemList[0].ItemName;
                MenuItemList[0].IsSelected = true;
            });
        }
        /// <summary>
        /// Thirteen items: the loop adds the eleven keys contact_id_17 through contact_id_27, then
        /// come contact_id_8 and the customizable contact_id_13.
        /// </summary>
        public void CreateMenuItmeRelated()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                MenuItemList = new ObservableCollection<ConatctMenuItemModel>();
                for (int i = 17; i <= 27; i++)
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_" + i;
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_8";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel tempModel = new ConatctMenuItemModel();
                    tempModel.ItemNameKey = "contact_id_13";
                    tempModel.IsCustomize = true;
                    MenuItemList.Add(tempModel);
                }
                this.Lable = MenuItemList[0].ItemName;

                MenuItemList[0].IsSelected = true;
            });
        }
        /// <summary>
        /// The same four keys in the same order as CreateMenuItemEmail: contact_id_5, contact_id_6,
        /// contact_id_8, then the customizable contact_id_13.
        /// </summary>
        public void CreateMenuItmeStreet()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                MenuItemList = new ObservableCollection<ConatctMenuItemModel>();
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_5";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_6";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_8";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel tempModel = new ConatctMenuItemModel();
                    tempModel.ItemNameKey = "contact_id_13";
                    tempModel.IsCustomize = true;
                    MenuItemList.Add(tempModel);
                }
                this.Lable = MenuItemList[0].ItemName;

                MenuItemList[0].IsSelected = true;
            });
        }
        public void CreateMenuItmeInstance()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                MenuItemList = new ObservableCollection<ConatctMenuItemModel>();
                // The upper bound is exclusive, so i runs from 28 to 37 and gives ten items. This
                // list has no customizable entry.
                for (int i = 28; i < 38; i++)
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_" + i;
                    MenuItemList.Add(model);
                }
                this.Lable = MenuItemList[0].ItemName;

                MenuItemList[0].IsSelected = true;
            });
        }
        /// <summary>
        /// Four items in this order: contact_id_38, contact_id_39, contact_id_8, then the
        /// customizable contact_id_13.
        /// </summary>
        public void CreateMenuItmeDate()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                MenuItemList = new ObservableCollection<ConatctMenuItemModel>();
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_38";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_39";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel model = new ConatctMenuItemModel();
                    model.ItemNameKey = "contact_id_8";
                    MenuItemList.Add(model);
                }
                {
                    ConatctMenuItemModel tempModel = new ConatctMenuItemModel();
                    tempModel.ItemNameKey = "contact_id_13";
                    tempModel.IsCustomize = true;
                    MenuItemList.Add(tempModel);
                }

                this.Lable = MenuItemList[0].ItemName;

                MenuItemList[0].IsSelected = true;
            });
        }


        /// <summary>
        /// Packs Value, Lable and IsDelete into the HTTP label model. labletype is always sent as
        /// the string "0" and dataid as 0, whatever this object's Labletype property holds.
        /// </summary>
        public AdHttpCommLibrary.Model.HttpLableValues GetLableValues()
        {
            AdHttpCommLibrary.Model.HttpLableValues lableValues = new AdHttpCommLibrary.Model.HttpLableValues()
            {
                value = this.Value,
                lable = this.Lable,
                labletype = "0",
                dataid = 0,
                isdelete = this.IsDelete,
            };
            return lableValues;

        }
        /// <summary>
        /// Like GetLableValues but for entries that have no label: only Value, IsDelete and a
        /// dataid of 0 are sent.
        /// </summary>
        public AdHttpCommLibrary.Model.HttpStringValues GetStringValues()
        {
            AdHttpCommLibrary.Model.HttpStringValues stringValues = new AdHttpCommLibrary.Model.HttpStringValues()
            {
                value = this.Value,
                dataid = 0,
                isdelete = this.IsDelete,
            };
            return stringValues;
        }


    }

    /// <summary>
    /// Menu entry that shows localized text for a resource key. ItemNameKey is the input, ItemName
    /// is the bound output, and IsSelected, which the list builders set, comes from ViewModelBase
    /// because this class does not declare it.
    /// </summary>
    public class ConatctMenuItemModel : ViewModelBase
    {
        string _itemNameKey;
        string _itemName;
        bool _isCustomize;
        /// <summary>
        /// Subscribes to the language-change event of the RadioNotification singleton so ItemName
        /// follows the current language. The singleton holds only a weak reference to the item;
        /// the subscription removes itself once the item has been collected.
        /// </summary>
        public ConatctMenuItemModel()
        {
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.ConatctMenuItemModel_UpdateLanguageEvent());
        }

        /// <summary>
        /// Re-reads the text for the stored key when the language changes. An item that never got a
        /// key keeps its current ItemName.
        /// </summary>
        void ConatctMenuItemModel_UpdateLanguageEvent()
        {
            if (!string.IsNullOrEmpty(this._itemNameKey))
            {
                ItemName = LanguageResManager.GetResourceValue(this._itemNameKey);
            }
        }

        public string ItemNameKey
        {
            get { return _itemNameKey; }
            set
            {
                _itemNameKey = value;
                // A null or empty key is still stored but leaves ItemName unchanged, so the text
                // from an earlier key stays on display.
                if (!string.IsNullOrEmpty(value))
                {
                    ItemName = LanguageResManager.GetResourceValue(value);
                }
            }
        }
        public string ItemName
        {
            get { return _itemName; }
            set { _itemName = value; OnPropertyChanged("ItemName"); }
        }
        /// <summary>
        /// Set to true on the contact_id_13 entries built above. This is a plain property, so
        /// changes to it are not announced to bindings.
        /// </summary>
        public bool IsCustomize
        {
            get { return _isCustomize; }
            set { _isCustomize = value; }
        }
    }
}
