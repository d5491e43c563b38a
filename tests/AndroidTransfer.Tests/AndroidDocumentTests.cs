using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using Xunit;

namespace AndroidTransfer.Tests
{
    public class AndroidDocumentTests
    {
        [Fact]
        public void PhoneDocumentsAreSortedByTheExtensionThePhoneGives()
        {
            // The Document page hands over each phone file's extension in upper case ("PDF").
            string icon = "";
            // The extension comes without a dot in upper case; the icon key comes back lower case
            // with a dot.
            Assert.Equal(DocumentTypeEnum.PDF, FileImageManager.GetDocumentType("PDF", ref icon));
            Assert.Equal(".pdf", icon);
            Assert.Equal(DocumentTypeEnum.Word, FileImageManager.GetDocumentType("DOCX", ref icon));
            // An unknown extension gives Other.
            Assert.Equal(DocumentTypeEnum.Other, FileImageManager.GetDocumentType("Unknown", ref icon));
        }
    }
}
