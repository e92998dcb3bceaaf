/*
 * Tests two common types. ColumnInformation is written to XML and read back through XmlSerializer.
 * KeyStruct's hash, hex text, equality and ordering are checked under the Jenkins one-at-a-time
 * algorithm, which is chosen through the static SSISUtility.Hashing setting before any key is
 * built.
 */
using System.IO;
using System.Xml.Serialization;
using DalnoLin.SSIS;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Xunit;

namespace DalnoLin.SSIS.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ColumnInformationIsWrittenToXmlAndReadBack()
        {
            ColumnInformation column = new ColumnInformation("CustomerName", 42, DataType.DT_WSTR, 50, 0, 0, 1252);
            XmlSerializer serializer = new XmlSerializer(typeof(ColumnInformation));
            StringWriter text = new StringWriter();
            serializer.Serialize(text, column);

            // The data type is written as its number, 130 for DT_WSTR. The zero precision adds no
            // attribute between Length and CodePage.
            Assert.Contains("<ColumnInformation Name=\"CustomerName\" LineageID=\"42\" DataType=\"130\" Length=\"50\" CodePage=\"1252\"", text.ToString());
            ColumnInformation read = (ColumnInformation)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal("CustomerName", read.Name);
            Assert.Equal(42, read.LineageID);
            Assert.Equal(DataType.DT_WSTR, read.DataType);
            Assert.Equal(50, read.Length);
            Assert.Equal(0, read.Precision);
            Assert.Equal(1252, read.CodePage);
            Assert.True(read.IsValid);
        }

        [Fact]
        public void KeyStructHashesComparesAndPrintsItsKey()
        {
            SSISUtility.Hashing.SetHashingAlgorithm(SSISUtility.Hashing.HashAlgorithm.Jenkins_One_At_A_Time);
            KeyStruct key = new KeyStruct(new byte[] { (byte)'a' });

            Assert.Equal(unchecked((int)0xca2e9442), key.GetHashCode());
            // ToString prints each byte as two lowercase hex digits, so 'a' (0x61) gives "61" and
            // the bytes 1, 2, 0xab give "0102ab".
            Assert.Equal("61", key.ToString());
            Assert.Equal("0102ab", new KeyStruct(new byte[] { 1, 2, 0xab }).ToString());
            Assert.True(key == new KeyStruct(new byte[] { (byte)'a' }));
            Assert.True(key.Equals(new KeyStruct(new byte[] { (byte)'a' })));
            Assert.False(key == new KeyStruct(new byte[] { (byte)'b' }));
            // A key that is a prefix of a longer key sorts before it.
            Assert.True(key.CompareTo(new KeyStruct(new byte[] { (byte)'a', 0 })) < 0);
            Assert.Equal("NullKeyStruct", KeyStruct.NullKeyStruct.ToString());
        }
    }
}
