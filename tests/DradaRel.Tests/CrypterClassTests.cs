/*
 * Checks CrypterClass round trips in two cases. A document encrypted to a file with one key
 * decrypts with the same key to identical XML, and the file holds none of its tag text in the
 * clear. A file of plain, unencrypted XML does not load: decrypting it leaves the target document
 * with no nodes rather than throwing.
 */
using System.IO;
using System.Text;
using System.Xml;
using DradaRel;
using Xunit;

namespace DradaRel.Tests
{
    public class CrypterClassTests
    {
        private const string Key = "CRYPT_KEY_PLACEHOLDER";

        [Fact]
        public void EncryptedDocumentComesBackEqual()
        {
            // Saved configurations declare windows-1251, as GenerateConfigXML writes them.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1251\"?><root><saveparam><idx>MODE</idx><newval>Работа</newval></saveparam></root>");
            string path = Path.GetTempFileName();
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Create))
                    new CrypterClass(Key).EncryptXmlToFile(doc, stream);
                // Latin1 maps each byte to one character, so the raw file can be searched for the
                // tag name.
                Assert.DoesNotContain("saveparam", File.ReadAllText(path, Encoding.Latin1));

                XmlDocument loaded = new XmlDocument();
                using (FileStream stream = new FileStream(path, FileMode.Open))
                    new CrypterClass(Key).DecryptFileToXml(stream, loaded);
                // OuterXml includes the declaration and the Cyrillic value, so both must survive
                // encryption unchanged.
                Assert.Equal(doc.OuterXml, loaded.OuterXml);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PlainXmlFileLeavesDocumentEmpty()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<?xml version=\"1.0\"?><root><saveparam><idx>MODE</idx><newval>1</newval></saveparam></root>");
                XmlDocument doc = new XmlDocument();
                using (FileStream stream = new FileStream(path, FileMode.Open))
                    new CrypterClass(Key).DecryptFileToXml(stream, doc);
                // No child nodes, not even a declaration, means nothing from the plain file was
                // loaded.
                Assert.Equal(0, doc.ChildNodes.Count);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
