// Stands in for the parts of Outlook's interop assembly (Microsoft.Office.Interop.Outlook) that
// the contact export calls. Outlook is the host program: these classes reach its automation
// object ("Outlook.Application") late bound, by member name, so they work with any Outlook
// version installed on the machine. The enum values are Outlook's.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10
    }

    public enum OlItemType
    {
        olContactItem = 2
    }

    public class Application
    {
        private readonly dynamic app;

        public Application()
        {
            Type type = Type.GetTypeFromProgID("Outlook.Application");
            if (type == null)
            {
                // When Outlook is not registered, this stub throws InvalidOperationException. The
                // interop assembly's Application throws a COMException instead.
                throw new InvalidOperationException("Outlook is not installed.");
            }
            app = Activator.CreateInstance(type);
        }

        public NameSpace GetNamespace(string type)
        {
            return new NameSpace(app.GetNamespace(type));
        }
    }

    public class NameSpace
    {
        private readonly dynamic ns;

        internal NameSpace(dynamic ns)
        {
            this.ns = ns;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            return new MAPIFolder(ns.GetDefaultFolder((int)folder));
        }
    }

    public class MAPIFolder
    {
        private readonly dynamic folder;

        internal MAPIFolder(dynamic folder)
        {
            this.folder = folder;
        }

        public Items Items
        {
            get { return new Items(folder.Items); }
        }
    }

    public class Items
    {
        private readonly dynamic items;

        internal Items(dynamic items)
        {
            this.items = items;
        }

        /// <summary>A new item of the folder; a contact item comes back as a ContactItem.</summary>
        public object Add(object type)
        {
            // The type must be an OlItemType here. A message-class string, which Outlook's
            // Items.Add also accepts, fails this cast.
            dynamic item = items.Add((int)(OlItemType)type);
            return (OlItemType)type == OlItemType.olContactItem ? new ContactItem(item) : item;
        }
    }

    public class ContactItem
    {
        private readonly dynamic item;

        internal ContactItem(dynamic item)
        {
            this.item = item;
        }

        public string FirstName { get { return item.FirstName; } set { item.FirstName = value; } }
        public string MiddleName { get { return item.MiddleName; } set { item.MiddleName = value; } }
        public string LastName { get { return item.LastName; } set { item.LastName = value; } }
        public string FullName { get { return item.FullName; } set { item.FullName = value; } }
        public string NickName { get { return item.NickName; } set { item.NickName = value; } }
        public DateTime Birthday { get { return item.Birthday; } set { item.Birthday = value; } }
        public string Body { get { return item.Body; } set { item.Body = value; } }
        public string CompanyName { get { return item.CompanyName; } set { item.CompanyName = value; } }
        public string JobTitle { get { return item.JobTitle; } set { item.JobTitle = value; } }
        public string Email1Address { get { return item.Email1Address; } set { item.Email1Address = value; } }
        public string Email2Address { get { return item.Email2Address; } set { item.Email2Address = value; } }
        public string Email3Address { get { return item.Email3Address; } set { item.Email3Address = value; } }
        public string IMAddress { get { return item.IMAddress; } set { item.IMAddress = value; } }
        public string HomeAddress { get { return item.HomeAddress; } set { item.HomeAddress = value; } }
        public string BusinessAddress { get { return item.BusinessAddress; } set { item.BusinessAddress = value; } }
        public string BusinessHomePage { get { return item.BusinessHomePage; } set { item.BusinessHomePage = value; } }
        public string MobileTelephoneNumber { get { return item.MobileTelephoneNumber; } set { item.MobileTelephoneNumber = value; } }
        public string Home2TelephoneNumber { get { return item.Home2TelephoneNumber; } set { item.Home2TelephoneNumber = value; } }
        public string BusinessTelephoneNumber { get { return item.BusinessTelephoneNumber; } set { item.BusinessTelephoneNumber = value; } }
        public string BusinessFaxNumber { get { return item.BusinessFaxNumber; } set { item.BusinessFaxNumber = value; } }
        public string HomeFaxNumber { get { return item.HomeFaxNumber; } set { item.HomeFaxNumber = value; } }
        public string CarTelephoneNumber { get { return item.CarTelephoneNumber; } set { item.CarTelephoneNumber = value; } }
        public string CompanyMainTelephoneNumber { get { return item.CompanyMainTelephoneNumber; } set { item.CompanyMainTelephoneNumber = value; } }
        public string AssistantTelephoneNumber { get { return item.AssistantTelephoneNumber; } set { item.AssistantTelephoneNumber = value; } }

        public void Save()
        {
            item.Save();
        }
    }
}
