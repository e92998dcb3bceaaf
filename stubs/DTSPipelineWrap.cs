// Stand-in for SSIS's DTSPipelineWrap assembly (Microsoft.SqlServer.Dts.Pipeline.Wrapper): a component's
// metadata, its custom properties, inputs, outputs and columns, as plain classes that hold values, so that a
// test or the example can make a component's metadata the way the SSIS designer would.
// SSIS is the host and is not rebuilt: only the members that the DalnoLin code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace Microsoft.SqlServer.Dts.Pipeline.Wrapper
{
    public enum DTSCustomPropertyExpressionType
    {
        CPET_NONE = 0,
        CPET_NOTIFY = 1
    }

    public interface IDTSComponentMetaData100
    {
        string Name { get; set; }
        IDTSCustomPropertyCollection100 CustomPropertyCollection { get; }
        IDTSInputCollection100 InputCollection { get; }
        IDTSOutputCollection100 OutputCollection { get; }
        string GetErrorDescription(int hResult);
        void FireError(int errorCode, string subComponent, string description, string helpFile, int helpContext, out bool cancel);
        void FireWarning(int warningCode, string subComponent, string description, string helpFile, int helpContext);
        void FireInformation(int informationCode, string subComponent, string description, string helpFile, int helpContext, ref bool fireAgain);
    }

    public interface IDTSCustomProperty100
    {
        int ID { get; }
        string Name { get; set; }
        object Value { get; set; }
        string Description { get; set; }
        DTSCustomPropertyExpressionType ExpressionType { get; set; }
        string TypeConverter { get; set; }
        bool ContainsID { get; set; }
    }

    public interface IDTSCustomPropertyCollection100 : IEnumerable
    {
        int Count { get; }
        IDTSCustomProperty100 New();
        void RemoveObjectByID(int lID);
    }

    public interface IDTSInput100
    {
        int ID { get; }
        string Name { get; set; }
        bool IsAttached { get; }
        IDTSVirtualInput100 GetVirtualInput();
    }

    public interface IDTSInputCollection100 : IEnumerable
    {
        int Count { get; }
        IDTSInput100 this[object index] { get; }
        IDTSInput100 New();
    }

    public interface IDTSOutput100
    {
        int ID { get; }
        string Name { get; set; }
        bool IsAttached { get; }
        IDTSOutputColumnCollection100 OutputColumnCollection { get; }
    }

    public interface IDTSOutputCollection100 : IEnumerable
    {
        int Count { get; }
        IDTSOutput100 this[object index] { get; }
        IDTSOutput100 New();
    }

    public interface IDTSColumnBase100
    {
        string Name { get; set; }
        int LineageID { get; }
        DataType DataType { get; }
        int Length { get; }
        int Precision { get; }
        int Scale { get; }
        int CodePage { get; }
    }

    public interface IDTSOutputColumn100 : IDTSColumnBase100
    {
    }

    public interface IDTSInputColumn100 : IDTSColumnBase100
    {
    }

    public interface IDTSOutputColumnCollection100 : IEnumerable
    {
        int Count { get; }
        IDTSOutputColumn100 New();
    }

    public interface IDTSVirtualInputColumn100 : IDTSColumnBase100
    {
    }

    public interface IDTSVirtualInputColumnCollection100 : IEnumerable
    {
        int Count { get; }
    }

    public interface IDTSVirtualInput100
    {
        IDTSVirtualInputColumnCollection100 VirtualInputColumnCollection { get; }
    }

    /// <summary>A list of metadata objects, found by index or by name.</summary>
    public class MetadataCollection<T> : IEnumerable where T : class
    {
        private readonly List<T> _items = new List<T>();
        private readonly Func<T> _create;
        private readonly Func<T, string> _nameOf;

        public MetadataCollection(Func<T> create, Func<T, string> nameOf)
        {
            _create = create;
            _nameOf = nameOf;
        }

        public int Count { get { return _items.Count; } }

        public T this[object index]
        {
            get
            {
                if (index is int)
                    return _items[(int)index];
                T found = _items.Find(item => _nameOf(item) == (string)index);
                if (found == null)
                    throw new COMException("Object '" + index + "' was not found.", unchecked((int)0xC0010009));
                return found;
            }
        }

        public T New()
        {
            T item = _create();
            _items.Add(item);
            return item;
        }

        public void Remove(T item)
        {
            _items.Remove(item);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>A message the component fired at the host.</summary>
    public class FiredMessage
    {
        public string Kind;
        public int Code;
        public string SubComponent;
        public string Description;
    }

    public class ComponentMetaData100 : IDTSComponentMetaData100
    {
        private static int _lastID;
        private readonly CustomPropertyCollection100 _customProperties = new CustomPropertyCollection100();
        private readonly InputCollection100 _inputs = new InputCollection100();
        private readonly OutputCollection100 _outputs = new OutputCollection100();
        private readonly Dictionary<int, string> _errorDescriptions = new Dictionary<int, string>();
        private readonly List<FiredMessage> _messages = new List<FiredMessage>();

        /// <summary>
        /// Properties, columns, inputs and outputs all take their IDs from this one static counter,
        /// so IDs keep rising across every metadata object in the process, whereas SSIS numbers
        /// them within a package.
        /// </summary>
        internal static int NextID() { return ++_lastID; }

        public string Name { get; set; }
        public IDTSCustomPropertyCollection100 CustomPropertyCollection { get { return _customProperties; } }
        public IDTSInputCollection100 InputCollection { get { return _inputs; } }
        public IDTSOutputCollection100 OutputCollection { get { return _outputs; } }

        /// <summary>The host's error texts, by HRESULT.</summary>
        public Dictionary<int, string> ErrorDescriptions { get { return _errorDescriptions; } }

        /// <summary>The errors, warnings and information the component fired, in order.</summary>
        public List<FiredMessage> Messages { get { return _messages; } }

        public string GetErrorDescription(int hResult)
        {
            string description;
            // Only codes put into ErrorDescriptions give a text here, and any other code throws a
            // COMException, whereas in SSIS the host supplies the description itself.
            if (!_errorDescriptions.TryGetValue(hResult, out description))
                throw new COMException("No description for this error code.", hResult);
            return description;
        }

        public void FireError(int errorCode, string subComponent, string description, string helpFile, int helpContext, out bool cancel)
        {
            // The error is only recorded in Messages and cancel is always false here, whereas in
            // SSIS the host decides cancel.
            _messages.Add(new FiredMessage { Kind = "Error", Code = errorCode, SubComponent = subComponent, Description = description });
            cancel = false;
        }

        public void FireWarning(int warningCode, string subComponent, string description, string helpFile, int helpContext)
        {
            _messages.Add(new FiredMessage { Kind = "Warning", Code = warningCode, SubComponent = subComponent, Description = description });
        }

        public void FireInformation(int informationCode, string subComponent, string description, string helpFile, int helpContext, ref bool fireAgain)
        {
            _messages.Add(new FiredMessage { Kind = "Information", Code = informationCode, SubComponent = subComponent, Description = description });
        }
    }

    public class CustomProperty100 : IDTSCustomProperty100
    {
        private readonly int _id = ComponentMetaData100.NextID();

        public int ID { get { return _id; } }
        public string Name { get; set; }
        public object Value { get; set; }
        public string Description { get; set; }
        public DTSCustomPropertyExpressionType ExpressionType { get; set; }
        public string TypeConverter { get; set; }
        public bool ContainsID { get; set; }
    }

    public class CustomPropertyCollection100 : MetadataCollection<IDTSCustomProperty100>, IDTSCustomPropertyCollection100
    {
        public CustomPropertyCollection100() : base(() => new CustomProperty100(), p => p.Name) { }

        public void RemoveObjectByID(int lID)
        {
            foreach (IDTSCustomProperty100 p in this)
            {
                if (p.ID == lID)
                {
                    Remove(p);
                    return;
                }
            }
            throw new COMException("No object has this ID.", unchecked((int)0xC0010009));
        }
    }

    /// <summary>A column of an input, an output or an upstream component.</summary>
    public class Column100 : IDTSOutputColumn100, IDTSInputColumn100, IDTSVirtualInputColumn100
    {
        private readonly int _lineageID = ComponentMetaData100.NextID();

        public string Name { get; set; }
        public int LineageID { get { return _lineageID; } }
        public DataType DataType { get; private set; }
        public int Length { get; private set; }
        public int Precision { get; private set; }
        public int Scale { get; private set; }
        public int CodePage { get; private set; }

        public void SetDataTypeProperties(DataType eDataType, int lLength, int lPrecision, int lScale, int lCodePage)
        {
            DataType = eDataType;
            Length = lLength;
            Precision = lPrecision;
            Scale = lScale;
            CodePage = lCodePage;
        }
    }

    public class ColumnCollection100 : MetadataCollection<Column100>, IDTSOutputColumnCollection100, IDTSVirtualInputColumnCollection100
    {
        public ColumnCollection100() : base(() => new Column100(), c => c.Name) { }

        IDTSOutputColumn100 IDTSOutputColumnCollection100.New() { return New(); }
    }

    /// <summary>An input; the designer attaches it to an upstream output, whose columns it then sees.</summary>
    public class Input100 : IDTSInput100, IDTSVirtualInput100
    {
        private readonly int _id = ComponentMetaData100.NextID();
        private ColumnCollection100 _upstreamColumns;

        public int ID { get { return _id; } }
        public string Name { get; set; }
        public bool IsAttached { get { return _upstreamColumns != null; } }
        public IDTSVirtualInputColumnCollection100 VirtualInputColumnCollection { get { return _upstreamColumns ?? new ColumnCollection100(); } }
        public IDTSVirtualInput100 GetVirtualInput() { return this; }

        /// <summary>Attaches the input to an upstream output with these columns.</summary>
        public void Attach(ColumnCollection100 upstreamColumns)
        {
            _upstreamColumns = upstreamColumns;
        }
    }

    public class InputCollection100 : MetadataCollection<IDTSInput100>, IDTSInputCollection100
    {
        public InputCollection100() : base(() => new Input100(), i => i.Name) { }
    }

    /// <summary>An output; the designer attaches it to a downstream input.</summary>
    public class Output100 : IDTSOutput100
    {
        private readonly int _id = ComponentMetaData100.NextID();
        private readonly ColumnCollection100 _columns = new ColumnCollection100();

        public int ID { get { return _id; } }
        public string Name { get; set; }
        /// <summary>
        /// IsAttached has a setter here so that a test can mark the output attached, whereas in
        /// SSIS it is read-only and follows the data-flow path.
        /// </summary>
        public bool IsAttached { get; set; }
        public IDTSOutputColumnCollection100 OutputColumnCollection { get { return _columns; } }
    }

    public class OutputCollection100 : MetadataCollection<IDTSOutput100>, IDTSOutputCollection100
    {
        public OutputCollection100() : base(() => new Output100(), o => o.Name) { }
    }
}
