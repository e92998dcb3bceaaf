/*
 * Holds the editable settings of the dimension merge component together with facts read from its
 * metadata, and stores the settings as one XML string. The public constructor reads each input's
 * attachment state and columns, creates one output entry per output kind and one definition per
 * existing dimension column, then sets defaults. EncodeToString and DecodeFromString use
 * reflection to turn every public settable property of this object and its nested settings into
 * XML attributes and back. Decoding fills the entries a constructor built rather than creating new
 * ones, and Clone relies on that pairing to copy the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// The settings of a Dimension Merge SCD component, with the facts about its inputs and outputs that are read
    /// from the component's metadata. The settings are stored in one custom property as XML.
    /// </summary>
    public class DimensionMergeSCDConfiguration : ISerializableObject
    {
        #region Enumerations
        /// <summary>
        /// ValidateIndicatorColumn checks the columns typed SCD2CurrentRecord and
        /// InferredMemberIndicator, and GetItems collects the Audit ones.
        /// </summary>
        public enum SCDColumnType { Other, SCD2CurrentRecord, InferredMemberIndicator, Audit }

        public enum SCDColumnTypeGroup { Auditing }

        /// <summary>
        /// The constructor creates one output entry per value, finding the output by the name
        /// SSISUtility.EnumEx gives the value.
        /// </summary>
        public enum Output_Type { Unchanged, New, Deleted, Updated_SCD1, Expired_SCD2, New_SCD2, Invalid_Input }

        /// <summary>
        /// SetDebugShow and GetDebugShow keep the chosen types in a list that EncodeToString saves
        /// as a comma-separated attribute.
        /// </summary>
        public enum DebugMessageType { Status, API, Threading, BKInput, BKMatching, SCDProcessing, Output }
        #endregion

        #region Nested Classes
        /// <summary>An input of the component: whether it is attached, and the columns it receives.</summary>
        public class InputInformation
        {
            /// <summary>
            /// The columns come from the virtual input, so they are those the upstream component
            /// offers; the copy constructor shares this instance rather than rereading it.
            /// </summary>
            public InputInformation(IDTSInput100 input)
            {
                Name = input.Name;
                IsAttached = input.IsAttached;
                Columns = new ColumnInformationList(input.GetVirtualInput().VirtualInputColumnCollection);
            }

            public string Name { get; private set; }
            public bool IsAttached { get; private set; }
            public ColumnInformationList Columns { get; private set; }
        }

        /// <summary>How a column of the existing dimension is treated, and which input columns map to it.</summary>
        public class InputColumnDefinition
        {
            /// <summary>
            /// Name and DataType are read through the existing dimension column and have no
            /// setters, so serialization leaves them out and DecodeFromString matches a saved
            /// definition to this one by its Name attribute.
            /// </summary>
            public InputColumnDefinition(ColumnInformation existingDimensionColumn)
            {
                ExistingDimensionColumn = existingDimensionColumn;
            }

            public ColumnInformation ExistingDimensionColumn { get; private set; }
            public string Name { get { return ExistingDimensionColumn.Name; } }
            public DataType DataType { get { return ExistingDimensionColumn.DataType; } }
            public SCDColumnType ColumnType { get; set; }
            /// <summary>
            /// The mapped columns have private setters, so WriteSettings skips them and
            /// EncodeToString writes them separately with WriteColumn.
            /// </summary>
            public ColumnInformation SourceSystemColumn { get; private set; }
            public ColumnInformation SpecialMembersColumn { get; private set; }
            /// <summary>
            /// Properties typed object are saved with their runtime TypeCode in front of the value,
            /// so an Int32 5 is written as Int32:5 and read back as an Int32.
            /// </summary>
            public object AuditValueUnspecified { get; set; }
            public DateTime AuditValueUnspecifiedDateTime { get; set; }
            public object AuditValueUnspecifiedInteger { get; set; }
            public string AuditValueUnspecifiedString { get; set; }

            /// <summary>
            /// Passing null clears the mapping; DecodeFromString does this when a saved definition
            /// has no SourceSystem element.
            /// </summary>
            public void MapSourceSystemColumn(ColumnInformation sourceSystemColumn)
            {
                SourceSystemColumn = sourceSystemColumn;
            }

            public void MapSpecialMembersColumn(ColumnInformation specialMembersColumn)
            {
                SpecialMembersColumn = specialMembersColumn;
            }
        }

        public class InputColumnDefinitionList : List<InputColumnDefinition>
        {
            /// <summary>
            /// Returns the first definition with this type, or null when none has it, so if several
            /// columns share an indicator type only the first is found.
            /// </summary>
            public InputColumnDefinition GetItem(SCDColumnType columnType)
            {
                return Find(def => def.ColumnType == columnType);
            }

            /// <summary>
            /// Only the Auditing group exists, and it collects every definition typed Audit.
            /// </summary>
            public List<InputColumnDefinition> GetItems(SCDColumnTypeGroup columnTypeGroup)
            {
                return FindAll(def => columnTypeGroup == SCDColumnTypeGroup.Auditing && def.ColumnType == SCDColumnType.Audit);
            }

            /// <summary>
            /// The match uses C# string equality, so it is case-sensitive; the result is null when
            /// no column has that name.
            /// </summary>
            public InputColumnDefinition GetItemByExistingDimension(string columnName)
            {
                return Find(def => def.Name == columnName);
            }

            /// <summary>
            /// Clears the mapping on every definition while keeping their column types and audit
            /// values.
            /// </summary>
            public void RemoveAllSourceSystemColumnMappings()
            {
                ForEach(def => def.MapSourceSystemColumn(null));
            }

            public void RemoveAllSpecialMembersColumnMappings()
            {
                ForEach(def => def.MapSpecialMembersColumn(null));
            }
        }

        /// <summary>An output of the component, and whether the user knows it is not attached.</summary>
        public class OutputColumnDefinitionList
        {
            /// <summary>
            /// OutputType and IsAttached come from metadata and have private setters, so only
            /// UserIsAwareOutputIsntAttached is saved.
            /// </summary>
            public OutputColumnDefinitionList(Output_Type outputType, bool isAttached)
            {
                OutputType = outputType;
                IsAttached = isAttached;
            }

            public Output_Type OutputType { get; private set; }
            public bool IsAttached { get; private set; }
            public bool UserIsAwareOutputIsntAttached { get; set; }
        }

        /// <summary>
        /// Every public settable property here is saved as an attribute of the SCD2DateHandling
        /// element, and a null expiry date is left out.
        /// </summary>
        public class SCD2DateHandler
        {
            public enum GapGranularityUnitType { Day, Hour, Minute, Second }

            public enum GapOffsetType { None, Minus_One_Unit }

            public enum DesiredExpirySettingForCurrentRecordType { Null, Specified_Date, Variable }

            public string NowVariableName { get; set; }
            public GapGranularityUnitType GapGranularityUnit { get; set; }
            public GapOffsetType GapOffset { get; set; }
            public DesiredExpirySettingForCurrentRecordType DesiredExpirySettingForCurrentRecord { get; set; }
            public DateTime? SpecifiedExpiryDateForCurrentRecords { get; set; }
            public string SpecifiedExpiryVariableForCurrentRecords { get; set; }
        }

        /// <summary>
        /// Saved as attributes of the SurrogateKeyHandling element; the decimals go through the
        /// invariant-culture converter, so the saved text does not depend on the machine's culture.
        /// </summary>
        public class SurrogateKeyHandler
        {
            public bool ManageKeys { get; set; }
            public bool SeedByVariable { get; set; }
            public decimal SeedManual { get; set; }
            public string SeedVariable { get; set; }
            public bool SeedVariableGuaranteed { get; set; }
            public bool IncrementByVariable { get; set; }
            public decimal IncrementManual { get; set; }
            public string IncrementVariable { get; set; }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// These readonly lists are filled by a constructor, and decoding only updates the entries
        /// already inside them.
        /// </summary>
        private readonly InputColumnDefinitionList _inputColumnDefinitions = new InputColumnDefinitionList();
        private readonly List<OutputColumnDefinitionList> _outputs = new List<OutputColumnDefinitionList>();
        /// <summary>
        /// SetDebugShow removes before adding, so repeating a call does not store a type twice.
        /// </summary>
        private readonly List<DebugMessageType> _debugShow = new List<DebugMessageType>();
        private readonly SCD2DateHandler _scd2DateHandling = new SCD2DateHandler();
        private readonly SurrogateKeyHandler _surrogateKeyHandling = new SurrogateKeyHandler();
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the default configuration for a component: one column definition per column of the
        /// Existing Dimension input, and the inputs' and outputs' facts read from its metadata.
        /// </summary>
        public DimensionMergeSCDConfiguration(IDTSComponentMetaData100 componentMetaData)
        {
            // The indexer looks inputs up by the names ProvideComponentProperties gave them, so
            // those inputs must already exist.
            Input_ExistingDimension = new InputInformation(componentMetaData.InputCollection[DimensionMergeSCD.INPUT_EXISTING_DIMENSION]);
            Input_SourceSystem = new InputInformation(componentMetaData.InputCollection[DimensionMergeSCD.INPUT_SOURCE_SYSTEM]);
            Input_SpecialMembers = new InputInformation(componentMetaData.InputCollection[DimensionMergeSCD.INPUT_SPECIAL_MEMBERS]);
            // Enum.GetValues yields the outputs in declaration order, which is the order they are
            // saved and validated in.
            foreach (Output_Type outputType in Enum.GetValues(typeof(Output_Type)))
            {
                _outputs.Add(new OutputColumnDefinitionList(outputType, componentMetaData.OutputCollection[SSISUtility.EnumEx.GetName(outputType)].IsAttached));
            }
            // Each definition's ColumnType starts as Other, the enumeration's zero value.
            foreach (ColumnInformation column in Input_ExistingDimension.Columns)
            {
                _inputColumnDefinitions.Add(new InputColumnDefinition(column));
            }

            // Defaults are a timeout of 300, Y and N for string indicators, and 1 for integer true
            // values, while the integer false values stay 0; the surrogate key seed and increment
            // are both 1.
            ProcessingTimeout = 300;
            SCD2CurrentMemberTrueValueForStrings = InferredMemberTrueValueForStrings = "Y";
            SCD2CurrentMemberFalseValueForStrings = InferredMemberFalseValueForStrings = "N";
            SCD2CurrentMemberTrueValueForIntegers = InferredMemberTrueValueForIntegers = 1;
            _surrogateKeyHandling.SeedManual = 1;
            _surrogateKeyHandling.IncrementManual = 1;
        }

        /// <summary>
        /// Copies only the structure: the input facts are shared, and fresh output entries and
        /// column definitions are built with no settings so that DecodeFromString has entries to
        /// fill.
        /// </summary>
        private DimensionMergeSCDConfiguration(DimensionMergeSCDConfiguration facts)
        {
            Input_ExistingDimension = facts.Input_ExistingDimension;
            Input_SourceSystem = facts.Input_SourceSystem;
            Input_SpecialMembers = facts.Input_SpecialMembers;
            facts._outputs.ForEach(output => _outputs.Add(new OutputColumnDefinitionList(output.OutputType, output.IsAttached)));
            facts._inputColumnDefinitions.ForEach(def => _inputColumnDefinitions.Add(new InputColumnDefinition(def.ExistingDimensionColumn)));
        }
        #endregion

        #region Inputs and Outputs
        public InputInformation Input_ExistingDimension { get; private set; }
        public InputInformation Input_SourceSystem { get; private set; }
        public InputInformation Input_SpecialMembers { get; private set; }

        public InputColumnDefinitionList InputColumnDefinitions { get { return _inputColumnDefinitions; } }

        /// <summary>
        /// Returns null for a type with no entry; both constructors create an entry for every type
        /// the source holds.
        /// </summary>
        public OutputColumnDefinitionList GetOutputColumnDefinitionList(Output_Type outputType)
        {
            return _outputs.Find(output => output.OutputType == outputType);
        }
        #endregion

        #region Settings
        public SCD2DateHandler SCD2DateHandling { get { return _scd2DateHandling; } }
        public string SCD2CurrentMemberTrueValueForStrings { get; set; }
        public string SCD2CurrentMemberFalseValueForStrings { get; set; }
        public long SCD2CurrentMemberTrueValueForIntegers { get; set; }
        public long SCD2CurrentMemberFalseValueForIntegers { get; set; }

        public SurrogateKeyHandler SurrogateKeyHandling { get { return _surrogateKeyHandling; } }

        public string InferredMemberTrueValueForStrings { get; set; }
        public string InferredMemberFalseValueForStrings { get; set; }
        public long InferredMemberTrueValueForIntegers { get; set; }
        public long InferredMemberFalseValueForIntegers { get; set; }

        public bool ObsoleteRouteDeletedRowsToSCD2Expired { get; set; }
        public bool ObsoleteRouteSCD2NewRowsToNew { get; set; }

        public string CounterInputExistingDimension { get; set; }
        public string CounterInputSourceSystem { get; set; }
        public string CounterInputSpecialMembers { get; set; }
        public string CounterOutputUnchanged { get; set; }
        public string CounterOutputNew { get; set; }
        public string CounterOutputDeleted { get; set; }
        public string CounterOutputSCD1Update { get; set; }
        public string CounterOutputSCD2Expired { get; set; }
        public string CounterOutputInvalidInput { get; set; }

        public bool SuppressWarningForSortOptimizing { get; set; }
        public bool SuppressWarningForUnspecifiedSurrogateKey { get; set; }
        public bool SuppressWarningForSurrogateKeyOptimizing { get; set; }
        public int ProcessingTimeout { get; set; }
        public int NumProcessingThreads { get; set; }
        public SSISUtility.Hashing.HashAlgorithm HashingAlgorithm { get; set; }

        public bool GetDebugShow(DebugMessageType messageType)
        {
            return _debugShow.Contains(messageType);
        }

        public void SetDebugShow(DebugMessageType messageType, bool show)
        {
            // Removing first keeps a second copy out when show is true and the type is already
            // present.
            _debugShow.Remove(messageType);
            if (show)
            {
                _debugShow.Add(messageType);
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Checks the configuration: an indicator column of a type that cannot hold the indicator is an error,
        /// and an output that is not attached is a warning unless the user is aware of it.
        /// </summary>
        public List<WarningOrError> Validate()
        {
            List<WarningOrError> results = new List<WarningOrError>();
            // Indicator checks come first, then one warning for each output that is neither
            // attached nor marked as known by the user.
            ValidateIndicatorColumn(results, SCDColumnType.SCD2CurrentRecord, "Current Member");
            ValidateIndicatorColumn(results, SCDColumnType.InferredMemberIndicator, "Inferred Member");
            foreach (OutputColumnDefinitionList output in _outputs)
            {
                if (!output.IsAttached && !output.UserIsAwareOutputIsntAttached)
                {
                    results.Add(new WarningOrError(false, "The " + SSISUtility.EnumEx.GetName(output.OutputType) + " output is not attached"));
                }
            }
            return results;
        }

        private void ValidateIndicatorColumn(List<WarningOrError> results, SCDColumnType columnType, string description)
        {
            // When no column has this type, nothing is reported.
            InputColumnDefinition col = _inputColumnDefinitions.GetItem(columnType);
            if (col != null && col.DataType != DataType.DT_BOOL && !SSISUtility.DataTypeList.StringValued.Contains(col.DataType)
                && !SSISUtility.DataTypeList.IntegralValued.Contains(col.DataType))
            {
                // The description is lowered for its second use, giving for example "the current
                // member column".
                results.Add(new WarningOrError(true, description + " column " + col.Name + " is a " + col.DataType + " - this is not a valid type for the "
                    + description.ToLower() + " column"));
            }
        }
        #endregion

        #region Copy
        /// <summary>A deep copy, for an editor whose changes may be cancelled.</summary>
        public DimensionMergeSCDConfiguration Clone()
        {
            // The copy constructor builds the entries first, then the round trip through XML fills
            // them, so the copy's settings objects are its own while the input facts stay shared.
            DimensionMergeSCDConfiguration copy = new DimensionMergeSCDConfiguration(this);
            copy.DecodeFromString(EncodeToString());
            return copy;
        }
        #endregion

        #region ISerializableObject Members
        public string EncodeToString()
        {
            StringBuilder result = new StringBuilder();
            // The using block disposes the writer, which flushes it into the builder before
            // ToString is read.
            using (XmlWriter writer = XmlWriter.Create(result, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // The root is named after the runtime type; DecodeFromString does not check that
                // name.
                writer.WriteStartElement(GetType().Name);
                // XmlWriter accepts attributes only before an element's first child, so the root's
                // settings and DebugShow must precede the nested elements.
                WriteSettings(writer, this);
                // With Status and API enabled the attribute reads Status,API.
                writer.WriteAttributeString("DebugShow", string.Join(",", _debugShow.ConvertAll(messageType => messageType.ToString()).ToArray()));
                WriteElement(writer, "SCD2DateHandling", _scd2DateHandling);
                WriteElement(writer, "SurrogateKeyHandling", _surrogateKeyHandling);
                // Each output's element carries its Type attribute explicitly, because OutputType
                // has no public setter and WriteSettings skips it.
                foreach (OutputColumnDefinitionList output in _outputs)
                {
                    writer.WriteStartElement("Output");
                    writer.WriteAttributeString("Type", output.OutputType.ToString());
                    WriteSettings(writer, output);
                    writer.WriteEndElement();
                }
                foreach (InputColumnDefinition def in _inputColumnDefinitions)
                {
                    writer.WriteStartElement("InputColumnDefinition");
                    // Name is written here because it is get-only and WriteSettings skips it.
                    writer.WriteAttributeString("Name", def.Name);
                    WriteSettings(writer, def);
                    WriteColumn(writer, "SourceSystem", def.SourceSystemColumn);
                    WriteColumn(writer, "SpecialMembers", def.SpecialMembersColumn);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return result.ToString();
        }

        public void DecodeFromString(string encodedSerializableObject)
        {
            XmlDocument document = new XmlDocument();
            // A string that is not well-formed XML throws here, before any setting changes.
            document.LoadXml(encodedSerializableObject);
            XmlElement root = document.DocumentElement;
            // Every public settable property is assigned, so one missing from the XML becomes null
            // or zero rather than keeping its current value.
            ReadSettings(root, this);
            // Cleared first so only the types listed in the attribute remain; a missing attribute
            // yields no entries.
            _debugShow.Clear();
            foreach (string strMessageType in root.GetAttribute("DebugShow").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Enum.Parse is case-sensitive here and throws on a name the enumeration does not
                // define.
                _debugShow.Add((DebugMessageType)Enum.Parse(typeof(DebugMessageType), strMessageType));
            }
            ReadSettings(root["SCD2DateHandling"], _scd2DateHandling);
            ReadSettings(root["SurrogateKeyHandling"], _surrogateKeyHandling);
            foreach (XmlElement element in root.SelectNodes("Output"))
            {
                // The Type attribute picks the existing entry, and ReadSettings then sets its one
                // public settable property.
                ReadSettings(element, GetOutputColumnDefinitionList((Output_Type)Enum.Parse(typeof(Output_Type), element.GetAttribute("Type"))));
            }
            foreach (XmlElement element in root.SelectNodes("InputColumnDefinition"))
            {
                // A saved definition whose name matches no current column is skipped, and a column
                // with no saved definition keeps its current values.
                InputColumnDefinition def = _inputColumnDefinitions.GetItemByExistingDimension(element.GetAttribute("Name"));
                if (def != null)
                {
                    ReadSettings(element, def);
                    // Both mappings are replaced, with null when the element is absent.
                    def.MapSourceSystemColumn(ReadColumn(element, "SourceSystem"));
                    def.MapSpecialMembersColumn(ReadColumn(element, "SpecialMembers"));
                }
            }
        }

        /// <summary>Writes each public settable property of the object as an attribute; a null is left out.</summary>
        private static void WriteSettings(XmlWriter writer, object settings)
        {
            foreach (PropertyInfo property in settings.GetType().GetProperties())
            {
                // GetSetMethod with no arguments returns only a public setter, so get-only
                // properties and those with private setters yield null and are skipped.
                object value = property.GetSetMethod() != null ? property.GetValue(settings, null) : null;
                if (value != null && property.PropertyType == typeof(object))
                {
                    // Values of properties typed object keep their type: the string abc is written
                    // as String:abc.
                    writer.WriteAttributeString(property.Name, Type.GetTypeCode(value.GetType()) + ":" + Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else if (value != null)
                {
                    // Other types go through their TypeDescriptor converter with the invariant
                    // culture, so an enum is written by name and a decimal uses a period.
                    writer.WriteAttributeString(property.Name, TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value));
                }
            }
        }

        /// <summary>Reads each public settable property of the object from its attribute; a missing one is null.</summary>
        private static void ReadSettings(XmlElement element, object settings)
        {
            foreach (PropertyInfo property in settings.GetType().GetProperties())
            {
                if (property.GetSetMethod() == null)
                {
                    continue;
                }
                XmlAttribute attribute = element.Attributes[property.Name];
                object value = null;
                if (attribute != null && property.PropertyType == typeof(object))
                {
                    // Splitting into at most two parts keeps any later colon in the value, so
                    // String:a:b reads back as the string a:b.
                    string[] parts = attribute.Value.Split(new char[] { ':' }, 2);
                    // The prefix is parsed as a TypeCode name, and Convert.ChangeType turns the
                    // rest into that type with the invariant culture.
                    value = Convert.ChangeType(parts[1], (TypeCode)Enum.Parse(typeof(TypeCode), parts[0]), CultureInfo.InvariantCulture);
                }
                else if (attribute != null)
                {
                    value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(attribute.Value);
                }
                // Runs even when the attribute is missing: a reference-typed property becomes
                // null, and a value-typed one receives a zero-initialized value.
                property.SetValue(settings, value, null);
            }
        }

        /// <summary>
        /// A nested settings object becomes a child element carrying its properties as attributes.
        /// </summary>
        private static void WriteElement(XmlWriter writer, string name, object settings)
        {
            writer.WriteStartElement(name);
            WriteSettings(writer, settings);
            writer.WriteEndElement();
        }

        /// <summary>
        /// A null mapping writes nothing, which ReadColumn reads back as null.
        /// </summary>
        private static void WriteColumn(XmlWriter writer, string name, ColumnInformation column)
        {
            if (column != null)
            {
                writer.WriteStartElement(name);
                // The inner element named after ColumnInformation wraps whatever WriteXml writes,
                // so ReadColumn knows which element to give ReadXml.
                writer.WriteStartElement(typeof(ColumnInformation).Name);
                column.WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        private static ColumnInformation ReadColumn(XmlElement parent, string name)
        {
            if (parent[name] == null)
            {
                return null;
            }
            ColumnInformation column = new ColumnInformation();
            // Reads the inner ColumnInformation element that WriteColumn wrote.
            XmlReader reader = new XmlNodeReader(parent[name][typeof(ColumnInformation).Name]);
            // MoveToContent moves the fresh reader from its initial state onto that element before
            // ReadXml runs.
            reader.MoveToContent();
            column.ReadXml(reader);
            return column;
        }
        #endregion
    }
}
