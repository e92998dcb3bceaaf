/*
 * Holds a snapshot of one SSIS pipeline column's metadata: name, lineage ID, data type, length,
 * precision, scale and code page, plus a buffer index. The snapshot is built by copying an output,
 * input or virtual input column, or by passing the values in directly. It round-trips through XML
 * by way of IXmlSerializable. WriteXml and ReadXml both go through SSISUtility.CustomProperty,
 * using the same property names and defaults, so the two must be changed together.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.SqlServer.Dts.Runtime;
using Wrapper = Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using System.Data.SqlTypes;


namespace DalnoLin.SSIS
{
	public class ColumnInformation : IXmlSerializable
	{
		/// <summary>
		/// Defaults that both ReadXml and WriteXml pass for their properties; a change here affects
		/// reading and writing alike.
		/// </summary>
		private const Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType DEFAULT_DATATYPE = Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_I4;
		private const int DEFAULT_FIELDLENGTH = 0;
		private const int DEFAULT_PRECISION = 0;
		private const int DEFAULT_SCALE = 0;
		private const int DEFAULT_CODEPAGE = 0;
		
		private string _name;
		private int _lineageID;
		private Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType _dataType;
		private int _length;
		private int _precision;
		private int _scale;
		private int _codePage;
		/// <summary>
		/// No constructor sets this and it is not serialized, so it stays 0 until BufferIndex is
		/// assigned, including after an XML round-trip.
		/// </summary>
		private int _bufferIndex;
		
		#region Constructors
		public ColumnInformation(string name, int lineageID, Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType dataType, int length, int precision, int scale, int codePage)
		{
			_name = name;
			_lineageID = lineageID;
			_dataType = dataType;
			_length = length;
			_precision = precision;
			_scale = scale;
			_codePage = codePage;
		}
		
		public ColumnInformation(Microsoft.SqlServer.Dts.Pipeline.Wrapper.IDTSOutputColumn100 outputColumn)
		{
			_name = outputColumn.Name;
			_lineageID = outputColumn.LineageID;
			_dataType = outputColumn.DataType;
			_length = outputColumn.Length;
			_precision = outputColumn.Precision;
			_scale = outputColumn.Scale;
			_codePage = outputColumn.CodePage;
		}

		public ColumnInformation(Microsoft.SqlServer.Dts.Pipeline.Wrapper.IDTSInputColumn100 inputColumn)
		{
			_name = inputColumn.Name;
			_lineageID = inputColumn.LineageID;
			_dataType = inputColumn.DataType;
			_length = inputColumn.Length;
			_precision = inputColumn.Precision;
			_scale = inputColumn.Scale;
			_codePage = inputColumn.CodePage;
		}

		public ColumnInformation(Microsoft.SqlServer.Dts.Pipeline.Wrapper.IDTSVirtualInputColumn100 vInputColumn)
		{
			_name = vInputColumn.Name;
			_lineageID = vInputColumn.LineageID;
			_dataType = vInputColumn.DataType;
			_length = vInputColumn.Length;
			_precision = vInputColumn.Precision;
			_scale = vInputColumn.Scale;
			_codePage = vInputColumn.CodePage;
		}
		
		
		/// <summary>
		/// Constructor specifically for XML serialization purposes.
		/// </summary>
		public ColumnInformation()
		{
			// A lineage ID of -1 makes IsValid false until ReadXml or the LineageID setter
			// supplies a real ID.
			_lineageID = -1;
		}			
		#endregion
		
		#region Properties
		public bool IsValid
		{
			get
			{
				// Zero counts as valid; only negative IDs, such as the -1 from the parameterless
				// constructor, are rejected.
				return _lineageID >= 0;
			}
		}
		
		public string Name
		{
			get {return _name;}
			set
			{
				_name = value;
			}
		}
		
		public int LineageID
		{
			get {return _lineageID;}
			set
			{
				_lineageID = value;
			}
		}
		
		public Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType DataType
		{
			get {return _dataType;}
			set
			{
				_dataType = value;
			}
		}
		
		public int Length
		{
			get {return _length;}
			set
			{
				_length = value;
			}
		}
		
		public int Precision
		{
			get {return _precision;}
			set
			{
				_precision = value;
			}
		}
		
		public int Scale
		{
			get {return _scale;}
			set
			{
				_scale = value;
			}
		}
		
		public int CodePage
		{
			get {return _codePage;}
			set
			{
				_codePage = value;
			}
		}
		
		public int BufferIndex
		{
			get {return _bufferIndex;}
			set
			{
				_bufferIndex = value;
			}
		}
		
		#region SetDataType()
		/// <summary>
		/// Replaces the type-related fields in one call and leaves name, lineage ID and buffer
		/// index untouched.
		/// </summary>
		public void SetDataType(Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType dataType, int length, int precision, int scale, int codePage)
		{
			_dataType = dataType;
			_length = length;
			_precision = precision;
			_scale = scale;
			_codePage = codePage;
		}
		#endregion

		
		#endregion
		
		#region IXmlSerializable Members
		public XmlSchema GetSchema()
		{
			return null;
		}
		
		public void ReadXml(XmlReader reader)
		{

            // The subtree reader confines reading to the current element, so the loop cannot run
            // past this column's content into its siblings.
            using (XmlReader nestedReader = reader.ReadSubtree())
			{
                while (nestedReader.ReadState != ReadState.EndOfFile)
				{
					nestedReader.Read();//Advance;
                    XmlNodeType nodeType = nestedReader.MoveToContent();
                    
					// The element is matched against the runtime type's name, so a derived class
					// would look for its own element name.
					if (nodeType == XmlNodeType.Element
                    	&& nestedReader.LocalName == this.GetType().Name)
					{				   
						// Each property falls back to the same default that WriteXml uses, and
						// LineageID falls back to -1, so a missing ID leaves the object invalid.
						_name = SSISUtility.CustomProperty.DeserializeProperty(nestedReader, "Name", (string)null);
						_lineageID = SSISUtility.CustomProperty.DeserializeProperty(nestedReader, "LineageID", -1);
						_dataType = (Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType)SSISUtility.CustomProperty.DeserializeProperty(nestedReader, "DataType", (int)DEFAULT_DATATYPE);
						_length = SSISUtility.CustomProperty.DeserializeProperty(nestedReader, "Length", DEFAULT_FIELDLENGTH);
						_precision = SSISUtility.CustomProperty.DeserializeProperty(nestedReader, "Precision", DEFAULT_PRECISION);
						_scale = SSISUtility.CustomProperty.DeserializeProperty(nestedReader, "Scale", DEFAULT_SCALE);
						_codePage = SSISUtility.CustomProperty.DeserializeProperty(nestedReader, "CodePage", DEFAULT_CODEPAGE);
					}
                } // nestedReader.ReadState != ReadState.EndOfFile
			}
            
			// Once the subtree reader is disposed, the outer reader is left on the end of this
			// element; this Read moves it past that point so the caller continues at the next
			// node.
			reader.Read(); 
		}
		
		public void WriteXml(XmlWriter writer)
		{
            // DataType is written as its int value, and the names and defaults here must match
            // those in ReadXml.
            SSISUtility.CustomProperty.SerializeProperty(writer, 
				"Name", _name, (string)null);
            SSISUtility.CustomProperty.SerializeProperty(writer, 
				"LineageID", _lineageID, -1);
            SSISUtility.CustomProperty.SerializeProperty(writer, 
				"DataType", (int)_dataType, (int)DEFAULT_DATATYPE);
            SSISUtility.CustomProperty.SerializeProperty(writer, 
				"Length", _length, DEFAULT_FIELDLENGTH);
            SSISUtility.CustomProperty.SerializeProperty(writer, 
				"Precision", _precision, DEFAULT_PRECISION);
            SSISUtility.CustomProperty.SerializeProperty(writer, 
				"Scale", _scale, DEFAULT_SCALE);
            SSISUtility.CustomProperty.SerializeProperty(writer, 
				"CodePage", _codePage, DEFAULT_CODEPAGE);
		}
		#endregion

		public override string ToString()
		{
			// A column named Amount with lineage ID 42 prints as "Amount (42)".
			return _name + " (" + _lineageID.ToString() + ")";
		}

	}

}
