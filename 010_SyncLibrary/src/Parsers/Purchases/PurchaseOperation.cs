using System.Collections.Generic;
using IPhoneConnector;

namespace SyncLibrary.Parsers.Purchases
{
    /// <summary>
    /// Items bought on the device and not yet copied to a computer: the files of its Purchases
    /// folder.
    /// </summary>
    public class PurchasesInfo
    {
        private List<IPhoneFileInfo> _files = new List<IPhoneFileInfo>();

        public List<IPhoneFileInfo> Files
        {
            get { return _files; }
        }
    }

    public class PurchaseOperation
    {
        internal const string PurchasesPath = "/Purchases";

        private IPhone _iPod;

        public PurchaseOperation(IPhone iPod)
        {
            _iPod = iPod;
        }

        public PurchasesInfo GetPurchases()
        {
            PurchasesInfo purchases = new PurchasesInfo();
            if (_iPod.ItemExists(PurchasesPath))
            {
                List<IPhoneFileInfo> files = _iPod.GetItemsInDirectory(PurchasesPath, DirectoryItems.Files);
                if (files != null)
                {
                    purchases.Files.AddRange(files);
                }
            }
            return purchases;
        }
    }
}
