using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.TransferReStart;
using CommonModelLibrary.WindowModel;
using Xunit;

namespace AndroidTransfer.Tests
{
    public class TransferRetryTests
    {
        [Fact]
        public void FailedItemsAreKeptPerCategoryForTheRetry()
        {
            // The import records each item the phone refused; the completion page counts them
            // and offers to retry the step that stopped.
            TransferRestartManager manager = TransferRestartManager.GetInstance();
            try
            {
                manager.AddFailedData((int)CategoryDataType.SMS, "sms 1");
                manager.AddFailedData((int)CategoryDataType.Contact, "contact 1");
                manager.AddFailedData(MenuItemCategory.Contacts, "contact 2");
                manager.AddFailedData(99, "no category");
                Assert.Equal(3, manager.GetFailedDataCount());
                Assert.Equal(new object[] { "contact 1", "contact 2" }, manager.GetFailedData()[MenuItemCategory.Contacts]);

                manager.IsShowReTryButton = true;
                Assert.False(manager.IsShowReTryButton);
                manager.stopStep = (int)TransferStep.PusgAppSuccessData;
                manager.IsShowReTryButton = true;
                Assert.True(manager.IsShowReTryButton);

                // The push to the phone's app succeeded with nothing failed: no retry.
                manager.GetFailedData().Clear();
                Assert.False(manager.IsShowReTryButton);
            }
            finally
            {
                manager.GetFailedData().Clear();
                manager.stopStep = -1;
            }
        }
    }
}
