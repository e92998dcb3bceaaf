/*
 * Collects static helpers for SSIS data-flow components: error text lookup, processor counting,
 * output-column search, enum names shown with spaces, and reading and writing component custom
 * properties in several value encodings. Nested classes add a string-only ordered dictionary that
 * flattens to one string, data type descriptions and compatibility checks, a fixed-size connection
 * pool, package variable access, a variable picker for the property grid, event posting, three
 * selectable 32-bit hashes and little-endian byte packing. Most work is done per call; the shared
 * pieces are the static hash algorithm choice, the static information-message suppression table
 * and the prebuilt data type lists. The custom property Create, Save and Load overloads reduce
 * each value to a string, long or bool, so a value must be read back with the same overload family
 * that wrote it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Variable = Microsoft.SqlServer.Dts.Runtime.Variable;
using TaskHost = Microsoft.SqlServer.Dts.Runtime.TaskHost;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Useful, generic functions that take care of SSIS-related functionality.
    /// </summary>
    public class SSISUtility
    { 
        /// <summary>
        /// Pull the SSIS error code out of a thrown exception and 
        /// get an error message to go with it.
        /// </summary>
        public static string GetSSISErrorMessage(IDTSComponentMetaData100 md, Exception Err)
        {
            // Asks the component metadata to describe the HRESULT held in a COMException. A
            // non-COM exception makes the cast yield null, so reading ErrorCode throws. That
            // throw, or any failure inside GetErrorDescription, lands in the catch, which falls
            // back to the exception's own message.
            try
            {
                COMException comErr = Err as COMException;

                string errMsg = md.GetErrorDescription(comErr.ErrorCode);

                return errMsg;
            }
            catch
            {
                return Err.Message;
            }
        }
        /// <summary>
        /// Scans message text for the first "0x" and treats the eight characters after it as a
        /// hexadecimal HRESULT to look up. Example: "failed, code 0x0000002A here" yields
        /// "0000002A", which parses to 42 and is passed to GetErrorDescription. With no "0x", or
        /// nothing after it, the text comes back unchanged.
        /// </summary>
        public static string GetSSISErrorMessage(IDTSComponentMetaData100 md, string errMsg)
        {
            try
            {
                int numIndex = errMsg.IndexOf("0x");
                if (numIndex >= 0 && errMsg.Length > numIndex + 2)
                {
                    // Fewer than eight characters after the prefix make Substring throw, and
                    // non-hex characters make the parse throw; both are caught below and return
                    // the original text.
                    string HR = errMsg.Substring(numIndex + 2, 8);
                    // Parsing base 16 into Int32 keeps the bit pattern, so codes at or above
                    // 80000000 hex come out negative, which is how HRESULT failure codes are held
                    // in an int.
                    int hr = System.Convert.ToInt32(HR, 16);

                    return md.GetErrorDescription(hr);
                }
                else
                {
                    return errMsg;
                }
            }
            catch
            {
                return errMsg;
            }
        }

        /// <summary>
        /// Counts the processor cores available to the current 
        /// process from the bits set in its processor affinity mask.
        /// Always returns at least one.
        /// </summary>
        public static int GetNumberOfProcessorCores()
        {
            // ProcessorAffinity is a bit mask with one bit per logical processor the process may
            // run on; widening it to long lets all 64 bits be read.
            long affinityBits = Process.GetCurrentProcess().ProcessorAffinity.ToInt64();
            // Counts the set bits by writing the mask in binary and dropping the zeros. Example: a
            // mask of 11 is "1011", which becomes "111", giving 3.
            int processorsAvailableToProcess = Convert.ToString(affinityBits, 2).Replace("0", "").Length;
            // An all-zero mask would count as 0; the floor turns that into 1.
            return Math.Max(1, processorsAvailableToProcess);
        }

		/// <summary>
		/// Returns the first output column whose name equals columnName under ordinal,
		/// case-sensitive string equality, or null when none matches. The search is linear over the
		/// output's columns.
		/// </summary>
		public static IDTSOutputColumn100 FindColumnByName(IDTSOutput100 output, string columnName)
		{
			IDTSOutputColumn100 returnColumn = null;
			foreach (IDTSOutputColumn100 col in output.OutputColumnCollection) {
				if (col.Name == columnName) {
					returnColumn = col;
					break;
				}
			}
			return returnColumn;
		}

		#region EnumEx: Enum helper functions that replace legitimate spaces with underscores
		/// <summary>
		/// Enum member names cannot contain spaces, so these helpers map underscores to spaces for
		/// display and back again for parsing. Member names never contain spaces, so Parse applied
		/// to the result of GetName always returns the original member.
		/// </summary>
		public class EnumEx
		{
			/// <summary>
			/// Transform "Output_Link_5" to "Output Link 5"
			/// </summary>
			public static string GetEnumName(Type enumType)
			{
				// Works on the type's own name, not on any member; for an enum type named
				// Output_Link it returns "Output Link".
				return enumType.Name.Replace('_', ' ');
			}

			/// <summary>
			/// Transform "Output_Link_5" to "Output Link 5"
			/// </summary>
			public static string[] GetNames(Type enumType)
			{
				// Keeps the order in which Enum.GetNames supplies the names and changes only the
				// underscores.
				string[] names = Enum.GetNames(enumType);
				string[] namesWithoutUnderscores = new string[names.Length];
				for (int i = 0; i < names.Length; i++)
				{
					namesWithoutUnderscores[i] = names[i].Replace('_', ' ');
				}

				return namesWithoutUnderscores;
			}

			/// <summary>
			/// Transform "Output_Link_5" to "Output Link 5"
			/// </summary>
			public static string GetName(object enumValue)
			{
				// Only boxed enum values are accepted; passing the underlying integer instead of
				// the enum value throws ArgumentException.
				if (enumValue is Enum)
				{
					return enumValue.ToString().Replace('_', ' ');
				}
				else
				{
					throw new ArgumentException("Non-enum passed to GetName", "enumValue");
				}
			}

			/// <summary>
			/// Transform "Output Link 5" to "Output_Link_5"
			/// </summary>
			public static Array ParseArray(Type enumType, string[] stringValues)
			{
				// A null input array is treated like an empty one and yields an empty result
				// instead of throwing.
				int numberOfStrings = 0;
				if (stringValues != null)
				{
					numberOfStrings = stringValues.Length;
				}

				// The result is an object array of boxed enum values returned as Array, so callers
				// cast each element rather than casting the whole array to the enum's array type.
				object[] array = new object[numberOfStrings];
				for (int i = 0; i < array.Length; i++)
				{
					// Enum.Parse here is case-sensitive and throws ArgumentException for a string
					// that matches no member after its spaces become underscores; a null element
					// throws as well.
					array[i] = Enum.Parse(enumType, stringValues[i].Replace(' ', '_'));
				}

				return array;
			}

			/// <summary>
			/// Transform "Output Link 5" to "Output_Link_5"
			/// </summary>
			public static object Parse(Type enumType, string stringValue)
			{
				// Example: "Output Link 5" becomes "Output_Link_5" before parsing. Enum.Parse also
				// accepts a numeric string, so "3" yields the value 3 even when no member is named
				// for it.
				return Enum.Parse(enumType, stringValue.Replace(' ', '_'));
			}
		}
		#endregion

		#region CustomProperty: Abstracts details of adding new and loading and saving existing custom properties
		/// <summary>
		/// Wraps a component's custom property collection. Create adds a property only when none of
		/// that name exists, Save overwrites its value, and Load reads it back with a fallback.
		/// Each value type has one text or numeric encoding shared by its Create, Save and Load
		/// overloads. Create and Save swallow every exception after stopping an attached debugger,
		/// while Load rethrows.
		/// </summary>
		public class CustomProperty
		{
			/// <summary>
			/// Chooses whether Create marks the property as settable by a property expression
			/// (notify mode) or not at all.
			/// </summary>
			public enum CPEx
			{
				AllowExpressions,
				DenyExpressions
			}

			/// <summary>
			/// Overload without a type converter; it forwards a null converter, so the property
			/// keeps whatever TypeConverter it already had.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, string defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				Create( componentMetaData, propertyName, defaultValue, description, containsID, allowExpressions, null);
			}

			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, string defaultValue, string description, bool containsID, CPEx allowExpressions, Type typeConverterClass)
			{
				// Looks the property up by exact name first, so calling Create on an existing
				// component keeps the saved value and only the descriptive settings below are
				// refreshed.
				try {
					// If this property doesn't exist, create it
					IDTSCustomProperty100 customProp = null;
					foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection) {
						if (prop.Name == propertyName) {
							customProp = prop;
							break;
						}
					}
					// Name, value and ContainsID are set only on a newly created property, so a
					// changed default or ContainsID flag never reaches a property that already
					// exists.
					if (customProp == null)
					{
						// Create a new custom property
						customProp = componentMetaData.CustomPropertyCollection.New();
						customProp.Name = propertyName;
						customProp.Value = defaultValue;
						customProp.ContainsID = containsID;
					}
					// The expression type and the description are applied again on every call,
					// even for an existing property.
					if (allowExpressions == CPEx.AllowExpressions) {
						customProp.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
					} else {
						customProp.ExpressionType = DTSCustomPropertyExpressionType.CPET_NONE;
					}
					customProp.Description = description;
					if (typeConverterClass != null) {
						// The converter is stored by assembly-qualified type name, which the
						// designer resolves later; a null type leaves any existing converter in
						// place.
						customProp.TypeConverter = typeConverterClass.AssemblyQualifiedName;
					}
				} catch {
					// Any failure is swallowed here: with a debugger attached execution stops,
					// otherwise the caller gets no sign that the property may be missing or only
					// partly set.
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Numeric counterpart of the string overload; the value is stored as a long.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, long defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				Create( componentMetaData, propertyName, defaultValue, description, containsID, allowExpressions, null);
			}

			/// <summary>
			/// Same lookup-or-create flow as the string version, with the long kept as a numeric
			/// property value rather than as text.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, long defaultValue, string description, bool containsID, CPEx allowExpressions, Type typeConverterClass)
			{
				try {
					// If this property doesn't exist, create it
					IDTSCustomProperty100 customProp = null;
					foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection) {
						if (prop.Name == propertyName) {
							customProp = prop;
							break;
						}
					}
					if (customProp == null)
					{
						// Create a new custom property
						customProp = componentMetaData.CustomPropertyCollection.New();
						customProp.Name = propertyName;
						customProp.Value = defaultValue;
						customProp.ContainsID = containsID;
					}
					if (allowExpressions == CPEx.AllowExpressions) {
						customProp.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
					} else {
						customProp.ExpressionType = DTSCustomPropertyExpressionType.CPET_NONE;
					}
					customProp.Description = description;
					if (typeConverterClass != null) {
						customProp.TypeConverter = typeConverterClass.AssemblyQualifiedName;
					}
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Boolean version of the same flow. It takes no type converter parameter, so it never
			/// touches the property's TypeConverter.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, bool defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				try {
					// If this property doesn't exist, create it
					IDTSCustomProperty100 customProp = null;
					foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection) {
						if (prop.Name == propertyName) {
							customProp = prop;
							break;
						}
					}
					if (customProp == null)
					{
						// Create a new custom property
						customProp = componentMetaData.CustomPropertyCollection.New();
						customProp.Name = propertyName;
						customProp.Value = defaultValue;
						customProp.ContainsID = containsID;
					}
					if (allowExpressions == CPEx.AllowExpressions) {
						customProp.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
					} else {
						customProp.ExpressionType = DTSCustomPropertyExpressionType.CPET_NONE;
					}
					customProp.Description = description;
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Widens the int to long, so the property is stored exactly as a long property would
			/// be and both the int and long Load overloads can read it.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, int defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				try {
					Create(componentMetaData, propertyName, Convert.ToInt64(defaultValue), description, containsID, allowExpressions);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Stores the decimal as text from decimal.ToString, which uses the current culture;
			/// the decimal Load overload parses with the current culture too, so both ends must
			/// share one culture. Example: 1.5 under a culture with a comma separator is stored as
			/// "1,5".
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, decimal defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				try {
					Create(componentMetaData, propertyName, defaultValue.ToString(), description, containsID, allowExpressions);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, object defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				Create( componentMetaData, propertyName, defaultValue, description, containsID, allowExpressions, null);
			}

			/// <summary>
			/// Serializes any XML-serializable value to an XML string with XmlSerializer and stores
			/// that text through the string overload, so the property holds markup rather than the
			/// value itself. A null defaultValue makes GetType throw, which the catch swallows, and
			/// no property is created.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, object defaultValue, string description, bool containsID, CPEx allowExpressions, Type typeConverterClass)
			{
				try {
					StringBuilder strDefaultValue = new StringBuilder();
					XmlSerializer serializer = new XmlSerializer(defaultValue.GetType());
					XmlWriter writer = XmlWriter.Create(strDefaultValue);
					// Mapping the empty prefix to the empty namespace stops the serializer from
					// adding its default xsi and xsd namespace declarations to the root element,
					// which keeps the stored text shorter.
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces(); 
					ns.Add("","");
					serializer.Serialize(writer, defaultValue, ns); 
					Create(componentMetaData, propertyName, strDefaultValue.ToString(), description, containsID, allowExpressions, typeConverterClass);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Encodes a Size as "Width,Height"; for example 300 by 200 becomes "300,200", which
			/// the Size Load overload splits on the comma.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, Size defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				try {
					string strDefaultValue = defaultValue.Width.ToString() + "," + defaultValue.Height.ToString();
					Create(componentMetaData, propertyName, strDefaultValue, description, containsID, allowExpressions);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Boxes the DateTime so the XML-serializing object overload stores it; the DateTime
			/// Load overload reads it back through the same path.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				try {
					Create(componentMetaData, propertyName, (object)defaultValue, description, containsID, allowExpressions);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// A nullable date is wrapped as a list of DateTime.ToBinary values, one element for a
			/// value and none for null. The list then goes through XML serialization, so null is
			/// kept as an empty list instead of being lost.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime? defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				try {
					List<long> list = new List<long>();
					if (defaultValue != null) {
						list.Add(defaultValue.Value.ToBinary());
					}
					Create(componentMetaData, propertyName, list, description, containsID, allowExpressions);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, ValueType defaultValue, string description, bool containsID, CPEx allowExpressions)
			{
				Create(componentMetaData, propertyName, defaultValue, description, containsID, allowExpressions, null);
			}

			/// <summary>
			/// Any boxed value type, such as an enum member, is converted to Int32 and stored as a
			/// long. Values outside the Int32 range, or types Convert cannot handle, throw and are
			/// swallowed.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, ValueType defaultValue, string description, bool containsID, CPEx allowExpressions, Type typeConverterClass)
			{
				try {
					Create(componentMetaData, propertyName, (long)Convert.ToInt32(defaultValue), description, containsID, allowExpressions, typeConverterClass);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Returns the stored value as text, or defaultValue when no property has the name. A
			/// missing property sets loadErrorOccurred to true, but nothing here resets it, so one
			/// flag can collect misses across several Load calls if the caller starts it at false.
			/// </summary>
			public static string Load(IDTSComponentMetaData100 componentMetaData, string propertyName, string defaultValue, ref bool loadErrorOccurred)
			{
				try {
					IDTSCustomProperty100 customProp = null;
					foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection) {
						if (prop.Name == propertyName) {
							customProp = prop;
							break;
						}
					}
					if (customProp == null)
					{
						// Couldn't find property with the given name
						loadErrorOccurred = true;
						return defaultValue;
					}

					// Convert.ToString turns a numeric or boolean stored value into text with the
					// current culture, and a null value into an empty string.
					return Convert.ToString(customProp.Value);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					// Unlike Create and Save, load failures reach the caller after the optional
					// debugger stop.
					throw;
				}
			}

			/// <summary>
			/// Convert.ToInt64 accepts a stored long directly and also parses a stored string, so a
			/// property saved as the text "42" still loads as 42; text that is not a number throws.
			/// </summary>
			public static long Load(IDTSComponentMetaData100 componentMetaData, string propertyName, long defaultValue, ref bool loadErrorOccurred)
			{
				try {
					IDTSCustomProperty100 customProp = null;
					foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection) {
						if (prop.Name == propertyName) {
							customProp = prop;
							break;
						}
					}
					if (customProp == null)
					{
						// Couldn't find property with the given name
						loadErrorOccurred = true;
						return defaultValue;
					}

					return Convert.ToInt64(customProp.Value);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Convert.ToBoolean accepts a stored bool or the strings "True" and "False" in any
			/// letter case; any other text throws.
			/// </summary>
			public static bool Load(IDTSComponentMetaData100 componentMetaData, string propertyName, bool defaultValue, ref bool loadErrorOccurred)
			{
				try {
					IDTSCustomProperty100 customProp = null;
					foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection) {
						if (prop.Name == propertyName) {
							customProp = prop;
							break;
						}
					}
					if (customProp == null)
					{
						// Couldn't find property with the given name
						loadErrorOccurred = true;
						return defaultValue;
					}

					return Convert.ToBoolean(customProp.Value);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Reads through the long overload and narrows with Convert.ToInt32, which throws
			/// OverflowException for a stored value outside the Int32 range instead of truncating
			/// it.
			/// </summary>
			public static int Load(IDTSComponentMetaData100 componentMetaData, string propertyName, int defaultValue, ref bool loadErrorOccurred)
			{
				try {
					object loadedValue = Load(componentMetaData, propertyName, Convert.ToInt64(defaultValue), ref loadErrorOccurred);

					return Convert.ToInt32(loadedValue);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Passes the default as text so that a missing property yields its own default string,
			/// then parses with the current culture, matching the decimal Create and Save
			/// overloads.
			/// </summary>
			public static decimal Load(IDTSComponentMetaData100 componentMetaData, string propertyName, decimal defaultValue, ref bool loadErrorOccurred)
			{
				try {
					object loadedValue = Load(componentMetaData, propertyName, defaultValue.ToString(), ref loadErrorOccurred);
					return Convert.ToDecimal(loadedValue);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// The default value plays two roles: its runtime type picks the XmlSerializer, and its
			/// serialized XML is the fallback text when the property is missing. The stored text is
			/// then deserialized by that same serializer, so the result has the default's type, and
			/// stored XML for another type makes Deserialize throw.
			/// </summary>
			public static object Load(IDTSComponentMetaData100 componentMetaData, string propertyName, object defaultValue, ref bool loadErrorOccurred)
			{
				try {
					StringBuilder strDefaultValue = new StringBuilder();
					XmlSerializer serializer = new XmlSerializer(defaultValue.GetType());
					XmlWriter writer = XmlWriter.Create(strDefaultValue);
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces(); 
					ns.Add("","");
					serializer.Serialize(writer, defaultValue, ns); 
					string loadedValue = Load(componentMetaData, propertyName, strDefaultValue.ToString(), ref loadErrorOccurred);
					StringReader rdr = new StringReader(loadedValue);

					return serializer.Deserialize(rdr);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Expects "Width,Height". Text that does not split into exactly two parts returns
			/// defaultValue without an error, while two parts that are not integers throw. Example:
			/// "300,200" gives Size(300, 200), and "300" gives the default.
			/// </summary>
			public static Size Load(IDTSComponentMetaData100 componentMetaData, string propertyName, Size defaultValue, ref bool loadErrorOccurred)
			{
				try {
					string strDefaultValue = defaultValue.Width.ToString() + "," + defaultValue.Height.ToString();
					string nextProp = Load(componentMetaData, propertyName, strDefaultValue, ref loadErrorOccurred);
					string[] parts = nextProp.Split(new char[] {','});
					if (parts.Length == 2) {
						return new Size(Convert.ToInt32(parts[0]),Convert.ToInt32(parts[1]));
					}

					return defaultValue;
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Goes through the object overload with the default's XML as the fallback; the cast
			/// unboxes the deserialized DateTime.
			/// </summary>
			public static DateTime Load(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime defaultValue, ref bool loadErrorOccurred)
			{
				try {
					object loadedValue = Load(componentMetaData, propertyName, (object)defaultValue, ref loadErrorOccurred);

					return (DateTime)loadedValue;
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Decodes the list written by the nullable Create and Save overloads: an empty list
			/// means null, otherwise the first element is turned back with DateTime.FromBinary,
			/// which restores the original Kind.
			/// </summary>
			public static DateTime? Load(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime? defaultValue, ref bool loadErrorOccurred)
			{
				try {
					List<long> list = new List<long>();
					if (defaultValue != null) {
						list.Add(defaultValue.Value.ToBinary());
					}
					List<long> loadedValue = (List<long>)Load(componentMetaData, propertyName, list, ref loadErrorOccurred);
					if (loadedValue.Count == 0) {
						return null;
					} else {
						return (DateTime.FromBinary(loadedValue[0]));
					}
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Loads through the int overload, so the result is a boxed Int32 rather than a value
			/// of defaultValue's type; the caller converts it back, for example to its enum.
			/// </summary>
			public static ValueType Load(IDTSComponentMetaData100 componentMetaData, string propertyName, ValueType defaultValue, ref bool loadErrorOccurred)
			{
				try	{
					object loadedValue = Load(componentMetaData, propertyName, Convert.ToInt32(defaultValue), ref loadErrorOccurred);

					return (ValueType)loadedValue;
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Writes the value whatever the property's state: an existing property of that name is
			/// overwritten, otherwise a new one is added. Unlike Create, no description, expression
			/// type or ContainsID is set here.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, string value)
			{
				try {
					IDTSCustomProperty100 customProp = null;
					foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection) {
						if (prop.Name == propertyName) {
							customProp = prop;
							break;
						}
					}
					if (customProp == null)
					{
						customProp = componentMetaData.CustomPropertyCollection.New();
					}
					// Name is assigned even when the property was found by that name, so both
					// paths end with the same name and value.
					customProp.Name = propertyName;
					customProp.Value = value;
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Long version of the same find-or-add write; the value is stored as a numeric
			/// property value.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, long value)
			{
				try {
					IDTSCustomProperty100 customProp = null;
					foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection) {
						if (prop.Name == propertyName) {
							customProp = prop;
							break;
						}
					}
					if (customProp == null)
					{
						customProp = componentMetaData.CustomPropertyCollection.New();
					}
					customProp.Name = propertyName;
					customProp.Value = value;
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, bool value)
			{
				try {
					IDTSCustomProperty100 customProp = null;
					foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection) {
						if (prop.Name == propertyName) {
							customProp = prop;
							break;
						}
					}
					if (customProp == null)
					{
						customProp = componentMetaData.CustomPropertyCollection.New();
					}
					customProp.Name = propertyName;
					customProp.Value = value;
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Widened to long so that both the int and long Load overloads can read it.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, int value)
			{
				try {
					Save(componentMetaData, propertyName, Convert.ToInt64(value));
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Stored as culture-formatted text, matching the decimal Load overload.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, decimal value)
			{
				try {
					Save(componentMetaData, propertyName, value.ToString());
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// XML-serializes the value as the object Create overload does and saves the text; a
			/// null value throws from GetType and is swallowed, so nothing is written.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, object value)
			{
				try {
					StringBuilder strValue = new StringBuilder();
					XmlSerializer serializer = new XmlSerializer(value.GetType());
					XmlWriter writer = XmlWriter.Create(strValue);
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces(); 
					ns.Add("","");
					serializer.Serialize(writer, value, ns); 
					Save(componentMetaData, propertyName, strValue.ToString());
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Writes the same "Width,Height" text as the Size Create overload.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, Size value)
			{
				try {
					string strValue = value.Width.ToString() + "," + value.Height.ToString();
					Save(componentMetaData, propertyName, strValue);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime value)
			{
				try {
					Save(componentMetaData, propertyName, (object)value);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Writes a one-element list holding the date's ToBinary value, or an empty list for
			/// null, as XML.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime? value)
			{
				try {
					List<long> list = new List<long>();
					if (value != null) {
						list.Add(value.Value.ToBinary());
					}
					Save(componentMetaData, propertyName, list);
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Stores the value type as an Int32 through the int overload; conversion failures are
			/// swallowed.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, ValueType value)
			{
				try	{
					Save(componentMetaData, propertyName, Convert.ToInt32(value));
				} catch {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Deletes the first property with the given name by its collection ID. An absent name
			/// does nothing, and any failure is not caught here.
			/// </summary>
			public static void Remove(IDTSComponentMetaData100 componentMetaData, string propertyName)
			{
				IDTSCustomProperty100 customProp = null;
				foreach (IDTSCustomProperty100 prop in componentMetaData.CustomPropertyCollection)
				{
					if (prop.Name == propertyName) {
						customProp = prop;
						break;
					}
				}
				if (customProp != null) {
					componentMetaData.CustomPropertyCollection.RemoveObjectByID(customProp.ID);
				}
			}

			#region Serialization and Deserialization Utilities
			/// <summary>
			/// The SerializeProperty and DeserializeProperty pairs write a value as an XML
			/// attribute only when it differs from its default and, when reading, return the
			/// default if the attribute is absent; this keeps the XML short as long as both sides
			/// use the same default. Example: value 10 with default 10 writes nothing, and reading
			/// then returns 10.
			/// </summary>
			public static void SerializeProperty(XmlWriter writer, string propertyName, string value, string defaultValue)
			{
				if (value != defaultValue) {
					writer.WriteAttributeString(propertyName, value);
				}
			}

			public static void SerializeProperty(XmlWriter writer, string propertyName, int value, int defaultValue)
			{
				if (value != defaultValue) {
					// Convert.ToString formats with the current culture, and the int, decimal and
					// bool DeserializeProperty overloads parse with it as well.
					writer.WriteAttributeString(propertyName, Convert.ToString(value));
				}
			}

			public static void SerializeProperty(XmlWriter writer, string propertyName, decimal value, decimal defaultValue)
			{
				if (value != defaultValue) {
					writer.WriteAttributeString(propertyName, Convert.ToString(value));
				}
			}

			public static void SerializeProperty(XmlWriter writer, string propertyName, bool value, bool defaultValue)
			{
				if (value != defaultValue) {
					writer.WriteAttributeString(propertyName, Convert.ToString(value));
				}
			}

			public static void SerializeProperty(XmlWriter writer, string propertyName, DateTime value, DateTime defaultValue)
			{
				if (value != defaultValue) {
					// Dates are written as the Int64 from ToBinary, which keeps the Kind and does
					// not depend on culture; the DateTime DeserializeProperty overload reverses it
					// with FromBinary.
					writer.WriteAttributeString(propertyName, value.ToBinary().ToString());
				}
			}

			/// <summary>
			/// Reads the attribute of that name on the reader's current element; a missing
			/// attribute returns defaultValue.
			/// </summary>
			public static string DeserializeProperty(XmlReader reader, string propertyName, string defaultValue)
			{
				if (reader[propertyName] == null) {
					return defaultValue;
				}

				return reader[propertyName];
			}

			public static int DeserializeProperty(XmlReader reader, string propertyName, int defaultValue)
			{
				if (reader[propertyName] == null) {
					return defaultValue;
				}

				// A present attribute that does not parse as an Int32 throws FormatException.
				return Convert.ToInt32(reader[propertyName]);
			}

			public static decimal DeserializeProperty(XmlReader reader, string propertyName, decimal defaultValue)
			{
				if (reader[propertyName] == null) {
					return defaultValue;
				}

				return Convert.ToDecimal(reader[propertyName]);
			}

			public static bool DeserializeProperty(XmlReader reader, string propertyName, bool defaultValue)
			{
				if (reader[propertyName] == null) {
					return defaultValue;
				}

				return Convert.ToBoolean(reader[propertyName]);
			}

			public static DateTime DeserializeProperty(XmlReader reader, string propertyName, DateTime defaultValue)
			{
				if (reader[propertyName] == null) {
					return defaultValue;
				}

				return DateTime.FromBinary(Convert.ToInt64(reader[propertyName]));
			}
			#endregion
		}
		#endregion

		#region HashtableEx
		/// <summary>
		/// Simple Hashtable that uses strings for the key and value,
		/// has a method to serialize the items in the hashtable to 
		/// single string that can be added to a custom property,
		/// and a static method that deserializes the single string 
		/// version back to an object in memory.  It's like the
		/// poor-man's version of SerializableHashtable that uses 
		/// minimal space to save the serialized version.
		/// </summary>
		public class StringHashtable : IDictionary, IList 
		{
			/// <summary>
			/// Keys and values live in two parallel lists: entry i is _keys[i] with _values[i], and
			/// every member that changes the table changes both lists at the same index to keep
			/// them aligned. Entries stay in insertion order, and Add does not force keys to be
			/// unique.
			/// </summary>
			public StringHashtable() 
			{
				_keys = new List<string>();
				_values = new List<string>();
			}

			/// <summary>
			/// Flattens the contents of the StringHashtable into a single string, 
			/// separated by "|" and "~" characters for easy parsing.  This format can 
			/// later be expanded by the static StringHashtable.Deserialize() 
			/// method to produce an exact copy of the original StringHashtable.
			/// </summary>
			public string Serialize()
			{
				// An empty table is an empty string, which Deserialize() expands to an empty table.
				if (_keys.Count == 0)
				{
					return "";
				}

				// Create an array of strings to later concatenate.
				string[] keyArray = new string[_keys.Count];
				string[] valArray = new string[_values.Count];

				// Loop through the keys and values.
				int k = 0;
				// Copies the pairs into arrays for joining. Example: keys A and B with values 1
				// and 2 serialize to "A~B|1~2".
				for (int i = 0; i < _keys.Count; i++) 
				{
					// Create pairs.
					keyArray[i] = _keys[i];
					valArray[k] = _values[i];
					k++;
				}

				// Join is the reverse of split, and create the serialized
				// string.  Use '|' to break between the key array and 
				// value array; use '~' to break the items in each.  
				// This is to help simplify the parsing when we deserialize.
				return string.Join(RESERVED_INTRA, keyArray) + RESERVED_INTER + string.Join(RESERVED_INTRA, valArray);
			}

			/// <summary>
			/// Turns a string produced by Serialize() back into the items 
			/// of a StringHashtable.
			/// </summary>
			public static StringHashtable Deserialize(string serializedStringHashtable)
			{
				// The new instance that we're going to construct.
				StringHashtable returnHashtable = new StringHashtable();

				// Make sure that there's a reason to create the new one to
				// be returned.  Otherwise, leave return one alone.  We say
				// it's been serialized if there's anything in the string.
				if (serializedStringHashtable.Length > 0) 
				{
					// "Key1~Key2|Val1~Val2"
					// Break into two halves (should be only two) 
					string[] keytokens = serializedStringHashtable.Split(RESERVED_INTER.ToCharArray());
					// Exactly one '|' must appear; none or more than one throws below. Example:
					// "A~B|1~2" splits into "A~B" and "1~2".
					if (keytokens.Length == 2) 
					{
						// Break into the keys and values.
						// "Key1", "Key2"
						string[] keys = keytokens[0].Split(RESERVED_INTRA.ToCharArray());

						// "Val1", "Val2"
						string[] vals = keytokens[1].Split(RESERVED_INTRA.ToCharArray());

						// Pairs are rebuilt through Add, so the reserved-character checks run
						// again. If the value half holds fewer items than the key half, indexing
						// vals throws IndexOutOfRangeException; extra values are ignored.
						for (int i = 0; i < keys.Length; i++) 
						{
							// Add to the temp hashtable.
							returnHashtable.Add(keys[i], vals[i]);
						}
					}
					else 
					{
						throw new ArgumentException("Unable to deserialize '" + serializedStringHashtable + "' into a StringHashtable");
					}
				}

				return returnHashtable;
			}

			/// <summary>
			/// Rejects '|' and '~' in either part because Serialize uses them as separators and
			/// Deserialize could not split them back. A duplicate key is appended, not merged, and
			/// lookups by key then see only the first entry.
			/// </summary>
			public void Add(string key, string value) 
			{
				if (key.Contains(RESERVED_INTER) || key.Contains(RESERVED_INTRA)) 
				{
					throw new ArgumentException("'|' and '~' are not allowed in keys for StringHashtable");
				}
				if (value.Contains(RESERVED_INTER) || value.Contains(RESERVED_INTRA))
				{
					throw new ArgumentException("'|' and '~' are not allowed in values for StringHashtable");
				}
				_keys.Add(key);
				_values.Add(value);
			}

			/// <summary>
			/// Non-generic IDictionary entry point; both arguments must be exactly of type string,
			/// and a null argument throws from GetType before the check.
			/// </summary>
			public void Add(Object key, Object value) 
			{
				if (key.GetType() != typeof(string)) {
					throw new ArgumentException("Key must be a string.");
				}
				if (value.GetType() != typeof(string)) {
					throw new ArgumentException("Value must be a string.");
				}
				this.Add((string)key, (string)value);
			}

			public void Clear() 
			{
				_keys.Clear();
				_values.Clear();
			}

			/// <summary>
			/// Linear search of the key list.
			/// </summary>
			public bool Contains(string key) 
			{
				return (_keys.Contains(key));
			}

			public bool Contains(Object key) 
			{
				if (key.GetType() != typeof(string)) {
					throw new ArgumentException("Key must be a string.");
				}
				return Contains((string)key);
			}

			/// <summary>
			/// The dictionary enumerator walks entries by index, and its Current yields the value,
			/// not a DictionaryEntry.
			/// </summary>
			public IDictionaryEnumerator GetEnumerator() 
			{
				return new StringHashtableEnumerator(this);
			}

			public bool IsFixedSize 
			{
				get 
				{
					return false;
				}
			}

			public bool IsReadOnly 
			{
				get 
				{
					return false;
				}
			}

			/// <summary>
			/// Returns the key list itself, not a copy, so later changes to the table show through
			/// it.
			/// </summary>
			public ICollection Keys 
			{
				get 
				{
					return _keys;
				}
			}

			/// <summary>
			/// Note that the API user gets no indication as to whether 
			/// the item being deleted is actually there or not.
			/// </summary>
			public void Remove(string key) 
			{
				// Removes only the first entry with this key; any duplicates added earlier stay.
				int ipoint = _keys.IndexOf(key);
				if (ipoint >= 0) 
				{
					_keys.RemoveAt(ipoint);
					_values.RemoveAt(ipoint);
				}
			}

			public void Remove(Object key) 
			{
				if (key.GetType() != typeof(string)) {
					throw new ArgumentException("Key must be a string.");
				}
				this.Remove((string)key);
			}

			public ICollection Values 
			{
				get 
				{
					return _values;
				}
			}

			/// <summary>
			/// This method returns null if an attempt is made to 
			/// access a key/value pair using a key that doesn't exist.
			/// </summary>
			public string this[string key] 
			{
				get 
				{
					// A missing key returns null instead of throwing.
					int ipoint = _keys.IndexOf(key);
					if (ipoint >= 0) 
					{
						return _values[ipoint];			
					}
					else 
					{
						return null;
					}
				}			
				set 
				{
					if (key.Contains(RESERVED_INTER) || key.Contains(RESERVED_INTRA)) 
					{
						throw new ArgumentException("'|' and '~' are not allowed in keys for StringHashtable");
					}
					if (value.Contains(RESERVED_INTER) || value.Contains(RESERVED_INTRA))
					{
						throw new ArgumentException("'|' and '~' are not allowed in values for StringHashtable");
					}
					// Setting an existing key replaces the first matching entry's value; a new key
					// appends a pair, keeping both lists the same length.
					int ipoint = _keys.IndexOf(key);
					if (ipoint >= 0) 
					{
						_values[ipoint] = value;
					}
					else 
					{
						_keys.Add(key);
						_values.Add(value);
					}
				}
			}

			/// <summary>
			/// Positional access to values only; the key at that index is left unchanged.
			/// </summary>
			public string this[int index] 
			{
				get 
				{
					return _values[index];
				}
				set 
				{
					_values[index] = value;
				}
			}

			public object this[Object key] 
			{
				get 
				{
					if (key.GetType() != typeof(string)) {
						throw new ArgumentException("Key must be a string.");
					}
					return this[(string)key]; 
				}
				set 
				{
					if (key.GetType() != typeof(string)) {
						throw new ArgumentException("Key must be a string.");
					}
					if (value.GetType() != typeof(string)) {
						throw new ArgumentException("Value must be a string.");
					}
					this[(string)key] = (string)value; 
				}
			}

			/// <summary>
			/// Copies the values, not the keys or entries, into the target array starting at index.
			/// </summary>
			public void CopyTo(Array array, int index) 
			{
				for (int i = 0; i < _values.Count; i++) 
				{
					array.SetValue(_values[i], index + i);
				}	
			}

			public int Count 
			{
				get 
				{
					return _keys.Count;
				}
			}

			public bool IsSynchronized 
			{
				get 
				{
					return false;
				}
			}

			/// <summary>
			/// Returns null, so callers cannot lock on it; IsSynchronized reports false to match.
			/// </summary>
			public object SyncRoot 
			{
				get 
				{
					return null;
				}
			}

			/// <summary>
			/// The non-generic enumerator yields keys, while the public GetEnumerator yields
			/// values, so foreach over a StringHashtable variable sees values and foreach over it
			/// typed as IEnumerable sees keys.
			/// </summary>
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() 
			{
				return _keys.GetEnumerator();
			}

			/// <summary>
			/// An enumerator that iterates the items in the 
			/// underlying StringHashtable.  This enum currently 
			/// does nothing fancy like keep track of whether a 
			/// StringHashtable has been modified after the enumerator 
			/// was created.  This enum's primary purpose is to 
			/// iterate the items in a hashtable and to material as
			/// DictionaryEntry items when the Entry property is 
			/// requested.
			/// </summary>
			public class StringHashtableEnumerator : IDictionaryEnumerator 
			{
				/// <summary>
				/// Position of the enumerator: -1 before the first MoveNext, and equal to Count
				/// once the end has been passed.
				/// </summary>
				private int _current;

				private StringHashtable _items;

				public StringHashtableEnumerator(StringHashtable items) 
				{				
					_current = -1;
					this._items = items;
				}

				/// <summary>
				/// Allows retrieval of the key/value pair as a DictionaryEntry object.
				/// </summary>
				public System.Collections.DictionaryEntry Entry 
				{
					get 
					{
						// Reading before the first MoveNext, or after MoveNext has returned false,
						// throws InvalidOperationException, as non-generic enumerators do.
						if ((_current < 0) || (_current >= _items.Count)) 
						{
							throw new System.InvalidOperationException();
						}

						return new System.Collections.DictionaryEntry(_items._keys[_current], _items._values[_current]);
					}
				}

				/// <summary>
				/// Retrieves the "Key" field value of the underlying item.
				/// </summary>
				public object Key 
				{
					get 
					{
						if ((_current < 0) || (_current >= _items.Count)) 
						{
							throw new System.InvalidOperationException();
						}

						return _items._keys[_current];
					}
				}

				/// <summary>
				/// Returns just the "Value" the value portion of the item so that 
				/// StringHashtable can be used just like StringCollection when 
				/// doing foreach iteration of values.
				/// </summary>
				public object Value 
				{
					get 
					{
						if ((_current < 0) || (_current >= _items.Count)) 
						{
							throw new System.InvalidOperationException();
						}

						// Goes through the table's int indexer, so this is the value string.
						return _items[_current];
					}
				}

				public object Current 
				{
					get 
					{
						if ((_current < 0) || (_current >= _items.Count)) 
						{
							throw new System.InvalidOperationException();
						}

						return _items[_current];
					}
				}

				/// <summary>
				/// No version check is kept, so entries added or removed during enumeration shift
				/// what later steps see instead of raising an exception.
				/// </summary>
				public bool MoveNext() 
				{
					_current++;
					return (_current < _items.Count);
				}

				public void Reset() 
				{
					_current = -1;
				}
			}

			/// <summary>
			/// Protected, so a derived class can change these lists directly and must keep the two
			/// the same length.
			/// </summary>
			protected List<string> _values;
			protected List<string> _keys;

			/// <summary>
			/// Separator between the key half and the value half of the serialized form.
			/// </summary>
			private const string RESERVED_INTER = "|";
			/// <summary>
			/// Separator between the items inside each half.
			/// </summary>
			private const string RESERVED_INTRA = "~";

			#region IList Members

			/// <summary>
			/// List-style add: the string becomes both key and value, and its index is returned.
			/// Example: adding "x" as an object to an empty table stores key "x" with value "x" and
			/// returns 0.
			/// </summary>
			public int Add(object value)
			{
				if (value.GetType() != typeof(string)) {
					throw new ArgumentException("Value must be a string.");
				}
				this.Add((string)value, (string)value);
				return (_values.Count-1);
			}

			/// <summary>
			/// Searches values, not keys, matching the list view of the table.
			/// </summary>
			public int IndexOf(object value)
			{
				if (value.GetType() != typeof(string)) {
					throw new ArgumentException("Value must be a string.");
				}
				return this._values.IndexOf((string)value);
			}

			/// <summary>
			/// Inserts a list-style entry whose key equals its value at the given position in both
			/// lists.
			/// </summary>
			public void Insert(int index, object value)
			{
				if (value.GetType() != typeof(string)) {
					throw new ArgumentException("Value must be a string.");
				}
				this._keys.Insert(index, (string)value);
				this._values.Insert(index, (string)value);
			}

			/// <summary>
			/// Removes the pair at that position from both lists, so later entries move down by
			/// one.
			/// </summary>
			public void RemoveAt(int index)
			{
				this._keys.RemoveAt(index);
				this._values.RemoveAt(index);
			}

			object IList.this[int index]
			{
				get
				{
					return this[index];
				}
				set
				{
					if (value.GetType() != typeof(string)) {
						throw new ArgumentException("Value must be a string.");
					}
					// If the entry is list-style (key equal to value), the key follows the new
					// value so key lookups still find it; a dictionary-style entry keeps its key.
					if (_keys[index] == _values[index])
					{
						_keys[index] = (string)value;
					}
					_values[index] = (string)value;
				}
			}

			#endregion
		}
		#endregion

		#region DataTypeInformation
		/// <summary>
		/// Methods for describing the various SSIS data types.
		/// </summary>
		public class DataTypeInformation
		{
			public static string BuildDescription(ColumnInformation columnInformation)
			{
				return (BuildDescription(columnInformation.DataType, columnInformation.Length, columnInformation.Scale, columnInformation.Precision, columnInformation.CodePage));
			}

			public static string BuildDescription(IDTSOutputColumn100 outputColumn)
			{
				return (BuildDescription(outputColumn.DataType, outputColumn.Length, outputColumn.Scale, outputColumn.Precision, outputColumn.CodePage));
			}

			/// <summary>
			/// Builds a description whose first line is "Data type: name [enum name]", followed on
			/// new lines by length, scale, precision or code page for the types that use them.
			/// Example: DT_STR with length 50 and code page 1252 gives the lines "Data type: String
			/// [DT_STR]", "Length: 50" and "Code Page: 1252 (Latin I)".
			/// </summary>
			public static string BuildDescription(DataType dataType, int length, int scale, int precision, int codePage)
			{
				string description;
				string extraInfo = null;

				switch (dataType)
				{
					case DataType.DT_BOOL:
						description = "Boolean";
						break;
					case DataType.DT_BYTES:
						description = "Byte stream";
						extraInfo = "Length: " + length.ToString();
						break;
					case DataType.DT_CY:
						description = "Currency";
						break;
					case DataType.DT_DATE:
						description = "Date";
						break;
					case DataType.DT_DBDATE:
						description = "Database date";
						break;
					case DataType.DT_DBTIME:
						description = "Database time";
						break;
					case DataType.DT_DBTIME2:
						description = "Database time with precision";
						extraInfo = "Scale: " + scale.ToString();
						break;
					case DataType.DT_DBTIMESTAMP:
						description = "Database timestamp";
						break;
					case DataType.DT_DBTIMESTAMP2:
						description = "Database timestamp with precision";
						extraInfo = "Scale: " + scale.ToString();
						break;
					case DataType.DT_DBTIMESTAMPOFFSET:
						description = "Database timestamp with timezone";
						extraInfo = "Scale: " + scale.ToString();
						break;
					case DataType.DT_DECIMAL:
						description = "Decimal";
						extraInfo = "Scale: " + scale.ToString();
						break;
					case DataType.DT_EMPTY:
						description = "Empty";
						break;
					case DataType.DT_FILETIME:
						description = "File timestamp";
						break;
					case DataType.DT_GUID:
						description = "Unique identifier";
						break;
					case DataType.DT_I1:
						description = "Single-byte signed integer";
						break;
					case DataType.DT_I2:
						description = "Two-byte signed integer";
						break;
					case DataType.DT_I4:
						description = "Four-byte signed integer";
						break;
					case DataType.DT_I8:
						description = "Eight-byte signed integer";
						break;
					case DataType.DT_IMAGE:
						description = "Image";
						break;
					case DataType.DT_NTEXT:
						description = "Unicode text stream";
						break;
					case DataType.DT_NUMERIC:
						description = "Numeric";
						extraInfo = "Scale: " + scale.ToString() + "\n" +
							"Precision: " + precision.ToString();
						break;
					case DataType.DT_R4:
						description = "Float";
						break;
					case DataType.DT_R8:
						description = "Double-precision float";
						break;
					case DataType.DT_STR:
						description = "String";
						extraInfo = "Length: " + length.ToString() + "\n" +
							"Code Page: " + codePage.ToString();
						// Only the listed code pages get a name appended; any other code page is
						// shown as its bare number.
						switch (codePage)
						{
							case 874: {
								extraInfo = extraInfo + " (Thai)";
								break;
							}
							case 932: {
								extraInfo = extraInfo + " (Japanese Shift-JIS)";
								break;
							}
							case 1250: {
								extraInfo = extraInfo + " (Central Europe)";
								break;
							}
							case 1251: {
								extraInfo = extraInfo + " (Cyrillic)";
								break;
							}
							case 1252: {
								extraInfo = extraInfo + " (Latin I)";
								break;
							}
							case 1253: {
								extraInfo = extraInfo + " (Greek)";
								break;
							}
							case 1254: {
								extraInfo = extraInfo + " (Turkish)";
								break;
							}
							case 1255: {
								extraInfo = extraInfo + " (Hebrew)";
								break;
							}
							case 1256: {
								extraInfo = extraInfo + " (Arabic)";
								break;
							}
							case 1257: {
								extraInfo = extraInfo + " (Baltic)";
								break;
							}
							case 1258: {
								extraInfo = extraInfo + " (Vietnam)";
								break;
							}
							case 936: {
								extraInfo = extraInfo + " (Simplified Chinese GBK)";
								break;
							}
							case 949: {
								extraInfo = extraInfo + " (Korean)";
								break;
							}
							case 950: {
								extraInfo = extraInfo + " (Traditional Chinese Big5)";
								break;
							}
							default: {
								break;
							}
						}
						break;
					case DataType.DT_TEXT:
						description = "Text stream";
						break;
					case DataType.DT_UI1:
						description = "Single-byte unsigned integer";
						break;
					case DataType.DT_UI2:
						description = "Two-byte unsigned integer";
						break;
					case DataType.DT_UI4:
						description = "Four-byte unsigned integer";
						break;
					case DataType.DT_UI8:
						description = "Eight-byte unsigned integer";
						break;
					case DataType.DT_WSTR:
						description = "Unicode string";
						extraInfo = "Length: " + length.ToString();						
						break;
					// Types without a case here are labelled "unknown" but still show their enum
					// name in brackets.
					default:
						description = "unknown";
						break;
				}
				description = "Data type: " + description + " [" + dataType.ToString() + "]";
				if (extraInfo != null)
				{
					return description + "\n" + extraInfo;
				}
				else
				{
					return description;
				}
			}
		}
		#endregion

		#region DataTypeList
		/// <summary>
		/// Encapsulates a list of DataTypes that can then be tested for 
		/// containing a given DataType.  Also includes some other handy 
		/// common DataType lists.
		/// </summary>
		public class DataTypeList
		{
			/// <summary>
			/// Shared lists built once by the static constructor; the fields are readonly and Add
			/// is private, so their contents cannot change after construction.
			/// </summary>
			public static readonly SSISUtility.DataTypeList All;
			public static readonly SSISUtility.DataTypeList IntegralValued;
			public static readonly SSISUtility.DataTypeList DateValued;
			public static readonly SSISUtility.DataTypeList BooleanValued;
			public static readonly SSISUtility.DataTypeList StringValued;

			private readonly List<DataType> _list;

			/// <summary>
			/// Sorts every DataType member into the category lists by the text of its name, so any
			/// member whose name fits a pattern joins that list. Example: DT_FILETIME contains
			/// "TIME" and so lands in DateValued.
			/// </summary>
			static DataTypeList()
			{
				All = new SSISUtility.DataTypeList();
				IntegralValued = new SSISUtility.DataTypeList();
				DateValued = new SSISUtility.DataTypeList();
				BooleanValued = new SSISUtility.DataTypeList();
				StringValued = new SSISUtility.DataTypeList();
				foreach (DataType dataType in Enum.GetValues(typeof(DataType)))
				{
					All.Add(dataType);
					// Names containing "DT_I" or "DT_UI" count as integers; DT_IMAGE is excluded
					// because it also contains "DT_I".
					if ((dataType.ToString().Contains("DT_I") && dataType != DataType.DT_IMAGE) ||
						dataType.ToString().Contains("DT_UI"))
					{
						IntegralValued.Add(dataType);
					}
					// Names with DATE or TIME count as dates unless they also contain BYREF.
					if ((dataType.ToString().Contains("DATE") ||
						dataType.ToString().Contains("TIME")) &&
						!dataType.ToString().Contains("BYREF"))
					{
						DateValued.Add(dataType);
					}
					if (dataType == DataType.DT_BOOL)
					{
						BooleanValued.Add(dataType);
					}
					if (dataType == DataType.DT_STR ||
						dataType == DataType.DT_WSTR ||
						dataType == DataType.DT_NTEXT ||
						dataType == DataType.DT_TEXT)
					{
						StringValued.Add(dataType);
					}
				}
			}

			/// <summary>
			/// Private, so only the static constructor can create an empty list to fill.
			/// </summary>
			private DataTypeList()
			{
				_list = new List<DataType>();
			}

			/// <summary>
			/// Copies the caller's types, so later changes to the array do not affect the list.
			/// </summary>
			public DataTypeList(DataType[] dataTypes)
			{
				_list = new List<DataType>();
				foreach (DataType dt in dataTypes)
				{
					_list.Add(dt);
				}
			}

			public DataTypeList(List<DataType> dataTypes)
			{
				_list = new List<DataType>(dataTypes);
			}

			private void Add(DataType dataType)
			{
				_list.Add(dataType);
			}

			/// <summary>
			/// Linear scan; duplicates in the list make no difference to the answer.
			/// </summary>
			public bool Contains(DataType dataType)
			{
				foreach (DataType type in _list)
				{
					if (dataType == type)
					{
						return true;
					}
				}
				return false;
			}

			public int Count
			{
				get
				{
					return _list.Count;
				}
			}

			public DataType this[int index]
			{
				get
				{
					return _list[index];
				}
			}

			/// <summary>
			/// Returns a new list holding this list's types followed by the other's; neither input
			/// changes. Types present in both appear twice, which Contains ignores but Count
			/// reflects.
			/// </summary>
			public DataTypeList Union(DataTypeList otherList)
			{
				DataTypeList newList = new DataTypeList(_list);
				newList._list.AddRange(otherList._list);
				return newList;
			}
		}
		#endregion
		#region class DataTypeComparer
		/// <summary>
		/// Compares two data typess to see if they are compatible. 
		/// </summary>
		public class DataTypeComparer
		{
			/// <summary>
			/// Strict requires equal lengths, while Superset and Loose both accept a first length
			/// longer than the second. Only Loose also treats DT_STR with DT_WSTR, and DT_NUMERIC
			/// with DT_DECIMAL, as the same type.
			/// </summary>
			public enum CompareDataTypesStrictness
			{
				/// <summary>
				/// The two data types must match exactly.
				/// </summary>
				Strict,

				/// <summary>
				/// It is okay for schemaDoc's column to be bigger than the respective vColumn's column.
				/// </summary>
				Superset,

				/// <summary>
				/// It is acceptable for data types to vary within allowable classes.
				/// </summary>
				Loose
			};

			/// <summary>
			/// Compares a schema's column with a desired data type and length.
			/// Returns 0 (if they match), positive (if schemaColumn is greater than the other; based on strictness) 
			/// or negative (if schemaColumn is less than the other; based on strictness).
			/// </summary>
			public static int CompareDataTypes(DataRow schemaColumn, DataType dataType, int length, int precision, int scale, DataTypeComparer.CompareDataTypesStrictness strictness, out string compareProblem)
			{
				// A null row is reported as a missing column with -1.
				if (schemaColumn == null)
				{
					compareProblem = "column doesn't exist.";
					return -1; // error...
				}
				// Reads the DataType, CharacterLength, NumericPrecision and NumericScale columns
				// of the schema row with direct casts, so the row must hold a DataType and Int32
				// values there or the casts throw.
				DataType schemaDataType = (DataType)schemaColumn["DataType"];
				int schemaLength = (int)schemaColumn["CharacterLength"];

				int schemaPrecision = 0;
				int schemaScale = 0;
				// For DT_STR the schema's precision and scale are not used and stay 0, so the
				// caller's precision and scale must also be 0 to match.
				if (schemaDataType == DataType.DT_STR)
				{
					int stringScale = (int)schemaColumn["NumericScale"];
				}
				else
				{
					schemaPrecision = (int)schemaColumn["NumericPrecision"];
					schemaScale = (int)schemaColumn["NumericScale"];
				}

				// Code pages are passed as 0 on both sides, so they never cause a mismatch here.
				return CompareDataTypes(schemaDataType, schemaLength, schemaPrecision, schemaScale, 0, dataType, length, precision, scale, 0, strictness, out compareProblem);
			}

			/// <summary>
			/// Compares two virtual input columns. 
			/// Returns 0 (if they match), positive (if vColumnOne is greater than the other; based on strictness) 
			/// or negative (if vColumnOne is less than the other; based on strictness).
			/// </summary>
			public static int CompareDataTypes(IDTSVirtualInputColumn100 inputOne, IDTSVirtualInputColumn100 inputTwo, DataTypeComparer.CompareDataTypesStrictness strictness, out string compareProblem)
			{
				// Either column being null is reported as a missing column with -1 before any
				// field is read.
				if (inputOne == null || inputTwo == null)
				{
					compareProblem = "column doesn't exist.";
					return -1; // error...
				}

				return CompareDataTypes(
					inputOne.DataType,
					inputOne.Length,
					inputOne.Precision,
					inputOne.Scale,
					inputOne.CodePage,
					inputTwo.DataType,
					inputTwo.Length,
					inputTwo.Precision,
					inputTwo.Scale,
					inputTwo.CodePage,
					strictness,
					out compareProblem);
			}

			/// <summary>
			/// Compares a virtual input column with a data type and length. 
			/// Returns 0 (if they match), positive (if vColumn is greater than the other; based on strictness) 
			/// or negative (if vColumn is less than the other; based on strictness).
			/// </summary>
			public static int CompareDataTypes(IDTSVirtualInputColumn100 vColumn, DataType dataType, int length, DataTypeComparer.CompareDataTypesStrictness strictness, out string compareProblem)
			{
				if (vColumn == null)
				{
					compareProblem = "column doesn't exist.";
					return -1; // error...
				}
				// Delegates to the type-and-length overload, so only type and length are compared.
				return CompareDataTypes(vColumn.DataType, vColumn.Length, dataType, length, strictness, out compareProblem);
			}

			/// <summary>
			/// Compares a virtual input column with a data type, length, precision, scale and code page. 
			/// Returns 0 (if they match), positive (if vColumn is greater than the other; based on strictness) 
			/// or negative (if vColumn is less than the other; based on strictness).
			/// </summary>
			public static int CompareDataTypes(IDTSVirtualInputColumn100 vColumn, DataType dataType, int length, int precision, int scale, int codePage, DataTypeComparer.CompareDataTypesStrictness strictness, out string compareProblem)
			{
				if (vColumn == null)
				{
					compareProblem = "column doesn't exist.";
					return -1; // error...
				}

				return CompareDataTypes(
					vColumn.DataType,
					vColumn.Length,
					vColumn.Precision,
					vColumn.Scale,
					vColumn.CodePage,
					dataType,
					length,
					precision,
					scale,
					codePage,
					strictness,
					out compareProblem);
			}

			/// <summary>
			/// Compares column information with an output column. 
			/// Returns 0 (if they match), positive (if columnInformation1 is greater than the other; based on strictness) 
			/// or negative (if columnInformation1 is less than the other; based on strictness).
			/// </summary>
			public static int CompareDataTypes(ColumnInformation columnInformation1, IDTSOutputColumn100 columnInformation2, DataTypeComparer.CompareDataTypesStrictness strictness, out string compareProblem)
			{
				return CompareDataTypes(
					columnInformation1.DataType,
					columnInformation1.Length,
					columnInformation1.Precision,
					columnInformation1.Scale,
					columnInformation1.CodePage,
					columnInformation2.DataType,
					columnInformation2.Length,
					columnInformation2.Precision,
					columnInformation2.Scale,
					columnInformation2.CodePage,
					strictness, 
					out compareProblem);
			}

			/// <summary>
			/// Compares two data types and lengths. 
			/// Returns 0 (if they match), positive (if the first is greater than the other; based on strictness) 
			/// or negative (if the first is less than the other; based on strictness).
			/// </summary>
			public static int CompareDataTypes(DataType dataType1, int length1, DataType dataType2, int length2, DataTypeComparer.CompareDataTypesStrictness strictness, out string compareProblem)
			{
				// Passes 0 for precision, scale and code page on both sides, so only type and
				// length can differ.
				return CompareDataTypes(dataType1, length1, 0, 0, 0, dataType2, length2, 0, 0, 0, strictness, out compareProblem);
			}

			/// <summary>
			/// Compares settings pertinent to two data types and tells whether the 
			/// first settings are less than the second by returning a value less than 0,
			/// the first settings are greater than the second by returning a value greater 
			/// than 0, or the first settings are the same as the second by returning 0.  The 
			/// routine takes a strictness parameter that can enforce exact matches or
			/// can just tell whether the second settings are a superset of the first 
			/// settings.  The one out parameter indicates why the comparison wasn't an
			/// exact match so that the warning can be more descriptive.
			/// </summary>
			public static int CompareDataTypes(DataType dataType1, int length1, int precision1, int scale1, int codePage1, DataType dataType2, int length2, int precision2, int scale2, int codePage2, DataTypeComparer.CompareDataTypesStrictness strictness, out string compareProblem)
			{
				// Checks type, length, precision, scale and code page in that order and stops at
				// the first difference, so compareProblem explains only that difference and stays
				// empty on a match. The sign of the result comes from CompareTo on that field.
				int returnValue = 0;
				compareProblem = "";
				// Enum CompareTo orders by underlying numeric value, so the sign for a type
				// mismatch follows enum order, not size.
				returnValue = dataType1.CompareTo(dataType2);
				if (returnValue != 0)
				{
					// Loose rescues a string pair (DT_STR with DT_WSTR) or a numeric pair
					// (DT_NUMERIC with DT_DECIMAL); length, precision, scale and code page are
					// still compared after that.
					if (strictness == DataTypeComparer.CompareDataTypesStrictness.Loose)
					{
						if ((dataType1 == DataType.DT_STR || dataType1 == DataType.DT_WSTR) &&
							(dataType2 == DataType.DT_STR || dataType2 == DataType.DT_WSTR))
						{
							returnValue = 0;
						}
						if ((dataType1 == DataType.DT_NUMERIC || dataType1 == DataType.DT_DECIMAL) &&
							(dataType2 == DataType.DT_NUMERIC || dataType2 == DataType.DT_DECIMAL))
						{
							returnValue = 0;
						}
					}
					if (returnValue != 0)
					{
						compareProblem = ("Type is " + dataType1 + " not " + dataType2);
					}
				}
				if (returnValue == 0)
				{
					// Strict needs equal lengths. Otherwise a first length longer than the second
					// passes, while a shorter one keeps the negative result. Example with
					// Superset: 100 against 50 passes; 50 against 100 returns -1 with "Length
					// should be 50 or shorter, not 100".
					returnValue = length1.CompareTo(length2);
					if (returnValue != 0)
					{
						if (strictness == DataTypeComparer.CompareDataTypesStrictness.Strict)
						{
							compareProblem = ("Length is " + length1 + " not " + length2);
						}
						else
						{
							if (length1 > length2)
							{
								returnValue = 0;
							}
							else
							{
								compareProblem = ("Length should be " + length1 + " or shorter, not " + length2);
							}
						}
					}
				}
				if (returnValue == 0)
				{
					// Precision, scale and code page must match exactly at every strictness level.
					returnValue = precision1.CompareTo(precision2);
					if (returnValue != 0)
					{
						compareProblem = ("Precision is " + precision1 + " not " + precision2);
					}
				}
				if (returnValue == 0)
				{
					returnValue = scale1.CompareTo(scale2);
					if (returnValue != 0)
					{
						compareProblem = ("Scale is " + scale1 + " not " + scale2);
					}
				}
				if (returnValue == 0)
				{
					returnValue = codePage1.CompareTo(codePage2);
					if (returnValue != 0)
					{
						compareProblem = ("Code page is " + codePage1 + " not " + codePage2);
					}
				}
				return returnValue;
			}

			/// <summary>
			/// Compare two fields that are boxed as objects.
			/// </summary>
			public static int CompareFields(DataType type, object fieldOne, object fieldTwo, bool ignoreLeadingAndTrailingSpaces, bool ignoreCase, CultureInfo culture)
			{
				// Nulls sort before any value and two nulls are equal, so no conversion is tried
				// for them.
				if (fieldOne == null && fieldTwo == null)
				{
					return 0;
				}
				else if (fieldOne == null)
				{
					return -1;
				}
				else if (fieldTwo == null)
				{
					return 1;
				}
				try
				{
					Type fieldOneType = fieldOne.GetType();
					Type fieldTwoType = fieldTwo.GetType();

					int returnValue = 0;

					// The SSIS type passed in, not the boxed values' own types, picks the
					// comparison. Each branch unboxes directly when a value already has the
					// matching CLR type and converts it otherwise, so the string "12" compared as
					// DT_I4 against the int 12 gives 0.
					switch (type)
					{
						case DataType.DT_BOOL: 
						{
							bool fieldOneValue;
							if (fieldOneType == typeof(bool))
							{
								fieldOneValue = (bool)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToBoolean(fieldOne);
							}
							bool fieldTwoValue;
							if (fieldTwoType == typeof(bool))
							{
								fieldTwoValue = (bool)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToBoolean(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_CY:
						case DataType.DT_NUMERIC:
						case DataType.DT_DECIMAL:
						{
							decimal fieldOneValue;
							if (fieldOneType == typeof(decimal))
							{
								fieldOneValue = (decimal)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToDecimal(fieldOne);
							}
							decimal fieldTwoValue;
							if (fieldTwoType == typeof(decimal))
							{
								fieldTwoValue = (decimal)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToDecimal(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_DATE:
						case DataType.DT_DBDATE:
						case DataType.DT_DBTIME:
						case DataType.DT_DBTIME2:
						case DataType.DT_DBTIMESTAMP:
						case DataType.DT_DBTIMESTAMP2:
						{
							DateTime fieldOneValue;
							if (fieldOneType == typeof(DateTime))
							{
								fieldOneValue = (DateTime)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToDateTime(fieldOne);
							}
							DateTime fieldTwoValue;
							if (fieldTwoType == typeof(DateTime))
							{
								fieldTwoValue = (DateTime)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToDateTime(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_FILETIME:
						case DataType.DT_UI8:
						{
							ulong fieldOneValue;
							if (fieldOneType == typeof(ulong))
							{
								fieldOneValue = (ulong)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToUInt64(fieldOne);
							}
							ulong fieldTwoValue;
							if (fieldTwoType == typeof(ulong))
							{
								fieldTwoValue = (ulong)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToUInt64(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						// Compares through SqlGuid, which orders GUIDs as SQL Server orders
						// uniqueidentifier values rather than as Guid.CompareTo does. Both values
						// must already be boxed Guids or the casts throw.
						case DataType.DT_GUID:
						{
							// Compare GUIDs using SQL Server ordering.
							Guid fieldOneValue = (Guid)fieldOne;
							Guid fieldTwoValue = (Guid)fieldTwo;
							SqlGuid sqlOneValue = new SqlGuid(fieldOneValue);
							SqlGuid sqlTwoValue = new SqlGuid(fieldTwoValue);
							returnValue = sqlOneValue.CompareTo(sqlTwoValue);

							break;
						}
						case DataType.DT_I1:
						{
							// Always converts with Convert.ToSByte, which also parses strings and
							// throws OverflowException for numbers outside -128 to 127.
							returnValue = Convert.ToSByte(fieldOne).CompareTo(Convert.ToSByte(fieldTwo));
							break;
						}
						case DataType.DT_UI1:
						{
							byte fieldOneValue;
							if (fieldOneType == typeof(byte))
							{
								fieldOneValue = (byte)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToByte(fieldOne);
							}
							byte fieldTwoValue;
							if (fieldTwoType == typeof(byte))
							{
								fieldTwoValue = (byte)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToByte(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_I2:
						{
							Int16 fieldOneValue;
							if (fieldOneType == typeof(Int16))
							{
								fieldOneValue = (Int16)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToInt16(fieldOne);
							}
							Int16 fieldTwoValue;
							if (fieldTwoType == typeof(Int16))
							{
								fieldTwoValue = (Int16)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToInt16(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_I4:
						{
							int fieldOneValue;
							if (fieldOneType == typeof(int))
							{
								fieldOneValue = (int)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToInt32(fieldOne);
							}
							int fieldTwoValue;
							if (fieldTwoType == typeof(int))
							{
								fieldTwoValue = (int)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToInt32(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_I8:
						{
							long fieldOneValue;
							if (fieldOneType == typeof(long))
							{
								fieldOneValue = (long)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToInt64(fieldOne);
							}
							long fieldTwoValue;
							if (fieldTwoType == typeof(long))
							{
								fieldTwoValue = (long)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToInt64(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_R4:
						{
							float fieldOneValue;
							if (fieldOneType == typeof(float))
							{
								fieldOneValue = (float)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToSingle(fieldOne);
							}
							float fieldTwoValue;
							if (fieldTwoType == typeof(float))
							{
								fieldTwoValue = (float)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToSingle(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_R8:
						{
							double fieldOneValue;
							if (fieldOneType == typeof(double))
							{
								fieldOneValue = (double)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToDouble(fieldOne);
							}
							double fieldTwoValue;
							if (fieldTwoType == typeof(double))
							{
								fieldTwoValue = (double)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToDouble(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_UI2:
						{
							UInt16 fieldOneValue;
							if (fieldOneType == typeof(UInt16))
							{
								fieldOneValue = (UInt16)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToUInt16(fieldOne);
							}
							UInt16 fieldTwoValue;
							if (fieldTwoType == typeof(UInt16))
							{
								fieldTwoValue = (UInt16)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToUInt16(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_UI4:
						{
							uint fieldOneValue;
							if (fieldOneType == typeof(uint))
							{
								fieldOneValue = (uint)fieldOne;
							}
							else
							{
								fieldOneValue = Convert.ToUInt32(fieldOne);
							}
							uint fieldTwoValue;
							if (fieldTwoType == typeof(uint))
							{
								fieldTwoValue = (uint)fieldTwo;
							}
							else
							{
								fieldTwoValue = Convert.ToUInt32(fieldTwo);
							}
							returnValue = fieldOneValue.CompareTo(fieldTwoValue);
							break;
						}
						case DataType.DT_STR:
						case DataType.DT_WSTR:
						{
							// Both values must be strings. Trim removes leading and trailing white
							// space before comparing, and String.Compare uses the given culture
							// with or without case.
							string fieldOneValue = (string)fieldOne;
							string fieldTwoValue = (string)fieldTwo;
							if (ignoreLeadingAndTrailingSpaces)
							{
								fieldOneValue = fieldOneValue.Trim();
								fieldTwoValue = fieldTwoValue.Trim();
							}
							returnValue = String.Compare(fieldOneValue, fieldTwoValue, ignoreCase, culture);
							break;
						}
						case DataType.DT_IMAGE:
						case DataType.DT_BYTES:
						case DataType.DT_NTEXT:
						case DataType.DT_TEXT:
						{
							// Byte-array types, including the text stream types, compare by length
							// first, so a shorter array is always smaller whatever its contents;
							// equal lengths compare byte by byte as unsigned values. Example: {9}
							// against {1, 0} is -1, and {1, 2} against {1, 3} is -1.
							byte[] fieldOneArray = (byte[])fieldOne;
							byte[] fieldTwoArray = (byte[])fieldTwo;
							if (fieldOneArray.Length != fieldTwoArray.Length)
							{
								returnValue = fieldOneArray.Length.CompareTo(fieldTwoArray.Length);
							}
							else
							{
								int innerReturnValue = 0;
								for (int i = 0; i < fieldOneArray.Length; i++)
								{
									innerReturnValue = fieldOneArray[i].CompareTo(fieldTwoArray[i]);
									if (innerReturnValue != 0)
									{
										break;
									}
								}
								returnValue = innerReturnValue;
							}
							break;
						}
						default:
						{
							// Types without a case, such as DT_DBTIMESTAMPOFFSET and DT_EMPTY,
							// throw ArgumentException, which the catch below rethrows like any
							// conversion failure.
							throw new ArgumentException("Unsupported Data Type for comparison: " + type.ToString());
						}
					}

					return returnValue;
				} 
				catch (Exception exc) 
				{
					// It would be nice if this type of exception could be logged somehow...

                    if (Debugger.IsAttached)
                    {
                        // Stops an attached debugger before rethrowing; the exception still
                        // reaches the caller.
                        Debugger.Break();
                    }
                    
                    throw exc;
				}
			}
		}
		#endregion

		#region ConnectionPool
		/// <summary>
		/// Hands out a fixed set of connections, one per slot, to concurrent callers. AcquirePool
		/// fills the slots from a creator delegate, UseAConnection claims a free slot and wraps it
		/// in a PooledConnection whose Dispose frees it, and ReleasePool closes the connections
		/// that are open. The in-use flags and the connection array are shared state guarded by one
		/// lock.
		/// </summary>
		public class ConnectionPool
		{
			/// <summary>
			/// Builds one connection for the transaction object passed to AcquirePool; the pool
			/// only hands that object on.
			/// </summary>
			public delegate IDbConnection IDbConnectionCreator(object transaction);

			private IDbConnectionCreator _creator;
			/// <summary>
			/// Set by AcquirePool and cleared by ReleasePool; ReleasePool does nothing while it is
			/// false.
			/// </summary>
			private bool _acquired;
			private IDbConnection[] _connections;
			/// <summary>
			/// Parallel to _connections: true while a caller holds that slot.
			/// </summary>
			private bool[] _connectionsInUse;

			/// <summary>
			/// Size fixes the number of slots for the pool's lifetime. No connections exist until
			/// AcquirePool runs, so a slot claimed before then hands out a null connection.
			/// </summary>
			public ConnectionPool(int size, IDbConnectionCreator connectionCreator)
			{
				_creator = connectionCreator;
				_connections = new IDbConnection[size];
				_connectionsInUse = new bool[size];

				_acquired = false;
				for (int i = 0; i < size; i++)
				{
					_connections[i] = null;
					_connectionsInUse[i] = false;
				}
			}

			public bool HasPoolBeenAcquired
			{
				get
				{
					return _acquired;
				}
			}

			/// <summary>
			/// Creates a connection for every slot under the lock, replacing whatever the array
			/// held.
			/// </summary>
			public void AcquirePool(object transaction)
			{
				lock (_lock)
				{
					_acquired = true;
					for (int i = 0; i < _connections.Length; i++)
					{
						_connections[i] = _creator(transaction);
					}
				}
			}

			/// <summary>
			/// Closes and clears only connections in the Open state; any others stay in their
			/// slots. In-use flags are not reset, so slots still held by callers stay claimed until
			/// their PooledConnection is disposed.
			/// </summary>
			public void ReleasePool()
			{
				lock (_lock)
				{
					if (_acquired)
					{
						for (int i = 0; i < _connections.Length; i++)
						{
							if (_connections[i] != null && _connections[i].State == ConnectionState.Open)
							{
								_connections[i].Close();
								_connections[i] = null;
							}
						}
						_acquired = false;
					}
				}
			}

			/// <summary>
			/// Looks under the lock for the first free slot, marks it in use and returns it. When
			/// every slot is taken it sleeps 50 ms outside the lock and tries again, with no
			/// timeout. A pool of size zero has no slot, so this loop never ends.
			/// </summary>
			public PooledConnection UseAConnection()
			{
				PooledConnection pooledConnection = null;
				while (pooledConnection == null)
				{
					lock (_lock)
					{
						for (int i = 0; i < _connectionsInUse.Length; i++)
						{
							if (_connectionsInUse[i] == false)
							{
								pooledConnection = new PooledConnection(i, this, _connections[i]);
								_connectionsInUse[i] = true;
								break;
							}
						}
					}
					if (pooledConnection == null)
					{
						// Sleeping outside the lock lets StopUsingAConnection take the lock and
						// free a slot in the meantime.
						System.Threading.Thread.Sleep(50);
					}
				}

				return pooledConnection;
			}

			/// <summary>
			/// Clears the slot's in-use flag; the connection itself stays open for the next caller.
			/// </summary>
			public void StopUsingAConnection(int connectionNumber)
			{
				lock (_lock)
				{
					_connectionsInUse[connectionNumber] = false;
				}
			}

			/// <summary>
			/// Handle for one claimed slot, meant for a using block so that Dispose returns the
			/// slot. It holds the connection reference captured when the slot was claimed.
			/// </summary>
			public class PooledConnection : IDisposable
			{
				private int _myConnectionNumber;
				private ConnectionPool _parentPool;
				private IDbConnection _connection;

				public PooledConnection(int connectionNumber, ConnectionPool parentPool, IDbConnection connection)
				{
					_myConnectionNumber = connectionNumber;
					_parentPool = parentPool;
					_connection = connection;
				}

				public IDbConnection Connection
				{
					get
					{
						return _connection;
					}
				}

				#region IDisposable Members

				/// <summary>
				/// Only frees the slot; the connection is not closed.
				/// </summary>
				public void Dispose()
				{
					_parentPool.StopUsingAConnection(_myConnectionNumber);
				}

				#endregion
			}

			/// <summary>
			/// The single lock shared by every method that reads or writes the slot arrays; field
			/// initializers run before the constructor body, so it exists before any method can use
			/// it.
			/// </summary>
			private readonly object _lock = new object();
		}
		#endregion

		#region Variables
		/// <summary>
		/// Reads and writes package variables through a variable dispenser, reporting problems
		/// through ref flag and message arguments instead of exceptions. Each call locks one
		/// variable, uses it and unlocks it before returning.
		/// </summary>
		public class Variables
		{
			/// <summary>
			/// Returns the variable's string value, or null when it is missing, cannot be locked,
			/// is not a String or matched more than one variable; in each of those cases
			/// loadErrorOccurred is set to true and loadErrorMessage says why. The flag is never
			/// reset to false here.
			/// </summary>
			public static string ReadVariableAsString(IDTSVariableDispenser100 variableDispenser, string variableName, ref bool loadErrorOccurred, ref string loadErrorMessage)
			{
				string variableValue = null;

				if (!variableDispenser.Contains(variableName)) {
					loadErrorOccurred = true;
					loadErrorMessage = "'" + variableName + "' - variable not found in package.";
				} else {
					IDTSVariables100 vars = null;
					try {
						variableDispenser.LockOneForRead(variableName, ref vars);
					} catch {
						loadErrorOccurred = true;
						loadErrorMessage = "Unable to lock variable '" + variableName + "' for reading.";
					}
					if (vars != null) {
						// The variable's type code comes from DtsConvert.TypeCodeFromVarType
						// applied to its DataType; only TypeCode.String is accepted.
						if ((TypeCode)DtsConvert.TypeCodeFromVarType((ushort)vars[0].DataType) != TypeCode.String) {
							loadErrorOccurred = true;
							loadErrorMessage = "The variable " + variableName + " is not a String.";
						} else {
							if (vars.Count == 1) {
								variableValue = (string)(vars[0].Value);
							} else {
								loadErrorOccurred = true;
								loadErrorMessage = "Multiple variables matched '" + variableName + "' - unable to read.";
							}
						}
					}
					// Unlocks whenever the lock succeeded, including after a type or count error,
					// so the variable is not left locked.
					if (vars != null) {
						vars.Unlock();
					}
				}
				return variableValue;
			}

			/// <summary>
			/// Assigns the value as given, with no type check, when the variable exists and can be
			/// locked for writing. The error flag and message are set when the variable is missing,
			/// cannot be locked or matched more than one variable.
			/// </summary>
			public static void WriteVariable(IDTSVariableDispenser100 variableDispenser, string variableName, object variableValue, ref bool writeErrorOccurred, ref string writeErrorMessage)
			{
				if (variableDispenser.Contains(variableName))
				{
					IDTSVariables100 vars = null;
					try
					{
						variableDispenser.LockOneForWrite(variableName, ref vars);
					}
					catch
					{
						writeErrorOccurred = true;
						writeErrorMessage = "Unable to lock variable '" + variableName + "' for writing.";
					}
					if (vars != null)
					{
						if (vars.Count == 1)
						{
							vars[0].Value = variableValue;
						}
						else
						{
							writeErrorOccurred = true;
							writeErrorMessage = "Multiple variables matched '" + variableName + "' - unable to write.";
						}
					}
					if (vars != null)
					{
						vars.Unlock();
					}
				}
				else
				{
					writeErrorOccurred = true;
					writeErrorMessage = "Variable '" + variableName + "' does not exist.";
				}
			}
		}
		#endregion

		#region VariableListConverter
		/// <summary>
		/// Supplies the drop-down list for a string property in a property grid: the names of the
		/// task's non-system variables. The edited object must expose a public PipelineTask
		/// property of type TaskHost, which is found by reflection.
		/// </summary>
		public class VariableListConverter : StringConverter 
		{
			public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				// Without a context or an instance, a single placeholder string is returned so the
				// grid still shows something.
				if (context == null)
				{
					return new TypeConverter.StandardValuesCollection(new string[] { "null context" });
				}
				if (context.Instance == null)
				{
					return new TypeConverter.StandardValuesCollection(new string[] { "null context instance" });
				}

				Type type = context.Instance.GetType();
				type.GetProperties();
				// GetProperty with a TaskHost return type yields null when the property is missing
				// or has another type, which leads to the placeholder below.
				PropertyInfo pInfo = type.GetProperty("PipelineTask", typeof(TaskHost));
				if (pInfo == null)
				{
					return new TypeConverter.StandardValuesCollection(new string[] { "null task host prop" });
				}
				TaskHost taskHost = pInfo.GetValue(context.Instance, null) as TaskHost;
				List<string> list = new List<string>();
				// The empty string is offered first so the user can choose no variable; after
				// sorting it stays first because it sorts before any other string.
				list.Add("");
				foreach (Variable variable in taskHost.Variables)
				{
					if (!variable.SystemVariable)
					{
						// QualifiedName includes the namespace, as in User::Name, so variables
						// with the same name in different namespaces stay distinct.
						list.Add(variable.QualifiedName);
					}
				}
				list.Sort();
				return new TypeConverter.StandardValuesCollection(list);
			}

			/// <summary>
			/// Returning true marks the list as complete, which limits the property to the listed
			/// names.
			/// </summary>
			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return true;
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}
		}
		#endregion

		#region Messaging
		/// <summary>
		/// Posts error, warning and information events for a component, using its name as the
		/// subcomponent and zero or empty values for the error code, help file and help context.
		/// </summary>
		public class Messaging
		{
			/// <summary>
			/// Static and process-wide, keyed by message text: holds the last fireAgain answer
			/// given for each information message. Hashtable.Synchronized serializes single reads
			/// and writes across threads.
			/// </summary>
			static Hashtable _warningsFireAgain = Hashtable.Synchronized(new Hashtable());

			public static void PostError(IDTSComponentMetaData100 componentMetaData, string message)
			{
				bool fail;
				// The fail value returned by the host is ignored.
				componentMetaData.FireError(0, componentMetaData.Name, message, "", 0, out fail);
			}

			public static void PostWarning(IDTSComponentMetaData100 componentMetaData, string message)
			{
				componentMetaData.FireWarning(0, componentMetaData.Name, message, "", 0);
			}

			public static void PostInformation(IDTSComponentMetaData100 componentMetaData, string message)
			{
				// A message is posted the first time and again only while the host keeps answering
				// fireAgain as true. Once it answers false, that exact text is no longer posted by
				// any component in the process.
				if (_warningsFireAgain[message] == null || (bool)_warningsFireAgain[message])
				{
					bool fireAgain = true;
					componentMetaData.FireInformation(0, componentMetaData.Name, message, "", 0, ref fireAgain);
					_warningsFireAgain[message] = fireAgain;
				}
			}
		}
		#endregion

		#region Hashing
		/// <summary>
		/// Hashes a byte array to 32 bits with one of three algorithms chosen for the whole
		/// process. Each returns 0 for an empty array, and all the arithmetic wraps modulo 2 to the
		/// 32nd because C# integer arithmetic is unchecked by default.
		/// </summary>
		public class Hashing
		{
			public enum HashAlgorithm
			{ 
				Jenkins_One_At_A_Time,
				Paul_Hsieh_SuperFastHash,
				Austin_Appleby_Murmur2Hash
			}

			/// <summary>
			/// Static, so every caller in the process shares one choice; until SetHashingAlgorithm
			/// runs it holds the enum's zero value, the one-at-a-time algorithm.
			/// </summary>
			private static SSISUtility.Hashing.HashAlgorithm _hashAlgorithm;

			public static void SetHashingAlgorithm(SSISUtility.Hashing.HashAlgorithm algorithm)
			{
				SSISUtility.Hashing._hashAlgorithm = algorithm;
			}

			/// <summary>
			/// An algorithm value outside the enum matches no case and yields 0.
			/// </summary>
			public static uint Hash(byte[] dataToHash)
			{
				uint returnValue = 0;
				switch (SSISUtility.Hashing._hashAlgorithm)
				{
					case Hashing.HashAlgorithm.Jenkins_One_At_A_Time:
						returnValue = SSISUtility.Hashing.JenkinsOneAtATime(dataToHash);
						break;
					case Hashing.HashAlgorithm.Paul_Hsieh_SuperFastHash:
						returnValue = SSISUtility.Hashing.SuperFast(dataToHash);
						break;
					case Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash:
						returnValue = SSISUtility.Hashing.Murmur2(dataToHash);
						break;
				}
				return returnValue;
			}

			/// <summary>
			/// Link to information about the given hash algorithm.
			/// </summary>
			public static string HashFunctionInformationLink(SSISUtility.Hashing.HashAlgorithm algorithm)
			{
				// Returns a fixed string per algorithm and an empty string for any other value.
				switch (algorithm)
				{
					case SSISUtility.Hashing.HashAlgorithm.Jenkins_One_At_A_Time:
						return "http://reference-one.example/";
					case SSISUtility.Hashing.HashAlgorithm.Paul_Hsieh_SuperFastHash:
						return "http://reference-two.example/";
					case SSISUtility.Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash:
						return "http://reference-three.example/";
					default:
						return "";
				}
			}

			/// <summary>
			/// One-at-a-time hash.
			/// </summary>
			private static uint JenkinsOneAtATime(byte[] dataToHash)
			{
				// Each byte is added, then mixed by a shift-add and a shift-xor; after the loop
				// three more steps spread the bits. Example: the single byte {1} gives 1041 after
				// the loop and 307143837 at the end.
				uint hash = 0;
				for (int i = 0; i < dataToHash.Length; i++)
				{
					hash += dataToHash[i];
					hash += (hash << 10);
					hash ^= (hash >> 6);
				}
				hash += (hash << 3);
				hash ^= (hash >> 11);
				hash += (hash << 15);
				return hash;
			}

			/// <summary>
			/// SuperFastHash.
			/// </summary>
			private static uint SuperFast(byte[] dataToHash)
			{
				// Empty input returns 0 before the length is used as the seed.
				int count = dataToHash.Length;
				if (count == 0)
				{
					return 0;
				}
				// The length seeds the hash, and the input is consumed as four-byte blocks plus a
				// tail of 0 to 3 bytes. Example: 7 bytes give one block and a 3-byte tail.
				uint hash = (uint)count;
				int remainingBytes = count & 3; // mod 4
				int numberOfLoops = count >> 2; // div 4
				int index = 0;
				uint tmp;

				while (numberOfLoops > 0)
				{
					// Each block is read as two little-endian 16-bit values: the first is added to
					// the hash, the second is shifted left by 11 and xored with the hash, then the
					// halves are combined and mixed. C# evaluates operands left to right, so the
					// low byte is read first and the index advances by four per block.
					hash += (ushort)(dataToHash[index++] | (dataToHash[index++] << 8));
					      tmp =       (uint)(dataToHash[index++] | (dataToHash[index++] << 8)) << 11  ^ hash;
					hash = (hash << 16) ^ tmp;
					hash += hash >> 11;
					numberOfLoops--;
				}
				// The tail is folded in as one 16-bit value plus an optional last byte, each case
				// with its own shift pattern.
				switch (remainingBytes)
				{
					case 3:
						hash += (ushort)(dataToHash[index++] | (dataToHash[index++] << 8));
						hash ^= hash << 16;
						hash ^= (uint)(dataToHash[index] << 18);
						hash += hash >> 11;
						break;
					case 2:
						hash += (ushort)(dataToHash[index++] | (dataToHash[index] << 8));
						hash ^= hash << 11;
						hash += hash >> 17;
						break;
					case 1:
						hash += dataToHash[index];
						hash ^= hash << 10;
						hash += hash >> 1;
						break;
					default:
						// do nothing
						break;
				}
				// Final avalanche steps so that the last bytes affect all 32 bits.
				hash ^= hash << 3;
				hash += hash >> 5;
				hash ^= hash << 4;
				hash += hash >> 17;
				hash ^= hash << 25;
				hash += hash >> 6;
				return hash;
			}

			/// <summary>
			/// MurmurHash2 with a fixed seed.
			/// </summary>
			private static uint Murmur2(byte[] dataToHash)
			{
				// Uses a fixed seed, so the same input always gives the same hash across runs and
				// processes.
				return Murmur2(dataToHash, 0xC58F1A7B);
			}

			/// <summary>
			/// MurmurHash2 with an explicit seed.
			/// </summary>
			private const uint m = 0x5bd1e995;
			private const int r = 24;
			/// <summary>
			/// Starts from the seed xor the length, mixes each little-endian four-byte word using
			/// the multiplier m and shift r, folds in the 1 to 3 tail bytes, then applies a final
			/// mix. Example: 6 bytes give one word and a 2-byte tail.
			/// </summary>
			private static uint Murmur2(byte[] dataToHash, uint seed)
			{
				int len = dataToHash.Length;
				// Empty input returns 0 without applying the seed.
				if (len == 0)
				{
					return 0;
				}

				// Initialize the hash to a 'random' value
				uint h = (uint)seed ^ (uint)len;

				// Mix 4 bytes at a time into the hash
				int currentStart = 0;
				while (len >= 4)
				{
					// Builds each word with the first byte lowest: bytes b0 to b3 give b0 | b1 <<
					// 8 | b2 << 16 | b3 << 24, since r is 24.
					uint k = (uint)(dataToHash[currentStart++] | dataToHash[currentStart++] << 8 | dataToHash[currentStart++] << 16) | (uint)dataToHash[currentStart++] << r;

					k *= m;
					k = k ^ (k >> r);
					k *= m;

					h *= m;
					h = h ^ k;

					len -= 4;
				}

				// Handle the last few bytes of the input array
				switch (len)
				{
					// The tail cases take the remaining bytes low byte first, xor them into the
					// hash and multiply once.
					case 3:
						h ^= (ushort)(dataToHash[currentStart++] | dataToHash[currentStart++] << 8);
						h ^= (uint)dataToHash[currentStart] << 16;
						h *= m;
						break;
					case 2:
						h ^= (ushort)(dataToHash[currentStart++] | dataToHash[currentStart] << 8);
						h *= m;
						break;
					case 1:
						h ^= dataToHash[currentStart];
						h *= m;
						break;
					default:
						break;
				};

				// Do a few final mixes of the hash to ensure the last few
				// bytes are well-incorporated.
				h ^= h >> 13;
				h *= m;
				h ^= h >> 15;
				return h;
			}
		}
		#endregion

		#region ByteArray
		/// <summary>
		/// Converts numbers to their BinaryWriter byte form and grows byte arrays by appending.
		/// BinaryWriter writes little-endian, giving 1 byte for sbyte, 2 for 16-bit values, 4 for
		/// int and uint, 8 for double and 64-bit values, and 16 for decimal.
		/// </summary>
		public class ByteArray
		{
			/// <summary>
			/// Example: an sbyte of -1 gives {255}.
			/// </summary>
			public static byte[] ToArray(sbyte value)
			{
				using (MemoryStream m = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(m))
					{
						writer.Write(value);

						// MemoryStream.ToArray copies the written bytes into a new array sized to
						// exactly what was written.
						byte[] returnValue = m.ToArray();

						m.Close();
						m.Dispose();

						return returnValue;
					}
				}
			}

			public static byte[] ToArray(Int16 value)
			{
				using (MemoryStream m = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(m))
					{
						writer.Write(value);

						byte[] returnValue = m.ToArray();

						m.Close();
						m.Dispose();

						return returnValue;
					}
				}
			}

			public static byte[] ToArray(UInt16 value)
			{
				using (MemoryStream m = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(m))
					{
						writer.Write(value);

						byte[] returnValue = m.ToArray();

						m.Close();
						m.Dispose();

						return returnValue;
					}
				}
			}

			/// <summary>
			/// Example: the int 1 gives {1, 0, 0, 0}.
			/// </summary>
			public static byte[] ToArray(int value)
			{
				using (MemoryStream m = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(m))
					{
						writer.Write(value);

						byte[] returnValue = m.ToArray();

						m.Close();
						m.Dispose();

						return returnValue;
					}
				}
			}

			public static byte[] ToArray(uint value)
			{
				using (MemoryStream m = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(m))
					{
						writer.Write(value);

						byte[] returnValue = m.ToArray();

						m.Close();
						m.Dispose();

						return returnValue;
					}
				}
			}

			public static byte[] ToArray(double value)
			{
				using (MemoryStream m = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(m))
					{
						writer.Write(value);

						byte[] returnValue = m.ToArray();

						m.Close();
						m.Dispose();

						return returnValue;
					}
				}
			}

			public static byte[] ToArray(Int64 value)
			{
				using (MemoryStream m = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(m))
					{
						writer.Write(value);

						byte[] returnValue = m.ToArray();

						m.Close();
						m.Dispose();

						return returnValue;
					}
				}
			}

			public static byte[] ToArray(UInt64 value)
			{
				using (MemoryStream m = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(m))
					{
						writer.Write(value);

						byte[] returnValue = m.ToArray();

						m.Close();
						m.Dispose();

						return returnValue;
					}
				}
			}

			public static byte[] ToArray(decimal value)
			{
				using (MemoryStream m = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(m))
					{
						writer.Write(value);

						byte[] returnValue = m.ToArray();

						m.Close();
						m.Dispose();

						return returnValue;
					}
				}
			}

			/// <summary>
			/// Array.Resize allocates a new array and copies into it, so the ref parameter is
			/// rebound and any other reference to the old array keeps the old contents. A null
			/// array throws when its Length is read.
			/// </summary>
			public static void Append(ref byte[] array, byte value)
			{
				Array.Resize<byte>(ref array, array.Length + 1);
				array[array.Length - 1] = value;
			}

			/// <summary>
			/// Grows the array by value.Length and copies value into the new tail. Example: {1, 2}
			/// with {3, 4} becomes {1, 2, 3, 4}.
			/// </summary>
			public static void Append(ref byte[] array, byte[] value)
			{
				Array.Resize<byte>(ref array, array.Length + value.Length);
				Array.Copy(value, 0, array, array.Length - value.Length, value.Length);
			}

			public static void Append(ref byte[] array, sbyte value)
			{
				// The typed overloads turn the number into bytes with ToArray and append them;
				// appending the int 1 to {1, 2} gives {1, 2, 1, 0, 0, 0}.
				SSISUtility.ByteArray.Append(ref array, SSISUtility.ByteArray.ToArray(value));
			}

			public static void Append(ref byte[] array, Int16 value)
			{
				SSISUtility.ByteArray.Append(ref array, SSISUtility.ByteArray.ToArray(value));
			}

			public static void Append(ref byte[] array, UInt16 value)
			{
				SSISUtility.ByteArray.Append(ref array, SSISUtility.ByteArray.ToArray(value));
			}

			public static void Append(ref byte[] array, int value)
			{
				SSISUtility.ByteArray.Append(ref array, SSISUtility.ByteArray.ToArray(value));
			}

			public static void Append(ref byte[] array, Int64 value)
			{
				SSISUtility.ByteArray.Append(ref array, SSISUtility.ByteArray.ToArray(value));
			}

			public static void Append(ref byte[] array, uint value)
			{
				SSISUtility.ByteArray.Append(ref array, SSISUtility.ByteArray.ToArray(value));
			}

			public static void Append(ref byte[] array, double value)
			{
				SSISUtility.ByteArray.Append(ref array, SSISUtility.ByteArray.ToArray(value));
			}

			public static void Append(ref byte[] array, decimal value)
			{
				SSISUtility.ByteArray.Append(ref array, SSISUtility.ByteArray.ToArray(value));
			}

			/// <summary>
			/// The given encoding decides the byte count: 'A' is one byte in UTF-8 and two bytes in
			/// UTF-16 (Encoding.Unicode).
			/// </summary>
			public static void Append(ref byte[] array, char value, Encoding Encoding)
			{
				SSISUtility.ByteArray.Append(ref array, Encoding.GetBytes(new char[] { value }));
			}

			public static void Append(ref byte[] array, string value, Encoding Encoding)
			{
				// Appends the string's encoded bytes with no length prefix or terminator, unlike
				// BinaryWriter.Write for strings.
				SSISUtility.ByteArray.Append(ref array, Encoding.GetBytes(value));
			}
		}
		#endregion
	}
}
