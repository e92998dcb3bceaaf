/*
 * Unit tests for the SSISUtility helpers, each run against small objects built in the test. These
 * are a component's metadata, an XmlWriter, a TaskHost with variables, a fake type-descriptor
 * context, and fake connections. Where shorter names Utility and DataTypeList are also called, the
 * tests assert they give the same results as the SSISUtility members. Hashing keeps a process-wide
 * algorithm choice, so its test resets the choice in a finally block before it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Xunit;
using CustomProperty = DalnoLin.SSIS.SSISUtility.CustomProperty;
using CPEx = DalnoLin.SSIS.SSISUtility.CustomProperty.CPEx;

namespace DalnoLin.SSIS.Tests
{
    public class SSISUtilityTests
    {
        private static ComponentMetaData100 NewComponent()
        {
            // The name is set because posted messages carry it as their SubComponent, which is
            // checked at 923.
            return new ComponentMetaData100 { Name = "Dimension Merge SCD" };
        }

        [Fact]
        public void CustomPropertiesOfEachKindAreCreatedLoadedReplacedAndRemoved()
        {
            ComponentMetaData100 md = NewComponent();
            DateTime when = new DateTime(2020, 5, 6, 7, 8, 9);
            // Each call creates a property of a different value kind, so ten calls give the ten
            // properties counted at 638.
            CustomProperty.Create(md, "Text", "first", "a string", CPEx.DenyExpressions);
            CustomProperty.Create(md, "Long", 5000000000L, "a long", CPEx.DenyExpressions);
            CustomProperty.Create(md, "Flag", true, "a bool", CPEx.DenyExpressions);
            CustomProperty.Create(md, "Int", 7, "an int", CPEx.DenyExpressions);
            CustomProperty.Create(md, "Decimal", 1.25m, "a decimal", CPEx.DenyExpressions);
            CustomProperty.Create(md, "List", (object)new List<string> { "x", "y" }, "an object", CPEx.DenyExpressions);
            CustomProperty.Create(md, "Size", new Size(3, 4), "a size", CPEx.DenyExpressions);
            CustomProperty.Create(md, "When", when, "a date", CPEx.DenyExpressions);
            CustomProperty.Create(md, "Maybe", (DateTime?)null, "no date", CPEx.DenyExpressions);
            CustomProperty.Create(md, "Algorithm", SSISUtility.Hashing.HashAlgorithm.Paul_Hsieh_SuperFastHash, "an enum", CPEx.DenyExpressions);
            Assert.Equal(10, md.CustomPropertyCollection.Count);

            // Load reports a missing property through this ref flag and returns the supplied
            // default instead.
            bool error = false;
            Assert.Equal("first", CustomProperty.Load(md, "Text", "default", ref error));
            Assert.Equal(5000000000L, CustomProperty.Load(md, "Long", 0L, ref error));
            Assert.True(CustomProperty.Load(md, "Flag", false, ref error));
            Assert.Equal(7, CustomProperty.Load(md, "Int", 0, ref error));
            Assert.Equal(1.25m, CustomProperty.Load(md, "Decimal", 0m, ref error));
            Assert.Equal(new List<string> { "x", "y" }, (List<string>)CustomProperty.Load(md, "List", (object)new List<string>(), ref error));
            Assert.Equal(new Size(3, 4), CustomProperty.Load(md, "Size", Size.Empty, ref error));
            Assert.Equal(when, CustomProperty.Load(md, "When", DateTime.MinValue, ref error));
            // A stored null is returned as null even though the default is a date, so a stored
            // null is kept distinct from a missing property.
            Assert.Null(CustomProperty.Load(md, "Maybe", (DateTime?)when, ref error));
            Assert.Equal(SSISUtility.Hashing.HashAlgorithm.Paul_Hsieh_SuperFastHash,
                (SSISUtility.Hashing.HashAlgorithm)CustomProperty.Load(md, "Algorithm", SSISUtility.Hashing.HashAlgorithm.Jenkins_One_At_A_Time, ref error));
            Assert.False(error);

            // Save replaces existing values, so the property count stays at ten.
            CustomProperty.Save(md, "Text", "second", false);
            CustomProperty.Save(md, "Int", 8, true);
            CustomProperty.Save(md, "Size", new Size(5, 6), false);
            CustomProperty.Save(md, "Maybe", (DateTime?)when, false);
            CustomProperty.Save(md, "Algorithm", SSISUtility.Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash, false);
            Assert.Equal(10, md.CustomPropertyCollection.Count);
            Assert.Equal("second", CustomProperty.Load(md, "Text", "default", ref error));
            Assert.Equal(8, CustomProperty.Load(md, "Int", 0, ref error));
            Assert.Equal(new Size(5, 6), CustomProperty.Load(md, "Size", Size.Empty, ref error));
            Assert.Equal(when, CustomProperty.Load(md, "Maybe", (DateTime?)null, ref error));
            Assert.Equal(SSISUtility.Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash,
                (SSISUtility.Hashing.HashAlgorithm)CustomProperty.Load(md, "Algorithm", SSISUtility.Hashing.HashAlgorithm.Jenkins_One_At_A_Time, ref error));
            Assert.False(error);

            CustomProperty.Remove(md, "Text");
            Assert.Equal(9, md.CustomPropertyCollection.Count);
            // After Remove, Load falls back to "default" and sets error to true, as 671 checks.
            Assert.Equal("default", CustomProperty.Load(md, "Text", "default", ref error));
            Assert.True(error);
        }

        [Fact]
        public void CreateKeepsAStoredValueAndSetsExpressionsDescriptionAndConverter()
        {
            ComponentMetaData100 md = NewComponent();
            CustomProperty.Create(md, "Var", "User::A", "first", CPEx.DenyExpressions);
            // Creating a property that already exists keeps its value, "User::A", but takes the
            // new description, expression setting and type converter. AllowExpressions becomes
            // CPET_NOTIFY, and the converter is stored by its assembly-qualified name.
            CustomProperty.Create(md, "Var", "User::B", "second", CPEx.AllowExpressions, typeof(SSISUtility.VariableListConverter));

            IDTSCustomProperty100 p = md.CustomPropertyCollection.Cast<IDTSCustomProperty100>().Single();
            Assert.Equal("User::A", p.Value);
            Assert.Equal("second", p.Description);
            Assert.Equal(DTSCustomPropertyExpressionType.CPET_NOTIFY, p.ExpressionType);
            Assert.Equal(typeof(SSISUtility.VariableListConverter).AssemblyQualifiedName, p.TypeConverter);
        }

        [Fact]
        public void SerializePropertyWritesOnlyNonDefaultsAndDeserializeFallsBackToDefaults()
        {
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("Item");
                // An attribute is written only when the value differs from the default. With a
                // null default, Name is written, while Count, whose value 0 equals its default, is
                // left out.
                CustomProperty.SerializeProperty(writer, "Name", "Key", null);
                CustomProperty.SerializeProperty(writer, "Count", 0, 0);
                CustomProperty.SerializeProperty(writer, "Width", 12, 0);
                CustomProperty.SerializeProperty(writer, "On", true, false);
                writer.WriteEndElement();
            }
            // Booleans are written as "True", and attributes keep the order they were written in.
            Assert.Equal("<Item Name=\"Key\" Width=\"12\" On=\"True\" />", xml.ToString());

            XmlReader reader = XmlReader.Create(new StringReader(xml.ToString()));
            reader.MoveToContent();
            Assert.Equal("Key", CustomProperty.DeserializeProperty(reader, "Name", "none"));
            // A missing attribute reads as the caller's default, so Count comes back as 3 even
            // though it was written against a default of 0.
            Assert.Equal(3, CustomProperty.DeserializeProperty(reader, "Count", 3));
            Assert.Equal(12, CustomProperty.DeserializeProperty(reader, "Width", 0));
            Assert.True(CustomProperty.DeserializeProperty(reader, "On", false));
            // Off was never written, so the default false is returned.
            Assert.False(CustomProperty.DeserializeProperty(reader, "Off", false));
        }

        [Fact]
        public void StringHashtableSerializesToOneStringAndBackWithDictionaryAndListAccess()
        {
            SSISUtility.StringHashtable table = new SSISUtility.StringHashtable();
            // The table keeps insertion order, and adding through IList stores the string as both
            // key and value.
            table.Add("b", "two");
            table["a"] = "one";
            ((IList)table).Add("same");
            // Keys are joined with '~', then a '|' follows, then the values are joined with '~' in
            // the same order.
            Assert.Equal("b~a~same|two~one~same", table.Serialize());

            SSISUtility.StringHashtable read = SSISUtility.StringHashtable.Deserialize(table.Serialize());
            Assert.Equal(3, read.Count);
            Assert.Equal("one", read["a"]);
            // A string index finds a value by key, and an int index finds it by position. A
            // missing key gives null.
            Assert.Equal("two", read[0]);
            Assert.Null(read["missing"]);
            Assert.True(read.Contains("same"));
            Assert.Equal(1, read.IndexOf((object)"one"));
            read["a"] = "uno";
            Assert.Equal("uno", read[1]);
            ((IList)read)[2] = "changed";
            Assert.True(read.Contains("changed"));
            read.Remove("b");
            List<string> keys = new List<string>();
            IDictionaryEnumerator e = read.GetEnumerator();
            while (e.MoveNext())
                keys.Add((string)e.Key + "=" + (string)e.Value);
            Assert.Equal(new[] { "a=uno", "changed=changed" }, keys);

            Assert.Empty(SSISUtility.StringHashtable.Deserialize(""));
            Assert.Empty(SSISUtility.StringHashtable.Deserialize(new SSISUtility.StringHashtable().Serialize()));
            // '|' and '~' are the separators, so a key or value holding either one is rejected,
            // and text with two '|' cannot be read back.
            Assert.Throws<ArgumentException>(() => table.Add("bad|key", "v"));
            Assert.Throws<ArgumentException>(() => table["k"] = "bad~");
            Assert.Throws<ArgumentException>(() => SSISUtility.StringHashtable.Deserialize("a|b|c"));
        }

        [Fact]
        public void DataTypeDescriptionsNameTheTypeAndItsAttributes()
        {
            // The description is the type line, then one line per attribute that applies,
            // separated by \n. A numeric type gives scale and precision, and an image type gives
            // the type line alone.
            Assert.Equal("Data type: String [DT_STR]\nLength: 20\nCode Page: 1252 (Latin I)",
                SSISUtility.DataTypeInformation.BuildDescription(DataType.DT_STR, 20, 0, 0, 1252));
            Assert.Equal("Data type: Numeric [DT_NUMERIC]\nScale: 2\nPrecision: 10",
                SSISUtility.DataTypeInformation.BuildDescription(new ColumnInformation("Amount", 1, DataType.DT_NUMERIC, 0, 10, 2, 0)));
            Assert.Equal("Data type: Image [DT_IMAGE]", SSISUtility.DataTypeInformation.BuildDescription(DataType.DT_IMAGE, 0, 0, 0, 0));
        }

        [Fact]
        public void DataTypeListsClassifyTypes()
        {
            foreach (DataType integral in new[] { DataType.DT_I1, DataType.DT_I2, DataType.DT_I4, DataType.DT_I8, DataType.DT_UI1, DataType.DT_UI2, DataType.DT_UI4, DataType.DT_UI8 })
            {
                Assert.True(SSISUtility.DataTypeList.IntegralValued.Contains(integral));
                // The unqualified DataTypeList is checked alongside SSISUtility.DataTypeList, and
                // both classify each type the same way.
                Assert.True(DataTypeList.IntegralValued.Contains(integral));
            }
            Assert.Equal(8, SSISUtility.DataTypeList.IntegralValued.Count);
            Assert.False(SSISUtility.DataTypeList.IntegralValued.Contains(DataType.DT_IMAGE));
            Assert.False(DataTypeList.IntegralValued.Contains(DataType.DT_IMAGE));
            Assert.True(SSISUtility.DataTypeList.DateValued.Contains(DataType.DT_DBTIMESTAMP2));
            Assert.True(DataTypeList.DateValued.Contains(DataType.DT_DBTIMESTAMPOFFSET));
            Assert.False(SSISUtility.DataTypeList.DateValued.Contains(DataType.DT_I4));
            Assert.True(SSISUtility.DataTypeList.StringValued.Contains(DataType.DT_NTEXT));
            Assert.False(SSISUtility.DataTypeList.StringValued.Contains(DataType.DT_BYTES));
            Assert.True(DataTypeList.BooleanValued.Contains(DataType.DT_BOOL));
            Assert.Equal(30, SSISUtility.DataTypeList.All.Count);
            SSISUtility.DataTypeList union = SSISUtility.DataTypeList.StringValued.Union(SSISUtility.DataTypeList.BooleanValued);
            // Union returns a new DataTypeList that combines two lists.
            Assert.Equal(5, union.Count);
        }

        [Fact]
        public void DataTypesCompareByTypeLengthPrecisionScaleAndCodePage()
        {
            string problem;
            // Strict requires the same type and length. Loose accepts DT_STR against DT_WSTR.
            // Superset accepts a first length at least as long as the second, so 20 against 10
            // passes and 10 against 20 fails. When a comparison fails, problem names the first
            // difference found.
            var strictness = SSISUtility.DataTypeComparer.CompareDataTypesStrictness.Strict;
            Assert.Equal(0, SSISUtility.DataTypeComparer.CompareDataTypes(DataType.DT_WSTR, 10, DataType.DT_WSTR, 10, strictness, out problem));
            Assert.NotEqual(0, SSISUtility.DataTypeComparer.CompareDataTypes(DataType.DT_STR, 10, DataType.DT_WSTR, 10, strictness, out problem));
            Assert.Equal("Type is DT_STR not DT_WSTR", problem);
            Assert.Equal(0, SSISUtility.DataTypeComparer.CompareDataTypes(DataType.DT_STR, 10, DataType.DT_WSTR, 10,
                SSISUtility.DataTypeComparer.CompareDataTypesStrictness.Loose, out problem));
            Assert.NotEqual(0, SSISUtility.DataTypeComparer.CompareDataTypes(DataType.DT_WSTR, 10, DataType.DT_WSTR, 20, strictness, out problem));
            Assert.Equal("Length is 10 not 20", problem);
            Assert.Equal(0, SSISUtility.DataTypeComparer.CompareDataTypes(DataType.DT_WSTR, 20, DataType.DT_WSTR, 10,
                SSISUtility.DataTypeComparer.CompareDataTypesStrictness.Superset, out problem));
            Assert.NotEqual(0, SSISUtility.DataTypeComparer.CompareDataTypes(DataType.DT_WSTR, 10, DataType.DT_WSTR, 20,
                SSISUtility.DataTypeComparer.CompareDataTypesStrictness.Superset, out problem));
            Assert.Equal("Length should be 10 or shorter, not 20", problem);
            // This overload also compares precision, scale and code page. Here only the scale
            // differs, 2 against 3.
            Assert.NotEqual(0, SSISUtility.DataTypeComparer.CompareDataTypes(DataType.DT_NUMERIC, 0, 10, 2, 0, DataType.DT_NUMERIC, 0, 10, 3, 0, strictness, out problem));
            Assert.Equal("Scale is 2 not 3", problem);
            Column100 output = new Column100 { Name = "b" };
            output.SetDataTypeProperties(DataType.DT_STR, 5, 0, 0, 65001);
            // This overload compares a ColumnInformation with an output column, and the code page
            // differs.
            Assert.NotEqual(0, SSISUtility.DataTypeComparer.CompareDataTypes(
                new ColumnInformation("a", 1, DataType.DT_STR, 5, 0, 0, 1252), output, strictness, out problem));
            Assert.Equal("Code page is 1252 not 65001", problem);
        }

        [Fact]
        public void FieldsCompareByTheirDataType()
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            // Values are compared as their data type, so DT_I4 2 is less than "10". Compared as
            // text, "2" would sort after "10".
            Assert.True(SSISUtility.DataTypeComparer.CompareFields(DataType.DT_I4, 2, "10", false, false, culture) < 0);
            // With both flags true, spaces and case are ignored, so " Abc " equals "abc".
            Assert.Equal(0, SSISUtility.DataTypeComparer.CompareFields(DataType.DT_WSTR, " Abc ", "abc", true, true, culture));
            Assert.True(SSISUtility.DataTypeComparer.CompareFields(DataType.DT_WSTR, "Abc", "abd", false, false, culture) < 0);
            // The byte arrays share their first byte, and the longer one sorts after the shorter.
            Assert.True(SSISUtility.DataTypeComparer.CompareFields(DataType.DT_BYTES, new byte[] { 1, 2 }, new byte[] { 1 }, false, false, culture) > 0);
            Assert.True(SSISUtility.DataTypeComparer.CompareFields(DataType.DT_NUMERIC, 1.5m, 1.25m, false, false, culture) > 0);
            Assert.True(SSISUtility.DataTypeComparer.CompareFields(DataType.DT_I1, (sbyte)-1, (sbyte)1, false, false, culture) < 0);
            Assert.True(Utility.CompareFields(DataType.DT_I1, (sbyte)-1, (sbyte)1, false, false, culture) < 0);
            DateTime early = new DateTime(2020, 1, 1), late = new DateTime(2021, 1, 1);
            foreach (DataType dateType in new[] { DataType.DT_DBTIMESTAMP, DataType.DT_DBTIME2, DataType.DT_DBTIMESTAMP2 })
            {
                Assert.True(SSISUtility.DataTypeComparer.CompareFields(dateType, early, late, false, false, culture) < 0);
                Assert.True(Utility.CompareFields(dateType, early, late, false, false, culture) < 0);
            }
            // Null sorts before any value, and two nulls compare equal.
            Assert.True(SSISUtility.DataTypeComparer.CompareFields(DataType.DT_I4, null, 1, false, false, culture) < 0);
            Assert.Equal(0, SSISUtility.DataTypeComparer.CompareFields(DataType.DT_I4, null, null, false, false, culture));
            // DT_EMPTY is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => SSISUtility.DataTypeComparer.CompareFields(DataType.DT_EMPTY, 1, 1, false, false, culture));
        }

        [Fact]
        public void ByteArraysAreBuiltFromValues()
        {
            // Values are written in little-endian byte order, so 1 becomes 1,0,0,0 and short -1
            // becomes two 0xff bytes. A decimal takes 16 bytes.
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, SSISUtility.ByteArray.ToArray(1));
            Assert.Equal(new byte[] { 0xff, 0xff }, SSISUtility.ByteArray.ToArray((short)-1));
            Assert.Equal(16, SSISUtility.ByteArray.ToArray(1.5m).Length);
            byte[] array = new byte[0];
            SSISUtility.ByteArray.Append(ref array, (byte)9);
            SSISUtility.ByteArray.Append(ref array, (ushort)0x0102);
            SSISUtility.ByteArray.Append(ref array, "AB", Encoding.ASCII);
            SSISUtility.ByteArray.Append(ref array, 'C', Encoding.Unicode);
            // Each Append grows the array in place. The byte gives 9, ushort 0x0102 gives 2,1 low
            // byte first, "AB" in ASCII gives 65,66, and 'C' in UTF-16 gives 67,0.
            Assert.Equal(new byte[] { 9, 2, 1, 65, 66, 67, 0 }, array);
        }

        [Fact]
        public void EachHashAlgorithmHashesAndHasAnInformationLink()
        {
            byte[] hello = Encoding.ASCII.GetBytes("hello");
            try
            {
                // Hash uses whatever algorithm was last set through SetHashingAlgorithm. Each
                // setting here is followed by the expected hash of "hello" under it.
                SSISUtility.Hashing.SetHashingAlgorithm(SSISUtility.Hashing.HashAlgorithm.Jenkins_One_At_A_Time);
                Assert.Equal(0xc8fd181bu, SSISUtility.Hashing.Hash(hello));
                SSISUtility.Hashing.SetHashingAlgorithm(SSISUtility.Hashing.HashAlgorithm.Paul_Hsieh_SuperFastHash);
                Assert.Equal(0xb09dc87bu, SSISUtility.Hashing.Hash(hello));
                SSISUtility.Hashing.SetHashingAlgorithm(SSISUtility.Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash);
                Assert.Equal(0x8d0c86bcu, SSISUtility.Hashing.Hash(hello));
                // An empty input hashes to 0 under the algorithm set last.
                Assert.Equal(0u, SSISUtility.Hashing.Hash(new byte[0]));
            }
            finally
            {
                // The choice is reset to the first algorithm, so later tests are not affected by
                // the one left set here.
                SSISUtility.Hashing.SetHashingAlgorithm(SSISUtility.Hashing.HashAlgorithm.Jenkins_One_At_A_Time);
            }
            Assert.Equal("http://murmurhash.example/", SSISUtility.Hashing.HashFunctionInformationLink(SSISUtility.Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash));
        }

        [Fact]
        public void EnumNamesAreShownWithSpacesAndParsedBack()
        {
            Type algorithm = typeof(SSISUtility.Hashing.HashAlgorithm);
            Assert.Equal("HashAlgorithm", SSISUtility.EnumEx.GetEnumName(algorithm));
            // Display names are the enum member names with underscores turned into spaces, in
            // declaration order.
            Assert.Equal(new[] { "Jenkins One At A Time", "Paul Hsieh SuperFastHash", "Austin Appleby Murmur2Hash" }, SSISUtility.EnumEx.GetNames(algorithm));
            Assert.Equal("Paul Hsieh SuperFastHash", SSISUtility.EnumEx.GetName(SSISUtility.Hashing.HashAlgorithm.Paul_Hsieh_SuperFastHash));
            Assert.Equal(SSISUtility.Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash, SSISUtility.EnumEx.Parse(algorithm, "Austin Appleby Murmur2Hash"));
            Assert.Equal(new object[] { SSISUtility.Hashing.HashAlgorithm.Jenkins_One_At_A_Time }, SSISUtility.EnumEx.ParseArray(algorithm, new[] { "Jenkins One At A Time" }));
            // A value that is not an enum, or a display name with no matching member, throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => SSISUtility.EnumEx.GetName("not an enum"));
            Assert.Throws<ArgumentException>(() => SSISUtility.EnumEx.Parse(algorithm, "Unknown"));
        }

        [Fact]
        public void PackageVariablesAreReadWrittenAndListed()
        {
            TaskHost package = new TaskHost();
            package.Variables.Add("Name", false, "User", "Dimension");
            package.Variables.Add("Count", false, "User", 3);
            package.Variables.Add("StartTime", true, "System", DateTime.Now);
            // The dispenser reads and writes the TaskHost's variables by their qualified names.
            VariableDispenser dispenser = new VariableDispenser(package.Variables);

            bool error = false;
            string message = null;
            Assert.Equal("Dimension", SSISUtility.Variables.ReadVariableAsString(dispenser, "User::Name", ref error, ref message));
            Assert.False(error);
            // A variable of another type returns null and explains the type in message.
            Assert.Null(SSISUtility.Variables.ReadVariableAsString(dispenser, "User::Count", ref error, ref message));
            Assert.Equal("The variable User::Count is not a String.", message);
            error = false;
            Assert.Null(SSISUtility.Variables.ReadVariableAsString(dispenser, "User::Missing", ref error, ref message));
            Assert.Equal("'User::Missing' - variable not found in package.", message);

            error = false;
            SSISUtility.Variables.WriteVariable(dispenser, "User::Count", 4, ref error, ref message);
            Assert.False(error);
            // The written value reaches the package's own variable.
            Assert.Equal(4, package.Variables["User::Count"].Value);
            SSISUtility.Variables.WriteVariable(dispenser, "User::Name", "Customer", ref error, ref message);
            Assert.Equal("Customer", SSISUtility.Variables.ReadVariableAsString(dispenser, "User::Name", ref error, ref message));
            Utility.Variables.WriteVariable(dispenser, "User::Name", "Client", ref error, ref message);
            Assert.Equal("Client", Utility.Variables.ReadVariableAsString(dispenser, "User::Name", ref error, ref message));
            Utility.Variables.WriteVariable(dispenser, "User::Name", "Customer", ref error, ref message);
            Assert.False(error);
            // Writing a variable that does not exist sets error and a message instead of throwing.
            SSISUtility.Variables.WriteVariable(dispenser, "User::Missing", 4, ref error, ref message);
            Assert.True(error);
            Assert.Equal("Variable 'User::Missing' does not exist.", message);

            SSISUtility.VariableListConverter converter = new SSISUtility.VariableListConverter();
            // The context's Instance is a PipelineHolder whose PipelineTask holds the package. The
            // list starts with an empty entry followed by the User variables in sorted order, and
            // the System variable is not listed.
            ICollection names = converter.GetStandardValues(new Context(new PipelineHolder { PipelineTask = package }));
            Assert.Equal(new[] { "", "User::Count", "User::Name" }, names.Cast<string>());
            // A null context, or an instance without a task host, returns a single diagnostic
            // string in place of names.
            Assert.Equal(new[] { "null context" }, converter.GetStandardValues(null).Cast<string>());
            Assert.Equal(new[] { "null task host prop" }, converter.GetStandardValues(new Context("no task host")).Cast<string>());
        }

        [Fact]
        public void MessagesArePostedToTheComponentAndErrorCodesTranslated()
        {
            ComponentMetaData100 md = NewComponent();
            SSISUtility.Messaging.PostError(md, "broken");
            SSISUtility.Messaging.PostWarning(md, "odd");
            SSISUtility.Messaging.PostInformation(md, "fyi");
            // Each helper appends one message of its kind, in posting order.
            Assert.Equal(new[] { "Error:broken", "Warning:odd", "Information:fyi" },
                md.Messages.ConvertAll(m => m.Kind + ":" + m.Description));
            Assert.All(md.Messages, m => Assert.Equal("Dimension Merge SCD", m.SubComponent));

            md.ErrorDescriptions[unchecked((int)0xC0202009)] = "One or more component failed validation.";
            // A hex error code in the text is looked up in the component's error descriptions, and
            // its description replaces the text.
            Assert.Equal("One or more component failed validation.", SSISUtility.GetSSISErrorMessage(md, "Failed with 0xC0202009 at run time"));
            Assert.Equal("no code here", SSISUtility.GetSSISErrorMessage(md, "no code here"));
            // Text with no code, or with a code that has no description, comes back unchanged.
            Assert.Equal("Failed with 0x80040E14", SSISUtility.GetSSISErrorMessage(md, "Failed with 0x80040E14"));
            // A COMException is translated by its error code, and any other exception gives its
            // Message.
            Assert.Equal("One or more component failed validation.", SSISUtility.GetSSISErrorMessage(md, new COMException("x", unchecked((int)0xC0202009))));
            Assert.Equal("plain", SSISUtility.GetSSISErrorMessage(md, new InvalidOperationException("plain")));
        }

        [Fact]
        public void ColumnsAreFoundByNameAndProcessorCoresCounted()
        {
            Output100 output = new Output100 { Name = "New" };
            output.OutputColumnCollection.New().Name = "Key";
            IDTSOutputColumn100 name = output.OutputColumnCollection.New();
            name.Name = "Name";
            // The same column instance is returned, and a missing name gives null.
            Assert.Same(name, SSISUtility.FindColumnByName(output, "Name"));
            Assert.Null(SSISUtility.FindColumnByName(output, "Missing"));
            // The core count is between 1 and the machine's logical processor count.
            Assert.InRange(SSISUtility.GetNumberOfProcessorCores(), 1, Environment.ProcessorCount);
        }

        [Fact]
        public void ConnectionPoolSharesAFixedNumberOfConnections()
        {
            List<FakeConnection> made = new List<FakeConnection>();
            // AcquirePool calls the factory once per pooled connection, here twice, passing the
            // transaction, as 959 and 960 check.
            SSISUtility.ConnectionPool pool = new SSISUtility.ConnectionPool(2, transaction =>
            {
                FakeConnection c = new FakeConnection { Transaction = transaction };
                c.Open();
                made.Add(c);
                return c;
            });
            Assert.False(pool.HasPoolBeenAcquired);
            pool.AcquirePool("tx");
            Assert.True(pool.HasPoolBeenAcquired);
            Assert.Equal(2, made.Count);
            Assert.All(made, c => Assert.Equal("tx", c.Transaction));

            SSISUtility.ConnectionPool.PooledConnection first = pool.UseAConnection();
            SSISUtility.ConnectionPool.PooledConnection second = pool.UseAConnection();
            // Connections in use are handed out one each, so two borrowers get two different
            // connections.
            Assert.NotSame(first.Connection, second.Connection);
            first.Dispose();
            using (SSISUtility.ConnectionPool.PooledConnection again = pool.UseAConnection())
                Assert.Same(made[0], again.Connection);
            second.Dispose();

            // ReleasePool closes every pooled connection and marks the pool as not acquired.
            pool.ReleasePool();
            Assert.False(pool.HasPoolBeenAcquired);
            Assert.All(made, c => Assert.Equal(ConnectionState.Closed, c.State));
        }

        [Fact]
        public void PerformanceProfilerTimesNamedSections()
        {
            int quick = SSISUtility.PerformanceProfiler.MarkStart("section");
            SSISUtility.PerformanceProfiler.MarkEnd("section", quick);
            int slow = SSISUtility.PerformanceProfiler.MarkStart("section");
            Thread.Sleep(50);
            SSISUtility.PerformanceProfiler.MarkEnd("section", slow);
            // Each MarkStart returns the next number, so the second mark is one past the first.
            Assert.Equal(quick + 1, slow);
            Assert.InRange(SSISUtility.PerformanceProfiler.GateMaxTime("section"), 40, 5000);
            // The quick section takes about 0 ms and the slow one at least 40 ms, so their average
            // is at least 20 and at least 10 below the maximum.
            Assert.InRange(SSISUtility.PerformanceProfiler.GateAverageTime("section"), 20, SSISUtility.PerformanceProfiler.GateMaxTime("section") - 10);
        }

        /// <summary>
        /// Stands in as the context instance and carries the package in a PipelineTask property for
        /// VariableListConverter.
        /// </summary>
        public class PipelineHolder
        {
            public TaskHost PipelineTask { get; set; }
        }

        /// <summary>
        /// Only Instance carries a value. The other members return null, or accept changes, so they
        /// do not affect the converter's results here.
        /// </summary>
        private class Context : ITypeDescriptorContext
        {
            public Context(object instance) { Instance = instance; }
            public object Instance { get; private set; }
            public IContainer Container { get { return null; } }
            public PropertyDescriptor PropertyDescriptor { get { return null; } }
            public void OnComponentChanged() { }
            public bool OnComponentChanging() { return true; }
            public object GetService(Type serviceType) { return null; }
        }

        /// <summary>
        /// Records the transaction it was made for and tracks Open and Close through State. Dispose
        /// closes it, and the members the pool test never uses throw or return defaults.
        /// </summary>
        private class FakeConnection : IDbConnection
        {
            public object Transaction;
            public ConnectionState State { get; private set; }
            public void Open() { State = ConnectionState.Open; }
            public void Close() { State = ConnectionState.Closed; }
            public string ConnectionString { get; set; }
            public int ConnectionTimeout { get { return 0; } }
            public string Database { get { return null; } }
            public IDbTransaction BeginTransaction() { throw new NotSupportedException(); }
            public IDbTransaction BeginTransaction(IsolationLevel il) { throw new NotSupportedException(); }
            public void ChangeDatabase(string databaseName) { }
            public IDbCommand CreateCommand() { throw new NotSupportedException(); }
            public void Dispose() { Close(); }
        }
    }
}
