namespace DalnoLin.SSIS {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;

	using Microsoft.SqlServer.Dts.Runtime;
	using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
	using DataType = Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType;
	using IDTSVariableDispenser100 = Microsoft.SqlServer.Dts.Runtime.Wrapper.IDTSVariableDispenser100;
	using IDTSVariables100 = Microsoft.SqlServer.Dts.Runtime.Wrapper.IDTSVariables100;

	/*
	* SSISUtility contains a set of useful functions and objects to assist you with
	* building custom Pipeline Components. 
	*
	* The two easiest ways to use this code is to either:
	*   1) Copy this file into your custom component's project
	*   2) Once compiled, copy SSISComponentUtilities.dll to your custom component's project
	*      and add a reference to it.
	* 
	* Then simply add 'using DalnoLin.SSIS;' to the top of your 
	* source files.
	*/ 
	public class SSISUtility {

		public static string GetSSISErrorMessage(
			IDTSComponentMetaData100 md, Exception Err) {
			try {
				// A non-COM exception leaves cExc null. The NullReferenceException that follows,
				// like any failure of GetErrorDescription, is caught and Err.Message is returned.
				COMException cExc = Err as COMException;
				string pipelineErrorMessage = md.GetErrorDescription(cExc.ErrorCode);
				return pipelineErrorMessage;
			} catch {
				return Err.Message;
			}
		}

		public static string GetSSISErrorMessage(
			IDTSComponentMetaData100 md, string errMsg) {
			string convertThis;
			// Only the first "0x" is used, so when the text holds several codes the first one
			// wins.
			int pFrom = errMsg.IndexOf("0x");
			//  0x80040210 - "The value violated the integrity constraints for the column.". 0x80040E14 - "Non client specific error".
			//  0xC0202009 - "One or more component failed validation." 0xC0202065 - "Run-time errors occurred while the component was being validated"."
			try {
				// This guards only the first character after "0x". Fewer than eight characters
				// make Substring throw, which lands in the catch and returns errMsg unchanged.
				if (pFrom < 0 || errMsg.Length <= pFrom + 2) {
					//  errMsg doesn't contain a HRESULT. eg: 0x80131904 is a 32-bit value 
					return errMsg;
				} else {
					// Exactly eight characters are taken and parsed as base 16 into an Int32.
					// Values above 0x7FFFFFFF come out negative, as HRESULTs are held: "C0202009"
					// becomes -1071636471. Non-hex characters throw FormatException, and errMsg is
					// returned.
					convertThis = errMsg.Substring(pFrom + 2, 8);
				}
				//  Converting Hex to Int32.
				Int32 errCode = System.Convert.ToInt32(convertThis, 16);
				return md.GetErrorDescription(errCode);
			} catch {
				return errMsg;
			}
		}

		/// <summary>
		/// This counts set bits in the process affinity mask, i.e. the logical processors this
		/// process may run on. Mask 0x0f gives "1111", which is 4. A mask with the top bit set
		/// prints as 64 two's-complement digits, still one per bit.
		/// </summary>
		public static int GetNumberOfProcessorCores() {
			long cpus = System.Diagnostics.Process.GetCurrentProcess().
				ProcessorAffinity.ToInt64();		//	 get the process affinity mask
			int cores = System.Convert.ToString(cpus, 2).Replace("0", "").Length; //	 one bit set per core
			return System.Math.Max(1, cores);	//	 if failed, return 1 as a failover
											//	 {cpus, 2} = {0x0f, 2} for a quad core
		}

		/// <summary>
		/// The name match is exact and case-sensitive. The first match wins, and null comes back
		/// when nothing matches.
		/// </summary>
		public static IDTSOutputColumn100 FindColumnByName(
			IDTSOutput100 output, string columnName) {
			IDTSOutputColumn100 outputColumn = null;
			foreach( IDTSOutputColumn100 col in output.OutputColumnCollection ) {
				if( col.Name == columnName ) {
					outputColumn = col;
					break;
				}
			}
			return outputColumn;
		}

/*==============================================================================
DTSCustomProperty100 manipulation code.

	This code helps you use DTSCustomProperties in your Pipeline Components 
	easily. You can save and load basic data types (int,string,bool,etc),
	as well as some more exotic types - including even more complex Types
	such as Hashtables, Collections, Class Instances, Structs, etc - because
	of the serialization behavior of the underlying technology.

	ie: (from DalnoLin.SSIS.SSISUtility.CustomProperty):
		AlgorithmChoice  
			= CustomProperty.Load(cmp, "Hash Algorithm", 
				Hashing.HashAlgorithm.Jenkins_One_At_A_Time, ref loadErrorOccured);

==============================================================================*/
		public class CustomProperty {
			public enum CPEx { AllowExpressions, DenyExpressions }

			public CustomProperty() {}

			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, string defaultValue, 
				string description, CustomProperty.CPEx allowExpressions ) {
				Create(componentMetaData, propertyName, defaultValue, 
					description, allowExpressions, null);
			}

			/// <summary>
			/// This is create-or-update. For an existing property the stored value is kept and
			/// defaultValue is ignored, while the expression type and description are rewritten on
			/// every call. A null typeConverterClass leaves any converter already set in place.
			/// </summary>
			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, string defaultValue, 
				string description, CustomProperty.CPEx allowExpressions,
				Type typeConverterClass ) {
		
				IDTSCustomProperty100 newProperty = null;

				try {
					//  create only if it doesn't exist
					foreach( IDTSCustomProperty100 p in componentMetaData.CustomPropertyCollection ) {
						if( p.Name == propertyName ) {
							newProperty = p;
							break;
						} 
					}
								//  create new property
					if( newProperty == null ) {
						newProperty = componentMetaData.CustomPropertyCollection.New();

						newProperty.Name = propertyName;
						newProperty.Value = defaultValue;
					} 
					//  set expression type
					if( allowExpressions == CPEx.AllowExpressions ) {
						newProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
					} else {
						newProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NONE;
					}
					//  alter description
					newProperty.Description = description;

					if( typeConverterClass != null ) {
						// The converter is stored by assembly-qualified name as text, so renaming
						// or moving the converter type changes what the stored name points to.
						newProperty.TypeConverter = typeConverterClass.AssemblyQualifiedName;
					}
				} catch {
					// Failures are swallowed here. Outside a debugger the caller gets no sign that
					// the property was not created or updated.
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, long defaultValue, 
				string description,  CustomProperty.CPEx allowExpressions ) {
				Create(componentMetaData, propertyName, defaultValue, 
					description, allowExpressions, null);
			}
		
			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, long defaultValue, 
				string description,  CustomProperty.CPEx allowExpressions, 
				Type typeConverterClass ) {
		
				IDTSCustomProperty100 newProperty = null;

				try {
					//  create only if it doesn't exist
					foreach( IDTSCustomProperty100 p in componentMetaData.CustomPropertyCollection ) {
						if( p.Name == propertyName ) {
							newProperty = p;
							break;
						} 
					}
					//  create new property
					if( newProperty == null ) {
						newProperty = componentMetaData.CustomPropertyCollection.New();

						newProperty.Name = propertyName;
						newProperty.Value = defaultValue;
					} 
					//  set expression type
					if( allowExpressions == CPEx.AllowExpressions ) {
						newProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
					} else {
						newProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NONE;
					}
					//  alter description
					newProperty.Description = description;

					if( typeConverterClass != null ) {
						newProperty.TypeConverter = typeConverterClass.AssemblyQualifiedName;
					}
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// This overload takes no type converter. Otherwise it follows the same
			/// create-or-update rules as the string version.
			/// </summary>
			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, bool defaultValue, 
				string description,  CustomProperty.CPEx allowExpressions ) {

				IDTSCustomProperty100 newProperty = null;

				try {
					//  create only if it doesn't exist
					foreach( IDTSCustomProperty100 p in componentMetaData.CustomPropertyCollection ) {
						if( p.Name == propertyName ) {
							newProperty = p;
							break;
						} 
					}
					//  create new property
					if( newProperty == null ) {
						newProperty = componentMetaData.CustomPropertyCollection.New();

						newProperty.Name = propertyName;
						newProperty.Value = defaultValue;
					} 
					//  set expression type
					if( allowExpressions == CPEx.AllowExpressions ) {
						newProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
					} else {
						newProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NONE;
					}
					//  alter description
					newProperty.Description = description;
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}
		
			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, int defaultValue, 
				string description,  CustomProperty.CPEx allowExpressions ) {
				try {
					// The int is widened so it is stored like the long overload. Either the int or
					// the long Load can read it back.
					CustomProperty.Create(componentMetaData, propertyName, 
						Convert.ToInt64(defaultValue), description, allowExpressions);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, decimal defaultValue, 
				string description,  CustomProperty.CPEx allowExpressions ) {
				try {
					// The decimal is stored as text in the current culture's format, and
					// Load(decimal) parses with the current culture. A value written as "1.5"
					// reads back correctly only under a culture with the same decimal separator.
					CustomProperty.Create(componentMetaData, propertyName, 
						defaultValue.ToString(), description, allowExpressions);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, object defaultValue, 
				string description,  CustomProperty.CPEx allowExpressions ) {
				Create(componentMetaData, propertyName, defaultValue, 
					description, allowExpressions, null);
			}
		
			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
			string propertyName, object defaultValue,
			string description, CustomProperty.CPEx allowExpressions, 
			Type typeConverterClass ) {
		
				try {
					StringBuilder sbDefaultValue = new StringBuilder();
					// The serializer is built from the runtime type, so a null defaultValue throws
					// here and the property is not created. The type must be public with a public
					// parameterless constructor for XmlSerializer to accept it.
					XmlSerializer xml = new XmlSerializer(defaultValue.GetType());
					XmlWriter writer = XmlWriter.Create(sbDefaultValue);
					XmlSerializerNamespaces xn = new XmlSerializerNamespaces();
					// Registering the empty prefix stops the serializer from adding the xsi and
					// xsd namespace declarations to the root element.
					xn.Add("","");
					xml.Serialize(writer, defaultValue, xn);
					CustomProperty.Create(componentMetaData, propertyName, 
						sbDefaultValue.ToString(), description, allowExpressions, 
						typeConverterClass);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Create(
				IDTSComponentMetaData100 componentMetaData, 
				string propertyName, Size defaultValue,
				string description, CustomProperty.CPEx allowExpressions ) {
				try {
					// The value is stored as "Width,Height", so Size(640, 480) becomes "640,480".
					// Load(Size) splits on that comma.
					string combinedValue  
						= defaultValue.Width.ToString()+","+defaultValue.Height.ToString();
					CustomProperty.Create(componentMetaData, propertyName, combinedValue, 
						description, allowExpressions);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, DateTime defaultValue, 
				string description, CustomProperty.CPEx allowExpressions ) {
				try {
					// The cast to object is what selects the XML-serializing overload. Without it
					// the call would bind back to this DateTime overload and recurse without end.
					CustomProperty.Create(componentMetaData, propertyName, 
					(object)defaultValue, description, allowExpressions);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}
		
			public static void Create(
			IDTSComponentMetaData100 componentMetaData, 
				string propertyName, DateTime? defaultValue, 
				string description, CustomProperty.CPEx allowExpressions ) {
				try {
					// A null date is stored as an empty List<long>, and a date as a one-element
					// list holding its ToBinary form, which keeps the DateTime Kind.
					// Load(DateTime?) maps an empty list back to null.
					List<long> def = new List<long>();
					if( defaultValue != null ) {
						def.Add(((DateTime)defaultValue).ToBinary());
					}
					CustomProperty.Create(componentMetaData, propertyName, 
						def, description, allowExpressions);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}
			
			/// <summary>
			/// A boxed enum picks this overload over the object one, because ValueType is the more
			/// specific boxing target.
			/// </summary>
			public static void Create(
				IDTSComponentMetaData100 componentMetaData, 
				string propertyName, ValueType defaultValue,
				string description, CustomProperty.CPEx allowExpressions ) {
				CustomProperty.Create(componentMetaData, propertyName, 
					defaultValue, description, allowExpressions, null);
			}

			/// <summary>
			/// Creates a new custom property. 
			/// </summary>
			/// <param name="componentMetaData">A reference to the parent component</param>
			/// <param name="propertyName">Property name</param>
			/// <param name="defaultValue">The initial property value.</param>
			/// <param name="description">Description of the property</param>
			/// <param name="allowExpressions">The CPEx.AllowExpressions value enables 
			/// expressions on the custom property. </param>
			/// <param name="typeConverterClass">Converts the value of the property 
			/// to another Type.</param>
			/// <remarks>Custom properties are stored internally within SSIS as strings. 
			/// This works great for Types like strings, booleans, integers, etc, since 
			/// there's a direct mapping between serializing the type to strings and back. 
			/// It lets SSIS embed these properties directly into the XML for your package.dtsx, 
			/// while still retaining the full datatype from your program's perspective.</remarks>
			public static void Create(
				IDTSComponentMetaData100 componentMetaData, 
				string propertyName, ValueType defaultValue, 
				string description, CustomProperty.CPEx allowExpressions, 
				Type typeConverterClass ) {
				try {
					// No int overload takes a type converter, so the int produced here binds to
					// the long overload and an enum ends up stored as a long. Because the number
					// is stored, renumbering or reordering enum members changes what saved
					// packages load as.
					CustomProperty.Create(componentMetaData, propertyName, 
						Convert.ToInt32(defaultValue), description, allowExpressions, 
						typeConverterClass);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Load (reads) the specified property for the component. The property 
			/// must be a string.
			/// </summary>
			/// <param name="componentMetaData">IDTSComponentMetaData100 - 
			/// A reference to the parent component.</param>
			/// <param name="propertyName">String - Name of the custom property.</param>
			/// <param name="defaultValue">String - The default value for the custom 
			/// property.</param>
			/// <param name="loadErrorOccurred">bool - Returned to indicate that an 
			/// error occurred while loading and the Load function returned the default.</param>
			/// <returns>The value of the custom property read from the Component.</returns>
			/// <remarks>If an error occurs, the "loadErrorOccurred" will be set to true 
			/// and the "defaultValue" will be returned.</remarks>
			public static string Load(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				string defaultValue, ref bool loadErrorOccurred) {

				// Only a missing property is reported through loadErrorOccurred. That flag is set
				// to true but never reset, so one flag can collect the result of several loads.
				// Any other failure is rethrown, unlike in Create and Save. A null stored value
				// comes back as "" through Convert.ToString.
				IDTSCustomProperty100 property = null;

				try {
					//  search for item
					foreach( IDTSCustomProperty100 p in componentMetaData.CustomPropertyCollection ) {
						if( p.Name == propertyName ) {
							property = p;
							break;
						} 
					}
					//  if not found, return default
					if( property == null ) {
						loadErrorOccurred = true;
						return defaultValue;
					} 
					//  return stored value
					return Convert.ToString(property.Value);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Load (reads) the specified property for the component. The property must be an integer.
			/// </summary>
			/// <param name="componentMetaData">IDTSComponentMetaData100 - A reference to the parent 
			/// component.</param>
			/// <param name="propertyName">String - Name of the custom property.</param>
			/// <param name="defaultValue">Integer - The default value for the custom property.</param>
			/// <param name="loadErrorOccurred">bool - Returned to indicate that an error occurred while 
			/// loading and the Load function returned the default.</param>
			/// <returns>The value of the custom property read from the Component.</returns>
			/// <remarks>If an error occurs, the "loadErrorOccurred" will be set to true and the 
			/// "defaultValue" will be returned.</remarks>
			public static long Load(IDTSComponentMetaData100 componentMetaData, 
				string propertyName, long defaultValue, ref bool loadErrorOccurred) {
				
				// The stored value must convert with Convert.ToInt64. Non-numeric text throws
				// FormatException, which is rethrown below.
				IDTSCustomProperty100 property = null;

				try {
					//  search for item
					foreach( IDTSCustomProperty100 p in componentMetaData.CustomPropertyCollection ) {
						if( p.Name == propertyName ) {
							property = p;
							break;
						} 
					}
					//  if not found, return default
					if( property == null ) {
						loadErrorOccurred = true;
						return defaultValue;
					} 
					//  return stored value
					return Convert.ToInt64(property.Value);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Load (reads) the specified property for the component. The property must be a bool.
			/// </summary>
			/// <param name="componentMetaData">IDTSComponentMetaData100 - A reference to the parent 
			/// component.</param>
			/// <param name="propertyName">String - Name of the custom property.</param>
			/// <param name="defaultValue">bool - The default value for the custom property.</param>
			/// <param name="loadErrorOccurred">bool - Returned to indicate that an error occurred while 
			/// loading and the Load function returned the default.</param>
			/// <returns>The value of the custom property read from the Component.</returns>
			/// <remarks>If an error occurs, the "loadErrorOccurred" will be set to true and the 
			/// "defaultValue" will be returned.</remarks>
			public static bool Load(IDTSComponentMetaData100 componentMetaData, 
				string propertyName, bool defaultValue, ref bool loadErrorOccurred) {
				
				// Convert.ToBoolean accepts a stored bool or the text "True"/"False" in any case.
				// Other text throws FormatException.
				IDTSCustomProperty100 property = null;

				try {
					//  search for item
					foreach( IDTSCustomProperty100 p in componentMetaData.CustomPropertyCollection ) {
						if( p.Name == propertyName ) {
							property = p;
							break;
						} 
					}
					//  if not found, return default
					if( property == null ) {
						loadErrorOccurred = true;
						return defaultValue;
					} 
					//  return stored value
					return Convert.ToBoolean(property.Value);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Load (reads) the specified property for the component. The property must be an int.
			/// </summary>
			/// <param name="componentMetaData">IDTSComponentMetaData100 - 
			/// A reference to the parent component.</param>
			/// <param name="propertyName">String - Name of the custom property.</param>
			/// <param name="defaultValue">Integer - The default value for the custom 
			/// property.</param>
			/// <param name="loadErrorOccurred">bool - Returned to indicate that an error occurred 
			/// while loading and the Load function returned the default.</param>
			/// <returns>The value of the custom property read from the Component.</returns>
			/// <remarks>If an error occurs, the "loadErrorOccurred" will be set to true and the 
			/// "defaultValue" will be returned.</remarks>
			public static int Load(IDTSComponentMetaData100 componentMetaData, 
				string propertyName, int defaultValue, ref bool loadErrorOccurred) {
				try {
					// A stored value outside the int range throws OverflowException from
					// Convert.ToInt32.
					return Convert.ToInt32(CustomProperty.Load(componentMetaData, propertyName, 
						Convert.ToInt64(defaultValue), ref loadErrorOccurred));
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Load (reads) the specified property for the component. The property must be a decimal.
			/// </summary>
			/// <param name="componentMetaData">IDTSComponentMetaData100 - A reference to the parent 
			/// component.</param>
			/// <param name="propertyName">String - Name of the custom property.</param>
			/// <param name="defaultValue">Decimal - The default value for the custom property.</param>
			/// <param name="loadErrorOccurred">bool - Returned to indicate that an error occurred while 
			/// loading and the Load function returned the default.</param>
			/// <returns>The value of the custom property read from the Component.</returns>
			/// <remarks>If an error occurs, the "loadErrorOccurred" will be set to true and the 
			/// "defaultValue" will be returned.</remarks>
			public static decimal Load( IDTSComponentMetaData100 componentMetaData, 
				string propertyName, decimal defaultValue, ref bool loadErrorOccurred) {
				try {
					// The default travels as text through the string Load. A missing property
					// therefore returns the default after a ToString and ToDecimal round trip in
					// the current culture.
					return Convert.ToDecimal(CustomProperty.Load(componentMetaData, propertyName, 
						defaultValue.ToString(), ref loadErrorOccurred));
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Load (reads) the specified property for the component. This version returns 
			/// an object of unknown type and it needs to be cast to the desired type after
			/// the function returns.
			/// </summary>
			/// <param name="componentMetaData">IDTSComponentMetaData100 - A reference to the parent 
			/// component.</param>
			/// <param name="propertyName">String - Name of the custom property.</param>
			/// <param name="defaultValue">The default value for the custom property.</param>
			/// <param name="loadErrorOccurred">bool - Returned to indicate that an error occurred while 
			/// loading and the Load function returned the default.</param>
			/// <returns>The value of the custom property read from the Component.</returns>
			/// <remarks>If an error occurs, the "loadErrorOccurred" will be set to true and the 
			/// "defaultValue" will be returned.</remarks>
			/// <example>object value = CustomProperty.Load(componentMetaData, "my property", (int)0);
			///    int myValue = (int)value;</example>
			public static object Load(IDTSComponentMetaData100 componentMetaData, 
				string propertyName, object defaultValue, ref bool loadErrorOccurred) {
				try {
					StringBuilder sbDefaultValue = new StringBuilder();
					// The default is serialized only so that a missing property goes through the
					// same Deserialize path. The result is always a new instance, never
					// defaultValue itself. The stored XML must have the root element of the
					// default's runtime type, and a null default throws NullReferenceException.
					XmlSerializer xml = new XmlSerializer(defaultValue.GetType());
					XmlWriter writer = XmlWriter.Create(sbDefaultValue);
					XmlSerializerNamespaces xn = new XmlSerializerNamespaces();
					xn.Add("","");
					xml.Serialize(writer, defaultValue, xn);
					string serializedValue 
						= CustomProperty.Load(componentMetaData, propertyName, 
						sbDefaultValue.ToString(), ref loadErrorOccurred);
					StringReader strr = new StringReader(serializedValue);
					return xml.Deserialize(strr);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Load (reads) the specified property for the component. This version returns an object 
			/// of of type System.Drawing.Size and is useful for storing width/height. The internal 
			/// format of the format is "##,##".
			/// </summary>
			/// <param name="componentMetaData">IDTSComponentMetaData100 - A reference to the parent 
			/// component.</param>
			/// <param name="propertyName">String - Name of the custom property.</param>
			/// <param name="defaultValue">System.Drawing.Size - The default value for the custom property.</param>
			/// <param name="loadErrorOccurred">bool - Returned to indicate that an error occurred while 
			/// loading and the Load function returned the default.</param>
			/// <returns>The value of the custom property read from the Component.</returns>
			/// <remarks>If an error occurs, the "loadErrorOccurred" will be set to true and the 
			/// "defaultValue" will be returned.</remarks>
			public static Size Load(IDTSComponentMetaData100 componentMetaData, 
				string propertyName, Size defaultValue, ref bool loadErrorOccurred) {
				try {
					string combinedValue  
						= defaultValue.Width.ToString()+","+defaultValue.Height.ToString();
					string storedValue = CustomProperty.Load(componentMetaData, propertyName, 
						combinedValue, ref loadErrorOccurred);
					string[] fields = storedValue.Split(',');
					// Text without exactly one comma returns defaultValue without setting
					// loadErrorOccurred. Non-numeric fields throw FormatException, which is
					// rethrown.
					if( fields.Length == 2 ) {
						return new Size(
							Convert.ToInt32(fields[0]), Convert.ToInt32(fields[1]));
					} else {
						return defaultValue;
					}
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Load (reads) the specified property for the component. This version returns an object 
			/// of of type System.DateTime and is useful for storing System.DateTime values.
			/// </summary>
			/// <param name="componentMetaData">IDTSComponentMetaData100 - A reference to the parent 
			/// component.</param>
			/// <param name="propertyName">String - Name of the custom property.</param>
			/// <param name="defaultValue">System.DateTime - The default value for the custom property.</param>
			/// <param name="loadErrorOccurred">bool - Returned to indicate that an error occurred while 
			/// loading and the Load function returned the default.</param>
			/// <returns>The value of the custom property read from the Component.</returns>
			/// <remarks>If an error occurs, the "loadErrorOccurred" will be set to true and the 
			/// "defaultValue" will be returned.</remarks>
			public static DateTime Load(
				IDTSComponentMetaData100 componentMetaData, 
				string propertyName, DateTime defaultValue, ref bool loadErrorOccurred) {
				try {
					object serializedValue 
						= CustomProperty.Load(componentMetaData, propertyName, 
							(object)defaultValue, ref loadErrorOccurred);
					return((DateTime)serializedValue);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Load (reads) the specified property for the component. This version returns an object 
			/// of of type System.DateTime which is null if not set and is useful for storing nullable 
			/// System.DateTime values.
			/// </summary>
			/// <param name="componentMetaData">IDTSComponentMetaData100 - A reference to the parent 
			/// component.</param>
			/// <param name="propertyName">String - Name of the custom property.</param>
			/// <param name="defaultValue">System.DateTime - The default value for the custom property.</param>
			/// <param name="loadErrorOccurred">bool - Returned to indicate that an error occurred while 
			/// loading and the Load function returned the default.</param>
			/// <returns>The value of the custom property read from the Component.</returns>
			/// <remarks>If an error occurs, the "loadErrorOccurred" will be set to true and the 
			/// "defaultValue" will be returned.</remarks>
			public static DateTime? Load(
				IDTSComponentMetaData100 componentMetaData, 
				string propertyName, DateTime? defaultValue, ref bool loadErrorOccurred) {
				try {
					List<long> def = new List<long>();
					if( defaultValue != null ) {
						def.Add(((DateTime)defaultValue).ToBinary());
					}
					List<long> serializedValue 
						= (List<long>)CustomProperty.Load(componentMetaData, propertyName, 
							def, ref loadErrorOccurred);
					// Only the first element is read. An empty list, whether stored or built from
					// a null default, yields null.
					if( serializedValue.Count == 0 ) {
						return null;
					} else {
						return DateTime.FromBinary(serializedValue[0]);
					}
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}

			public static ValueType Load(
				IDTSComponentMetaData100 componentMetaData, 
				string propertyName, ValueType defaultValue, ref bool loadErrorOccurred) {
				try {
					// The int overload is chosen, so the result is a boxed int, not a value of the
					// default's enum type. The caller converts it back, e.g.
					// (HashAlgorithm)(int)value.
					return CustomProperty.Load(componentMetaData, propertyName, 
						Convert.ToInt32(defaultValue), ref loadErrorOccurred);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw;
				}
			}
		
			/// <summary>
			/// Unlike Create, Save overwrites the value of an existing property and sets no
			/// description or expression type on a new one. ContainsID is rewritten on every call
			/// from containsLineageIDs. Errors are swallowed as in Create.
			/// </summary>
			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				string value, bool containsLineageIDs) {
				IDTSCustomProperty100 property = null;

				try {
					//  search for item
					foreach( IDTSCustomProperty100 p in componentMetaData.CustomPropertyCollection ) {
						if( p.Name == propertyName ) {
							property = p;
							break;
						} 
					}
					//  if not found, create it
					if( property == null ) {
						property = componentMetaData.CustomPropertyCollection.New();
					} 
					property.Name = propertyName;
					property.Value = value;
					property.ContainsID = containsLineageIDs;
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				long value, bool containsLineageIDs) {
				IDTSCustomProperty100 property = null;

				try {
					//  search for item
					foreach( IDTSCustomProperty100 p in componentMetaData.CustomPropertyCollection ) {
						if( p.Name == propertyName ) {
							property = p;
							break;
						} 
					}
					//  if not found, create it
					if( property == null ) {
						property = componentMetaData.CustomPropertyCollection.New();
					} 
					property.Name = propertyName;
					property.Value = value;
					property.ContainsID = containsLineageIDs;
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				bool value, bool containsLineageIDs) {
				IDTSCustomProperty100 property = null;

				try {
					//  search for item
					foreach( IDTSCustomProperty100 p in componentMetaData.CustomPropertyCollection ) {
						if( p.Name == propertyName ) {
							property = p;
							break;
						} 
					}
					//  if not found, create it
					if( property == null ) {
						property = componentMetaData.CustomPropertyCollection.New();
					} 
					property.Name = propertyName;
					property.Value = value;
					property.ContainsID = containsLineageIDs;
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				int value, bool containsLineageIDs) {
				try {
					// The int is widened to long so the long and int Load overloads both read it.
					Save(componentMetaData, propertyName, 
						Convert.ToInt64(value), containsLineageIDs);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				decimal value, bool containsLineageIDs) {
				try {
					// The decimal is stored as current-culture text, with the same separator
					// dependence as Create(decimal).
					Save(componentMetaData, propertyName, 
						value.ToString(), containsLineageIDs);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				object value, bool containsLineageIDs) {
				try {
					StringBuilder sbDefaultValue = new StringBuilder();
					// A null value throws here and nothing is saved.
					XmlSerializer xml = new XmlSerializer(value.GetType());
					XmlWriter writer = XmlWriter.Create(sbDefaultValue);
					XmlSerializerNamespaces xn = new XmlSerializerNamespaces();
					xn.Add("","");
					xml.Serialize(writer, value, xn);
					Save(componentMetaData, propertyName, 
						sbDefaultValue.ToString(), containsLineageIDs);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				Size value, bool containsLineageIDs) {
				try {
					string combinedValue  
						= value.Width.ToString()+","+value.Height.ToString();
					Save(componentMetaData, propertyName, 
						combinedValue, containsLineageIDs);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				DateTime value, bool containsLineageIDs) {
				try {
					// As in Create, the cast to object picks the XML-serializing Save rather than
					// this overload.
					Save(componentMetaData, propertyName, 
						(object)value, containsLineageIDs);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				DateTime? value, bool containsLineageIDs) {
				try {
					// This uses the same empty-or-one-element list layout as Create(DateTime?), so
					// Load(DateTime?) reads either.
					List<long> val = new List<long>();
					if( value != null ) {
						val.Add(((DateTime)value).ToBinary());
					}
					Save(componentMetaData, propertyName, 
						val, containsLineageIDs);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}

			public static void Save(
				IDTSComponentMetaData100 componentMetaData, string propertyName, 
				ValueType value, bool containsLineageIDs) {
				try {
					// Convert.ToInt32 sends an enum through the int overload to a stored long. An
					// enum member with value 2 is stored as 2.
					Save(componentMetaData, propertyName, 
						Convert.ToInt32(value), containsLineageIDs);
				} catch {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
				}
			}
		
			/// <summary>
			/// A missing name is a no-op, and only the first property with the name is removed.
			/// Unlike Save, errors here propagate.
			/// </summary>
			public static void Remove(IDTSComponentMetaData100 componentMetaData, 
				string propertyName) {

				IDTSCustomProperty100 delProperty = null;

				//  find property
				foreach( IDTSCustomProperty100 p 
						in componentMetaData.CustomPropertyCollection ) {
					if( p.Name == propertyName ) {
						delProperty = p;
						break;
					} 
				}
				//  if found, delete it
				if( delProperty != null ) {
					componentMetaData.CustomPropertyCollection.RemoveObjectByID(
						delProperty.ID);
				}
			}

			//  The following three serialization functions are used by collections 
			//  to store individual items in multiple custom properties. This is
			//  better than serializing the entire collection into a single property 
			//  because multiline property entries are not editable through some 
			//  variants of the visual studio property dialog.

			public static void SerializeProperty( System.Xml.XmlWriter writer, 
				string propertyName, string value, string defaultValue ) {
				// The attribute is written only when the value differs from the default, and
				// DeserializeProperty returns the default when the attribute is absent. Changing a
				// default therefore changes how older XML without the attribute is read.
				if(value != defaultValue) {
					writer.WriteAttributeString(propertyName, value);
				}
			}

			public static void SerializeProperty( System.Xml.XmlWriter writer, 
				string propertyName, int value, int defaultValue ) {
				if(value != defaultValue) {
					writer.WriteAttributeString(propertyName, 
						System.Convert.ToString(value));
				}
			}

			public static void SerializeProperty( System.Xml.XmlWriter writer, 
				string propertyName, bool value, bool defaultValue ) {
				if(value != defaultValue) {
					// Bools are written as "True"/"False". Convert.ToBoolean reads them back in
					// any case.
					writer.WriteAttributeString(propertyName,
						System.Convert.ToString(value));
				}
			}

			public static string DeserializeProperty( System.Xml.XmlReader reader, 
				string propertyName, string defaultValue ) {
				if( reader[propertyName] == null ) {
					return defaultValue;
				} else {
					return reader[propertyName];
				}
			}

			public static int DeserializeProperty( System.Xml.XmlReader reader, 
				string propertyName, int defaultValue ) {
				if( reader[propertyName] == null ) {
					return defaultValue;
				} else {
					// A non-numeric attribute throws FormatException.
					return System.Convert.ToInt32(reader[propertyName]);
				}
			}

			public static bool DeserializeProperty( System.Xml.XmlReader reader, 
				string propertyName, bool defaultValue ) {
				if( reader[propertyName] == null ) {
					return defaultValue;
				} else {
					return System.Convert.ToBoolean(reader[propertyName]);
				}
			}
		} // public class CustomProperty

/*==============================================================================
StringHashtable

	StringHashtable is a class that picks a midpoint between IDictionary and IList.
	It is similar to a Dictionary<string, string> except that it maintains code
	insertion order like a List<string>. The biggest benefit to this class is that
	you can serialize it and deserialize it as it only consists of strings and no
	complex object references. This allows you to save back into SSIS custom
	properties easily.
	
	Internally, this class just saves the keys and values separately - it would
	be inefficient to use this class for large values, but for situations where
	you want to save simple string based key,value pairs and maintain insertion
	order between them, this is the best way.

	This class exposes IList and IDictionary functionality, but it is 
	type specific in that all keys, values and items are strings. Any attempt 
	to store into or retrieve from this structure a non-string type will throw
	ArgumentException. With that said, it still uses objects as parameters to
	particular functions to maintain compatibility between IList and IDictionary.

	Note that you can still add values to keys - but you
	cannot delete or insert an individual value without specifying the index.
	When you call Remove or RemoveAt, the key/value pair are both deleted, but
	note that multiple keys may have the same value.

	When you do an insert or lookup, if the string pair already exists, it will
	not acknowledge uniqueness.

==============================================================================*/
		public class StringHashtable : IDictionary, IList, System.Collections.ICollection, 
			System.Collections.IEnumerable {

			private const string RESERVED_INTER = "|";	//  cannot be contained in values and keys
			private const string RESERVED_INTRA = "~";	//  values and keys cannot end with this... :-)

			protected List<string> _values;
			protected List<string> _keys;

			public StringHashtable() {
				_keys = new List<string>();
				_values = new List<string>();
			}

			public string Serialize() {
				// With zero keys the joins below would give "|". Deserialize reads that as one
				// pair with an empty key and an empty value. Returning "" keeps an empty table
				// empty, and Deserialize treats a zero-length string as no pairs. A table holding
				// only the pair ("", "") still serializes to "|" and round-trips.
				if( _keys.Count == 0 ) {
					return "";	//  so that Deserialize gives an empty table back
				}
				string[] keys = new string[_keys.Count];
				string[] values = new string[_values.Count];

				for( int i = 0; i < _keys.Count; i++ ) {
					keys[i] = _keys[i];
					values[i] = _values[i];
				}
				// The layout is all keys joined by "~", then "|", then all values joined by "~".
				// For a→1 and b→2 this gives "a~b|1~2". Add and the string indexer reject both
				// separators, which keeps the split in Deserialize unambiguous.
				return String.Join(RESERVED_INTRA, keys) + RESERVED_INTER 
					+ String.Join(RESERVED_INTRA, values);
			}

			public static StringHashtable Deserialize(string serializedStringHashtable) {
				StringHashtable ret = new StringHashtable();
				if( serializedStringHashtable.Length > 0 ) {
					// Exactly one "|" is expected. With none, or more than one, the part count is
					// not 2 and an ArgumentException is thrown.
					string[] kv = serializedStringHashtable.Split(RESERVED_INTER.ToCharArray());

					if( kv.Length == 2 ) {
						string[] keys = kv[0].Split(RESERVED_INTRA.ToCharArray());
						string[] values = kv[1].Split(RESERVED_INTRA.ToCharArray());

						// The keys drive the loop. Extra values past the last key are ignored, and
						// fewer values than keys make values[i] throw IndexOutOfRangeException.
						// Repeated keys come back as separate entries in their original order.
						for( int i = 0; i < keys.Length; i++ ) {
							ret.Add(keys[i], values[i]);
						}
					} else {
						throw new ArgumentException("Unable to deserialize '"+serializedStringHashtable+
							"' into a StringHashtable");
					}
				}
				return ret;
			}

			/// <summary>
			/// Duplicate keys are accepted and stored as separate entries. The string indexer and
			/// Remove act only on the first of them. A null key or value throws
			/// NullReferenceException from Contains.
			/// </summary>
			public void Add(string key, string value) {
				if( key.Contains(RESERVED_INTER) || key.Contains(RESERVED_INTRA) ) {
					throw new ArgumentException("'"+RESERVED_INTER+"' and '"+
						RESERVED_INTRA+"' are not allowed in keys for StringHashtable");
				}
				if( value.Contains(RESERVED_INTER) || value.Contains(RESERVED_INTRA) ) {
					throw new ArgumentException("'"+RESERVED_INTER+"' and '"+
						RESERVED_INTRA+"' are not allowed in values for StringHashtable");
				}
				_keys.Add(key);
				_values.Add(value);
			}

			public void Add(object key, object value) {
				// A null key or value throws NullReferenceException from GetType, not
				// ArgumentException.
				if( key.GetType() != typeof(string)) {
					throw new ArgumentException("Key must be a string.");
				}
				if( value.GetType() != typeof(string)) {
					throw new ArgumentException("Value must be a string.");
				}
				Add((string)key, (string)value);
			}

			public void Clear() {
				_keys.Clear();
				_values.Clear();
			}
			
			public bool Contains(string key) {
				return _keys.Contains(key);
			}

			public bool Contains(object key) {
				if( key.GetType() != typeof(string)) {
					throw new ArgumentException("Key must be a string.");
				}
				return Contains((string)key);
			}
			
			public System.Collections.IDictionaryEnumerator GetEnumerator() {
				return new StringHashtableEnumerator(this);
			}
			
			public bool IsFixedSize {
				get { return false; }
			}
			
			public bool IsReadOnly {
				get { return false; }
			}

			/// <summary>
			/// This returns the internal list, not a copy, so it reflects later changes to the
			/// table.
			/// </summary>
			public System.Collections.ICollection Keys {
				get { return _keys; }
			}
			
			public void Remove(string key) {
				int i = _keys.IndexOf(key);
				if( i >= 0 ) {
					_keys.RemoveAt(i);
					_values.RemoveAt(i);
				}
			}

			public void Remove(object key) {
				if( key.GetType() != typeof(string)) {
					throw new ArgumentException("Key must be a string.");
				}
				Remove((string)key);
			}

			/// <summary>
			/// This returns the internal list, not a copy, in the same order as Keys.
			/// </summary>
			public System.Collections.ICollection Values {
				get { return _values; }
			}

			public string this[string key] {
				get { 
					// A missing key returns null rather than throwing, so null cannot tell a
					// missing key from a stored value.
					int i = _keys.IndexOf(key);
					if( i >= 0 ) {
						return _values[i]; 
					} else {
						return null;
					}
				}
				set {
					if( key.Contains(RESERVED_INTER) || key.Contains(RESERVED_INTRA) ) {
						throw new ArgumentException("'"+RESERVED_INTER+"' and '"+
							RESERVED_INTRA+"' are not allowed in keys for StringHashtable");
					}
					if( value.Contains(RESERVED_INTER) || value.Contains(RESERVED_INTRA) ) {
						throw new ArgumentException("'"+RESERVED_INTER+"' and '"+
							RESERVED_INTRA+"' are not allowed in values for StringHashtable");
					}
					// The setter updates the first entry with this key, or appends the pair at the
					// end when there is none.
					int i = _keys.IndexOf(key);
					if( i >= 0 ) {
						_values[i] = value;
					} else {
						_keys.Add(key);
						_values.Add(value);
					}
				}
			}

			/// <summary>
			/// This is positional access to the values list only; the key at the same index is left
			/// as it is.
			/// </summary>
			public string this[int index] {
				get { 
					return _values[index]; 
				}
				set {
					_values[index] = value;
				}
			}

			public object this[object key] {
				get {
					if( key.GetType() != typeof(string)) {
						throw new ArgumentException("Key must be a string.");
					}
					return this[(string)key];
				}
				set {
					if( key.GetType() != typeof(string)) {
						throw new ArgumentException("Key must be a string.");
					}
					if( value.GetType() != typeof(string)) {
						throw new ArgumentException("Value must be a string.");
					}
					this[(string)key] = (string)value;
				}
			}

			/// <summary>
			/// Only values are copied, the first one landing at array[index].
			/// </summary>
			public void CopyTo(System.Array array, int index) {
				for( int i = 0; i < _values.Count; i++ ) {
					array.SetValue(_values[i], index + i);
				}
			}

			public int Count {
				get { return _keys.Count; }
			}

			public bool IsSynchronized {
				get { return false; }
			}

			/// <summary>
			/// With no sync object, callers that share a table across threads must lock on an
			/// object of their own.
			/// </summary>
			public object SyncRoot {
				get { return null; }
			}

			/// <summary>
			/// Through the non-generic IEnumerable interface this yields keys. A foreach on a
			/// StringHashtable variable binds to the public GetEnumerator above instead, and yields
			/// values through Current.
			/// </summary>
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return _keys.GetEnumerator();
			}

			/// <summary>
			/// The string becomes both key and value, so IList-style use behaves like a list of
			/// strings. The returned index is the new last position.
			/// </summary>
			public int Add(object value) {
				if( value.GetType() != typeof(string)) {
					throw new ArgumentException("Value must be a string.");
				}
				Add((string)value, (string)value);
				return _values.Count - 1;
			}

			/// <summary>
			/// This searches values, not keys, and returns the first match or -1.
			/// </summary>
			public int IndexOf(object value) {
				if( value.GetType() != typeof(string)) {
					throw new ArgumentException("Value must be a string.");
				}
				return _values.IndexOf((string)value);
			}

			/// <summary>
			/// The same string is inserted as key and value at the position, and later pairs shift
			/// up by one.
			/// </summary>
			public void Insert(int index, object value) {
				if( value.GetType() != typeof(string)) {
					throw new ArgumentException("Value must be a string.");
				}
				_keys.Insert(index, (string)value);
				_values.Insert(index, (string)value);
			}

			public void RemoveAt(int index) {
				_keys.RemoveAt(index);
				_values.RemoveAt(index);
			}

			object System.Collections.IList.this[int index] {
				get {
					return _values[index];
				}
				set {
					if( value.GetType() != typeof(string)) {
						throw new ArgumentException("Value must be a string.");
					}
					// An entry added through the IList methods has its key equal to its value.
					// Keeping the key in step here preserves that. An entry with a different key
					// only gets its value replaced.
					if( _keys[index] == _values[index] ) {
						_keys[index] = (string)value;
					}
					_values[index] = (string)value;
				}
			}

			public class StringHashtableEnumerator : 
				System.Collections.IDictionaryEnumerator {

				private int _current;
				private StringHashtable _items;

				public StringHashtableEnumerator(StringHashtable items)  {
					_current = -1;
					_items = items;
				}

				public DictionaryEntry Entry {
					get {
						// These members are valid only after MoveNext has returned true. Before
						// the first MoveNext (index -1) or past the end they throw. The enumerator
						// reads the live lists, so changes made during enumeration are seen rather
						// than detected.
						if( _current < 0 || _current >= _items.Count ) {
							throw new InvalidOperationException();
						}
						return new DictionaryEntry(
							_items._keys[_current], _items._values[_current]);
					}
				}

				public object Key {
					get {
						if( _current < 0 || _current >= _items.Count ) {
							throw new InvalidOperationException();
						}
						return _items._keys[_current];
					}
				}

				public object Value {
					get {
						if( _current < 0 || _current >= _items.Count ) {
							throw new InvalidOperationException();
						}
						return _items[_current];
					}
				}

				/// <summary>
				/// Current returns the value string, not a DictionaryEntry. Use Key or Entry to
				/// reach the key.
				/// </summary>
				public object Current {
					get { 
						if( _current < 0 || _current >= _items.Count ) {
							throw new InvalidOperationException();
						}
						return _items[_current]; 
					}
				}

				public bool MoveNext() {
					_current++;
					return _current < _items.Count;
				}

				public void Reset() {
					_current = -1;
				}
			}
		} // public class StringHashtable

/*==============================================================================
DataTypeInformation

==============================================================================*/
		public class DataTypeInformation {

			public static string BuildDescription(ColumnInformation columnInformation) {
				return BuildDescription(
					columnInformation.DataType, 
					columnInformation.Length,
					columnInformation.Scale, 
					columnInformation.Precision, 
					columnInformation.CodePage);
			}

			public static string BuildDescription(IDTSOutputColumn100 outputColumn) {
				return BuildDescription(
					outputColumn.DataType, 
					outputColumn.Length, 
					outputColumn.Scale,
					outputColumn.Precision, 
					outputColumn.CodePage);
			}

			/// <summary>
			/// DT_STR with length 50 and code page 1252 gives "Data type: String [DT_STR]\nLength:
			/// 50\nCode Page: 1252 (Latin I)". The code page appears only for DT_STR, and code
			/// pages not listed get no label. Types not in the switch read "unknown" with the enum
			/// name in brackets.
			/// </summary>
			public static string BuildDescription(DataType dataType, int length, 
				int scale, int precision, int codePage) {
				string type;
				string extra = null;

				switch(dataType) {
				case DataType.DT_STR:
					type = "String";
					extra = "Length: "+length.ToString()+
						"\nCode Page: "+codePage.ToString();
					switch(codePage) {
						case 874:
							extra += " (Thai)";
							break;
						case 932:
							extra += " (Japanese Shift-JIS)";
							break;
						case 936:
							extra += " (Simplified Chinese GBK)";
							break;
						case 949:
							extra += " (Korean)";
							break;
						case 950:
							extra += " (Traditional Chinese Big5)";
							break;
						case 1250:
							extra += " (Central Europe)";
							break;
						case 1251:
							extra += " (Cyrillic)";
							break;
						case 1252:
							extra += " (Latin I)";
							break;
						case 1253:
							extra += " (Greek)";
							break;
						case 1254:
							extra += " (Turkish)";
							break;
						case 1255:
							extra += " (Hebrew)";
							break;
						case 1256:
							extra += " (Arabic)";
							break;
						case 1257:
							extra += " (Baltic)";
							break;
						case 1258:
							extra += " (Vietnam)";
							break;
					}
					break;
				case DataType.DT_WSTR:
					type = "Unicode string";
					extra = "Length: "+length.ToString();
					break;
				case DataType.DT_DECIMAL:
					type = "Decimal";
					extra = "Scale: "+scale.ToString();
					break;
				case DataType.DT_NUMERIC:
					type = "Numeric";
					extra = "Scale: "+scale.ToString()
						+"\nPrecision: "+precision.ToString();
					break;
				case DataType.DT_DBTIMESTAMP:
					type = "Database timestamp";
					break;
				case DataType.DT_DBTIMESTAMP2:
					type = "Database timestamp with precision";
					extra = "Scale: "+scale.ToString();
					break;
				case DataType.DT_DBTIMESTAMPOFFSET:
					type = "Database timestamp with timezone";
					extra = "Scale: "+scale.ToString();
					break;
				case DataType.DT_DBDATE:
					type = "Database date";
					break;
				case DataType.DT_DBTIME:
					type = "Database time";
					break;
				case DataType.DT_DBTIME2:
					type = "Database time with precision";
					extra = "Scale: "+scale.ToString();
					break;
				case DataType.DT_BYTES:
					type = "Byte stream";
					extra = "Length: "+length.ToString();
					break;
				case DataType.DT_DATE:
					type = "Date";
					break;
				case DataType.DT_EMPTY:
					type = "Empty";
					break;
				case DataType.DT_FILETIME:
					type = "File timestamp";
					break;
				case DataType.DT_I1:
					type = "Single-byte signed integer";
					break;
				case DataType.DT_I2:
					type = "Two-byte signed integer";
					break;
				case DataType.DT_I4:
					type = "Four-byte signed integer";
					break;
				case DataType.DT_I8:
					type = "Eight-byte signed integer";
					break;
				case DataType.DT_R4:
					type = "Float";
					break;
				case DataType.DT_R8:
					type = "Double-precision float";
					break;
				case DataType.DT_UI1:
					type = "Single-byte unsigned integer";
					break;
				case DataType.DT_UI2:
					type = "Two-byte unsigned integer";
					break;
				case DataType.DT_UI4:
					type = "Four-byte unsigned integer";
					break;
				case DataType.DT_UI8:
					type = "Eight-byte unsigned integer";
					break;
				case DataType.DT_CY:
					type = "Currency";
					break;
				case DataType.DT_BOOL:
					type = "Boolean";
					break;
				case DataType.DT_GUID:
					type = "Unique identifier";
					break;
				case DataType.DT_IMAGE:
					type = "Image";
					break;
				case DataType.DT_NTEXT:
					type = "Unicode text stream";
					break;
				case DataType.DT_TEXT:
					type = "Text stream";
					break;
				default:
					type = "unknown";
					break;
				}

				type = "Data type: "+type + 
					" ["+dataType.ToString()+"]";
				if( extra == null ) { 
					return type; 
				} else { 
					return type + "\n" + extra; 
				}
			}
		} // public class DataTypeInformation

/*==============================================================================
DataTypeList

	Defines readonly static lists of various SSIS data types. Use this class as a
	common access point for commonly grouped data types, such as all Date related
	types or the Unicode/ANSI strings.

==============================================================================*/
		public class DataTypeList {

			//  common type lists that any developer can use

			public static readonly DataTypeList All;
			public static readonly DataTypeList IntegralValued;
			public static readonly DataTypeList DateValued;
			public static readonly DataTypeList BooleanValued;
			public static readonly DataTypeList StringValued;
 
			//  specific list implementation

			private readonly List<DataType> _list;

			//  The readonly static members are initialized here so that it's a lot
			//  easier to go through all available types and sort them into lists.

			static DataTypeList() {
				All = new DataTypeList();
				IntegralValued = new DataTypeList();
				DateValued = new DataTypeList();
				BooleanValued = new DataTypeList();
				StringValued = new DataTypeList();

				// Lists are filled by substring of the enum name, so a new DataType member joins
				// lists by its spelling. "DT_IMAGE" contains "DT_I" and is excluded by hand.
				// Unsigned names such as "DT_UI4" do not contain "DT_I" and need their own test.
				foreach( DataType dt in Enum.GetValues(typeof(DataType)) ) {
					All.Add(dt);
					if( (dt.ToString().Contains("DT_I") && dt != DataType.DT_IMAGE) || dt.ToString().Contains("DT_UI") ) {
						IntegralValued.Add(dt);
					}
					// Any name containing DATE or TIME counts, including DT_FILETIME and
					// DT_DBTIMESTAMPOFFSET. Names containing BYREF are left out.
					if( (dt.ToString().Contains("DATE") 
							|| dt.ToString().Contains("TIME")) 
						&& !dt.ToString().Contains("BYREF") ) {
						DateValued.Add(dt);
					}
					if( dt == DataType.DT_BOOL ) {
						BooleanValued.Add(dt);
					}
					if( dt == DataType.DT_STR || dt == DataType.DT_WSTR
						|| dt == DataType.DT_NTEXT || dt == DataType.DT_TEXT ) {
						StringValued.Add(dt);
					}
				}
			}

			/// <summary>
			/// This constructor is private, so only the static constructor can fill the shared
			/// lists, and Add is private too. The readonly fields fix only the references.
			/// </summary>
			private DataTypeList() {
				_list = new List<DataType>();
			}

			public DataTypeList(DataType[] dataTypes) {
				_list = new List<DataType>();
				foreach( DataType dt in dataTypes ) {
					_list.Add(dt);
				}
			}

			public DataTypeList(List<DataType> dataTypes) {
				_list = new List<DataType>(dataTypes);
			}

			private void Add(DataType dataType) {
				_list.Add(dataType);
			}

			public bool Contains(DataType dataType) {
				foreach( DataType dt in _list ) {
					if( dataType == dt ) {
						return true;
					}
				}
				return false;
			}

			public int Count {
				get { return _list.Count;}
			}

			public DataType this[int index] {
				get { return _list[index];}
			}

			/// <summary>
			/// A new list is returned with duplicates kept, and Count includes them. Both inputs
			/// stay unchanged.
			/// </summary>
			public DataTypeList Union(DataTypeList otherList) {
				DataTypeList ret = new DataTypeList(_list);
				ret._list.AddRange(otherList._list);
				return ret;
			}
		} // public class DataTypeList

/*==============================================================================
DataTypeComparer

	Several variations of the CompareDataTypes functions that let you compare
	data type attributes between SSIS Pipeline objects. 

==============================================================================*/
		public class DataTypeComparer {
		
			public enum CompareDataTypesStrictness { 
				//  Reject anything different
				Strict, 
				//  Accept a type that has values contained within the other
				Superset, 	
				//  Throw out the length variable, and converts ANSI to UNICODE and 
				//  vice versa, and DECIMAL to NUMERIC
				Loose
			}
			
			// A variety of overloads provided for comparing as many different types
			// as possible to one another.

			public static int CompareDataTypes(DataRow schemaColumn, 
				DataType dataType, int length, int precision, int scale, 
				CompareDataTypesStrictness strictness, 
				out string compareProblem) {
				DataType databaseDataType;
				int databaseLength;
				int databasePrecision;
				int databaseScale; 

				if( schemaColumn == null ) {
					compareProblem = "column doesn't exist.";
					return -1;
				}

				// The row's DataType column must hold DataType values, and the length, precision
				// and scale columns boxed Int32s; otherwise the casts throw InvalidCastException.
				// The schema column is side 1, so the length rule accepts a schema length longer
				// than the given one. The code page is 0 on both sides.
				databaseDataType = (DataType)schemaColumn["DataType"];
				databaseLength = (int)schemaColumn["CharacterLength"];
				databasePrecision = databaseScale = 0;

				//  get schema information depending on the underlying type
				if( databaseDataType != DataType.DT_STR ) {
					databasePrecision = (int)schemaColumn["NumericPrecision"];
					databaseScale = (int)schemaColumn["NumericScale"];
				}
				//  call base call method
				return CompareDataTypes(
					databaseDataType, databaseLength, databasePrecision, 
					databaseScale, 0, dataType, length, precision, scale, 0, 
					strictness, out compareProblem);
			}
			
			public static int CompareDataTypes(IDTSVirtualInputColumn100 inputOne, 
				IDTSVirtualInputColumn100 inputTwo, CompareDataTypesStrictness strictness, 
				out string compareProblem) {

				// A missing column returns -1 with a message instead of throwing.
				if( inputOne == null || inputTwo == null ) {
					compareProblem = "column doesn't exist.";
					return -1;
				}

				//  call base call method
				return CompareDataTypes(
					inputOne.DataType, inputOne.Length, inputOne.Precision, 
					inputOne.Scale, inputOne.CodePage, inputTwo.DataType, 
					inputTwo.Length, inputTwo.Precision, inputTwo.Scale, 
					inputTwo.CodePage, strictness, out compareProblem);
			}

			public static int CompareDataTypes(
				IDTSVirtualInputColumn100 vColumn, 
				DataType dataType, int length, 
				CompareDataTypesStrictness strictness, 
				out string compareProblem) {

				if( vColumn == null ) {
					compareProblem = "column doesn't exist.";
					return -1;
				}
				//  call base call method
				return CompareDataTypes(
					vColumn.DataType, vColumn.Length, dataType, length, 
					strictness, out compareProblem);
			}

			public static int CompareDataTypes(IDTSVirtualInputColumn100 vColumn, 
				DataType dataType, int length, int precision, int scale, 
				int codePage, CompareDataTypesStrictness strictness, 
				out string compareProblem) {

				if( vColumn == null ) {
					compareProblem = "column doesn't exist.";
					return -1;
				}
				//  call base call method
				return CompareDataTypes(
					vColumn.DataType, vColumn.Length, 
					vColumn.Precision, vColumn.Scale, 
					vColumn.CodePage, dataType, length, precision, scale, 
					codePage, strictness, out compareProblem);
			}

			/// <summary>
			/// There is no null check here; a null argument throws NullReferenceException.
			/// </summary>
			public static int CompareDataTypes(ColumnInformation columnInformation1, 
				IDTSOutputColumn100 columnInformation2, 
				CompareDataTypesStrictness strictness, out string compareProblem) {

				//  call base call method
				return CompareDataTypes(
					columnInformation1.DataType, columnInformation1.Length, 
					columnInformation1.Precision, columnInformation1.Scale, 
					columnInformation1.CodePage, columnInformation2.DataType, 
					columnInformation2.Length, columnInformation2.Precision, 
					columnInformation2.Scale, columnInformation2.CodePage, 
					strictness, out compareProblem);
			}

			public static int CompareDataTypes(DataType dataType1, 
				int length1, DataType dataType2, 
				int length2, CompareDataTypesStrictness strictness, 
				out string compareProblem) {

				//  call base call method with nulls for precision, scale and codepage
				return CompareDataTypes(
					dataType1, length1, 0, 0, 0, 
					dataType2, length2, 0, 0, 0, 
					strictness, out compareProblem);
			}

			//  This is the base call method - must handle everything properly. All the other 
			//  overloads must shim into this function.
			public static int CompareDataTypes(DataType dataType1, 
				int length1, int precision1, int scale1, int codePage1, 
				DataType dataType2, int length2, int precision2, int scale2, 
				int codePage2, CompareDataTypesStrictness strictness, 
				out string compareProblem) {

				// Checks run in order: type, length, precision, scale, code page. The first
				// mismatch stops the rest, sets compareProblem and returns its CompareTo sign.
				// compareProblem is "" whenever 0 is returned.
				int cmp = 0;
				compareProblem = "";

				//  DataType:	This one must match exactly.
				cmp = dataType1.CompareTo(dataType2);
				if( cmp != 0 ) {		//	loose approximation of DataType comparison
					// Only Loose treats DT_STR/DT_WSTR and DT_DECIMAL/DT_NUMERIC as the same type.
					// The code-page check below still runs, so a Loose match of DT_STR against
					// DT_WSTR fails when the code pages differ, e.g. 1252 against 0.
					if( strictness == CompareDataTypesStrictness.Loose ) {
						//  Force ANSI/UNICODE to match
						if( (dataType1 == DataType.DT_STR || dataType1 == DataType.DT_WSTR) 
							&& (dataType2 == DataType.DT_STR || dataType2 == DataType.DT_WSTR) ) {
							//  Force match: deliberately ignoring ANSI/UNICODE differences
							cmp = 0;
						} else if( (dataType1 == DataType.DT_DECIMAL || dataType1 == DataType.DT_NUMERIC) 
							&& (dataType2 == DataType.DT_DECIMAL || dataType2 == DataType.DT_NUMERIC) ) {
							//  Force match: DT_DECIMAL converts to DT_NUMERIC 
							cmp = 0;
						}
					}
				}
				if( cmp != 0 ) {		//  real comparison
					compareProblem = "Type is "+dataType1.ToString()
						+" not "+dataType2.ToString();
				}

				//	 Length: pretty much impossible to always trust this.
				if( cmp == 0) {
					cmp = length1.CompareTo(length2);
					if( cmp != 0 ) {		//  fuzzy approximation of length comparison
						// Superset and Loose both accept length1 greater than length2, so 50
						// against 30 passes. 30 against 50 returns -1 with "Length should be 30 or
						// shorter, not 50". Strict needs equal lengths.
						if( strictness == CompareDataTypesStrictness.Strict ) {
							compareProblem = "Length is "+length1.ToString()
								+" not "+length2.ToString();
						} else {
							//  accept if length attribute of destination is superset of source
							if( length1 > length2 ) {
								cmp = 0;
							} else {
								compareProblem = "Length should be "+length1.ToString() 
									+" or shorter, not "+length2.ToString();
							}
						}
					}
				}

				//	 Precision: This must be identical, if specified
				if( cmp == 0) {
					// Precision, scale and code page must match in every mode. Overloads that lack
					// them pass 0 for both sides, which always compares equal.
					cmp = precision1.CompareTo(precision2);
					if( cmp != 0 ) {
						compareProblem = "Precision is "+precision1.ToString()
							+" not "+precision2.ToString();
					}
				}

				//	 Scale: This must be identical, if specified
				if( cmp == 0) {
					cmp = scale1.CompareTo(scale2);
					if( cmp != 0 ) {
						compareProblem = "Scale is "+scale1.ToString()
							+" not "+scale2.ToString();
					}
				}

				//	 CodePage: This must be identical, if specified
				//		(Hint: It's usually 65001 for Unicode)
				if( cmp == 0) {
					cmp = codePage1.CompareTo(codePage2);
					if( cmp != 0 ) {
						compareProblem = "Code page is "+codePage1.ToString()
							+" not "+codePage2.ToString();
					}
				}

				return cmp;
			}

/*==============================================================================
CompareFields

==============================================================================*/
			//  Compares fields of given type. 
			 //   Returns:  -1 = less than, 0 = equal, 1 = greater than
			public static int CompareFields(DataType type, 
				object fieldOne, object fieldTwo, 
				bool ignoreLeadingAndTrailingSpaces, bool ignoreCase, 
				System.Globalization.CultureInfo culture) {

				int rc = 0;

				// A null sorts before any non-null value, and two nulls are equal. DBNull is not
				// null here and goes on to the type conversion, where the Convert calls throw
				// InvalidCastException.
				if( fieldOne == null && fieldTwo == null) {
					//  both are null
					return 0;
				} else if(fieldOne == null) {
					//  one is null
					return -1;
				} else if(fieldTwo == null){
					//  other is null
					return 1;
				}
				try {
					Type fieldOneType = fieldOne.GetType();
					Type fieldTwoType = fieldTwo.GetType();

					// The comparison follows the type parameter, not the objects. Each value is
					// converted to that type's CLR type, so the string "12" compares as 12 for
					// DT_I4. Out-of-range values throw OverflowException, e.g. 300 for DT_UI1.
					// Types not listed, such as DT_DBTIMESTAMPOFFSET, throw ArgumentException.
					switch(type) {
						case DataType.DT_I1:
							return Convert.ToSByte(fieldOne).CompareTo(Convert.ToSByte(fieldTwo));
						case DataType.DT_UI1:
							byte byLeft;
							byte byRight;
							if( fieldOneType == typeof(byte)) {
								byLeft = (byte)fieldOne;
							} else {
								byLeft = Convert.ToByte(fieldOne);
							}
							if( fieldTwoType == typeof(byte)) {
								byRight = (byte)fieldTwo;
							} else {
								byRight = Convert.ToByte(fieldTwo);
							}
							return byLeft.CompareTo(byRight);
						case DataType.DT_I2:
							Int16 i16Left;
							Int16 i16Right;
							if( fieldOneType == typeof(Int16)) {
								i16Left = (Int16)fieldOne;
							} else {
								i16Left = Convert.ToInt16(fieldOne);
							}
							if( fieldTwoType == typeof(Int16)) {
								i16Right = (Int16)fieldTwo;
							} else {
								i16Right = Convert.ToInt16(fieldTwo);
							}
							return i16Left.CompareTo(i16Right);
						case DataType.DT_I4:
							Int32 i32Left;
							Int32 i32Right;
							if( fieldOneType == typeof(Int32)) {
								i32Left = (Int32)fieldOne;
							} else {
								i32Left = Convert.ToInt32(fieldOne);
							}
							if( fieldTwoType == typeof(Int32)) {
								i32Right = (Int32)fieldTwo;
							} else {
								i32Right = Convert.ToInt32(fieldTwo);
							}
							return i32Left.CompareTo(i32Right);
						case DataType.DT_I8:
							Int64 i64Left;
							Int64 i64Right;
							if( fieldOneType == typeof(Int64)) {
								i64Left = (Int64)fieldOne;
							} else {
								i64Left = Convert.ToInt64(fieldOne);
							}
							if( fieldTwoType == typeof(Int64)) {
								i64Right = (Int64)fieldTwo;
							} else {
								i64Right = Convert.ToInt64(fieldTwo);
							}
							return i64Left.CompareTo(i64Right);
						case DataType.DT_UI2:
							UInt16 ui16Left;
							UInt16 ui16Right;
							if( fieldOneType == typeof(UInt16)) {
								ui16Left = (UInt16)fieldOne;
							} else {
								ui16Left = Convert.ToUInt16(fieldOne);
							}
							if( fieldTwoType == typeof(UInt16)) {
								ui16Right = (UInt16)fieldTwo;
							} else {
								ui16Right = Convert.ToUInt16(fieldTwo);
							}
							return ui16Left.CompareTo(ui16Right);
						case DataType.DT_UI4:
							UInt32 ui32Left;
							UInt32 ui32Right;
							if( fieldOneType == typeof(UInt32)) {
								ui32Left = (UInt32)fieldOne;
							} else {
								ui32Left = Convert.ToUInt32(fieldOne);
							}
							if( fieldTwoType == typeof(UInt32)) {
								ui32Right = (UInt32)fieldTwo;
							} else {
								ui32Right = Convert.ToUInt32(fieldTwo);
							}
							return ui32Left.CompareTo(ui32Right);
						case DataType.DT_UI8:
						// FILETIME values compare as 64-bit unsigned counts.
						case DataType.DT_FILETIME:
							UInt64 ui64Left;
							UInt64 ui64Right;
							if( fieldOneType == typeof(UInt64)) {
								ui64Left = (UInt64)fieldOne;
							} else {
								ui64Left = Convert.ToUInt64(fieldOne);
							}
							if( fieldTwoType == typeof(UInt64)) {
								ui64Right = (UInt64)fieldTwo;
							} else {
								ui64Right = Convert.ToUInt64(fieldTwo);
							}
							return ui64Left.CompareTo(ui64Right);
						case DataType.DT_BYTES:
						case DataType.DT_IMAGE:
						case DataType.DT_TEXT:
						case DataType.DT_NTEXT:
							byte[] ary1;
							byte[] ary2;
							ary1 = (byte[])fieldOne;
							ary2 = (byte[])fieldTwo;
							// A shorter array sorts first whatever its content, so {9} is less
							// than {1,0}. Equal lengths compare byte by byte as unsigned values.
							// DT_TEXT and DT_NTEXT must arrive as byte[]; a string throws
							// InvalidCastException.
							if( ary1.Length != ary2.Length ) {
								return ary1.Length.CompareTo(ary2.Length);
							}

							int i = 0;
							while( i < ary1.Length ) {
								rc = ary1[i].CompareTo(ary2[i]);
								if( rc != 0 ) {
									return rc;
								}
								i++;
							}
							return 0;
						case DataType.DT_STR:
						case DataType.DT_WSTR:
							string str1 = (string)fieldOne;
							string str2 = (string)fieldTwo;
							if( ignoreLeadingAndTrailingSpaces ) {
								str1 = str1.Trim();
								str2 = str2.Trim();
							}
							// String.Compare can return any negative or positive number, so test
							// the sign of the result. Trim removes all leading and trailing white
							// space, not only spaces.
							return String.Compare(str1, str2, ignoreCase, culture);
						case DataType.DT_BOOL:
							bool bLeft;
							bool bRight;
							if( fieldOneType == typeof(bool) ) {
								bLeft = (bool)fieldOne;
							} else {
								bLeft = Convert.ToBoolean(fieldOne);
							}
							if( fieldTwoType == typeof(bool) ) {
								bRight = (bool)fieldTwo;
							} else {
								bRight = Convert.ToBoolean(fieldTwo);
							}
							// False sorts before true.
							return bLeft.CompareTo(bRight);
						case DataType.DT_CY:
						case DataType.DT_DECIMAL:
						case DataType.DT_NUMERIC:
							decimal dLeft;
							decimal dRight;
							if( fieldOneType == typeof(decimal) ) {
								dLeft = (decimal)fieldOne;
							} else {
								dLeft = Convert.ToDecimal(fieldOne);
							}
							if( fieldTwoType == typeof(decimal) ) {
								dRight = (decimal)fieldTwo;
							} else {
								dRight = Convert.ToDecimal(fieldTwo);
							}
							return dLeft.CompareTo(dRight);
						case DataType.DT_DATE:
						case DataType.DT_DBDATE:
						case DataType.DT_DBTIME:
						case DataType.DT_DBTIMESTAMP:
						case DataType.DT_DBTIME2:
						case DataType.DT_DBTIMESTAMP2:
							DateTime dtLeft;
							DateTime dtRight;
							if( fieldOneType == typeof(DateTime) ) {
								dtLeft = (DateTime)fieldOne;
							} else {
								dtLeft = Convert.ToDateTime(fieldOne);
							}
							if( fieldTwoType == typeof(DateTime) ) {
								dtRight = (DateTime)fieldTwo;
							} else {
								dtRight = Convert.ToDateTime(fieldTwo);
							}
							return dtLeft.CompareTo(dtRight);
						case DataType.DT_R4:
							Single fLeft;
							Single fRight;
							if( fieldOneType == typeof(Single) ) {
								fLeft = (Single)fieldOne;
							} else {
								fLeft = Convert.ToSingle(fieldOne);
							}
							if( fieldTwoType == typeof(Single) ) {
								fRight = (Single)fieldTwo;
							} else {
								fRight = Convert.ToSingle(fieldTwo);
							}
							// CompareTo orders NaN below every other value and equal to another
							// NaN, for both float and double. NaN fields therefore sort first
							// instead of failing.
							return fLeft.CompareTo(fRight);
						case DataType.DT_R8:
							Double dblLeft;
							Double dblRight;
							if( fieldOneType == typeof(Double) ) {
								dblLeft = (Double)fieldOne;
							} else {
								dblLeft = Convert.ToDouble(fieldOne);
							}
							if( fieldTwoType == typeof(Double) ) {
								dblRight = (Double)fieldTwo;
							} else {
								dblRight = Convert.ToDouble(fieldTwo);
							}
							return dblLeft.CompareTo(dblRight);
						case DataType.DT_GUID:
							Guid left = (Guid)fieldOne;
							Guid right = (Guid)fieldTwo;
							// SqlGuid compares in SQL Server's uniqueidentifier byte order, not
							// Guid.CompareTo order. Both fields must be Guid; a string or byte[]
							// throws InvalidCastException.
							System.Data.SqlTypes.SqlGuid tmpLeft 
								= new System.Data.SqlTypes.SqlGuid(left);
							System.Data.SqlTypes.SqlGuid tmpRight 
								= new System.Data.SqlTypes.SqlGuid(right);
							return tmpLeft.CompareTo(tmpRight);
						default:
							throw new ArgumentException(
								"Unsupported Data Type for comparison: "+type.ToString());
					}
				} catch (Exception e) {
					if( Debugger.IsAttached ) {
						Debugger.Break();
					}
					throw e;
				}
			}

		} // public class DataTypeComparer

/*==============================================================================
ByteArray

	byte[] manipulation class

==============================================================================*/
		
		public class ByteArray {

			/// <summary>
			/// BinaryWriter writes little-endian with fixed sizes: 1 byte for sbyte, 2 for short, 4
			/// for int, 8 for long or double, and 16 for decimal. ToArray(1) gives {01,00,00,00}.
			/// </summary>
			public static byte[] ToArray(sbyte value) {
				System.IO.MemoryStream buf = new System.IO.MemoryStream();
				System.IO.BinaryWriter wr = new System.IO.BinaryWriter(buf);
				wr.Write(value);
				byte[] array = buf.ToArray();
				buf.Close();
				buf.Dispose();
				return array;
			}

			public static byte[] ToArray(short value) {
				System.IO.MemoryStream buf = new System.IO.MemoryStream();
				System.IO.BinaryWriter wr = new System.IO.BinaryWriter(buf);
				wr.Write(value);
				byte[] array = buf.ToArray();
				buf.Close();
				buf.Dispose();
				return array;
			}

			public static byte[] ToArray(ushort value) {
				System.IO.MemoryStream buf = new System.IO.MemoryStream();
				System.IO.BinaryWriter wr = new System.IO.BinaryWriter(buf);
				wr.Write(value);
				byte[] array = buf.ToArray();
				buf.Close();
				buf.Dispose();
				return array;
			}

			public static byte[] ToArray(int value) {
				System.IO.MemoryStream buf = new System.IO.MemoryStream();
				System.IO.BinaryWriter wr = new System.IO.BinaryWriter(buf);
				wr.Write(value);
				byte[] array = buf.ToArray();
				buf.Close();
				buf.Dispose();
				return array;
			}

			public static byte[] ToArray(uint value) {
				System.IO.MemoryStream buf = new System.IO.MemoryStream();
				System.IO.BinaryWriter wr = new System.IO.BinaryWriter(buf);
				wr.Write(value);
				byte[] array = buf.ToArray();
				buf.Close();
				buf.Dispose();
				return array;
			}

			public static byte[] ToArray(double value) {
				System.IO.MemoryStream buf = new System.IO.MemoryStream();
				System.IO.BinaryWriter wr = new System.IO.BinaryWriter(buf);
				wr.Write(value);
				byte[] array = buf.ToArray();
				buf.Close();
				buf.Dispose();
				return array;
			}

			public static byte[] ToArray(long value) {
				System.IO.MemoryStream buf = new System.IO.MemoryStream();
				System.IO.BinaryWriter wr = new System.IO.BinaryWriter(buf);
				wr.Write(value);
				byte[] array = buf.ToArray();
				buf.Close();
				buf.Dispose();
				return array;
			}

			public static byte[] ToArray(ulong value) {
				System.IO.MemoryStream buf = new System.IO.MemoryStream();
				System.IO.BinaryWriter wr = new System.IO.BinaryWriter(buf);
				wr.Write(value);
				byte[] array = buf.ToArray();
				buf.Close();
				buf.Dispose();
				return array;
			}

			public static byte[] ToArray(decimal value) {
				System.IO.MemoryStream buf = new System.IO.MemoryStream();
				System.IO.BinaryWriter wr = new System.IO.BinaryWriter(buf);
				wr.Write(value);
				byte[] array = buf.ToArray();
				buf.Close();
				buf.Dispose();
				return array;
			}

			public static void Append(ref byte[] array, byte value) {
				// Array.Resize allocates a new array and copies into it, so the ref argument is
				// replaced and every append costs the full length. A null array throws
				// NullReferenceException.
				Array.Resize<byte>(ref array, array.Length + 1);
				array[array.Length -1] = value;
			}

			public static void Append(ref byte[] array, byte[] value) {
				Array.Resize<byte>(ref array, array.Length + value.Length);
				// The new bytes go at the tail, after the old content.
				Array.Copy(value, 0, array, array.Length - value.Length, value.Length);
			}

			public static void Append(ref byte[] array, sbyte value) {
				Append(ref array, ToArray(value));
			}

			public static void Append(ref byte[] array, short value) {
				Append(ref array, ToArray(value));
			}

			public static void Append(ref byte[] array, ushort value) {
				Append(ref array, ToArray(value));
			}

			public static void Append(ref byte[] array, int value) {
				Append(ref array, ToArray(value));
			}
			
			public static void Append(ref byte[] array, long value) {
				Append(ref array, ToArray(value));
			}
			
			public static void Append(ref byte[] array, uint value) {
				Append(ref array, ToArray(value));
			}
			
			public static void Append(ref byte[] array, double value) {
				Append(ref array, ToArray(value));
			}
			
			public static void Append(ref byte[] array, decimal value) {
				Append(ref array, ToArray(value));
			}

			public static void Append(ref byte[] array, char value, 
				System.Text.Encoding Encoding) {
				// A char can encode to more than one byte, e.g. 'é' is two bytes in UTF-8.
				// GetBytes adds no byte-order mark.
				Append(ref array, Encoding.GetBytes(new char[]{value}));
			}

			public static void Append(ref byte[] array, string value, 
				System.Text.Encoding Encoding) {
				Append(ref array, Encoding.GetBytes(value));
			}
		}

/*==============================================================================
Hashing

==============================================================================*/
		public class Hashing {
			public enum HashAlgorithm { 
				Jenkins_One_At_A_Time, 
				Paul_Hsieh_SuperFastHash, 
				Austin_Appleby_Murmur2Hash
			}
			/// <summary>
			/// This setting is static for the whole process. SetHashingAlgorithm changes Hash
			/// results for every caller, hashes made under one algorithm never match another's, and
			/// nothing here locks the switch.
			/// </summary>
			private static HashAlgorithm _hashAlgorithm 
				= HashAlgorithm.Jenkins_One_At_A_Time;

			//	 Implementation of the one-at-a-time hashing algorithm
			//	 in c# with bitwise operators. 

			public static void SetHashingAlgorithm(HashAlgorithm algorithm) {
				_hashAlgorithm = algorithm;
			}

			/// <summary>
			/// All three algorithms return 0 for an empty array, and a null array throws
			/// NullReferenceException.
			/// </summary>
			public static uint Hash( byte[] dataToHash ) {
				uint hash = 0;
				switch(_hashAlgorithm ) {
				case HashAlgorithm.Jenkins_One_At_A_Time:
					hash = JenkinsOneAtATime(dataToHash);
					break;
				case HashAlgorithm.Paul_Hsieh_SuperFastHash:
					hash = SuperFast(dataToHash);
					break;
				case HashAlgorithm.Austin_Appleby_Murmur2Hash:
					hash = Murmur2(dataToHash);
					break;
				}
				// An undefined enum value matches no case and returns 0.
				return hash;
			}

			public static string HashFunctionInformationLink(HashAlgorithm algorithm) {
				switch(algorithm) {
				case HashAlgorithm.Jenkins_One_At_A_Time:
					return "http://one-at-a-time.example/hash.html";
				case HashAlgorithm.Paul_Hsieh_SuperFastHash:
					return "http://superfasthash.example/hash.html";
				case HashAlgorithm.Austin_Appleby_Murmur2Hash:
					return "http://murmurhash.example/";
				default:
					// An undefined algorithm returns "".
					return "";
				}
			}

			private static uint JenkinsOneAtATime(byte[] dataToHash) { 
				uint hash = 0;
				// The uint arithmetic wraps modulo 2^32 in C#'s default unchecked context. A build
				// with overflow checking on would throw OverflowException here and in the other
				// hashes.
				for( int i = 0; i < dataToHash.Length; ++i ) { 
					hash += dataToHash[i]; 
					hash += (hash << 10); 
					hash ^= (hash >> 6); 
				}
				hash += (hash << 3); 
				hash ^= (hash >> 11); 
				hash += (hash << 15); 
				return hash; 
			}

			private static uint SuperFast(byte[] dataToHash) {
				int length = dataToHash.Length;
				if( length == 0 ) return 0;
				// Starting from the length makes inputs that differ only by trailing zero bytes
				// hash differently.
				uint hash = (uint)length;
				// rem counts the tail bytes and length >> 2 the four-byte blocks, so 7 bytes give
				// one block and a 3-byte tail.
				int rem = length & 3;
				length = length >> 2;
				int i = 0;
				uint tmp;

				while( length > 0 ) {	//  Main loop
					// C# evaluates operands left to right, so the first i++ reads the low byte.
					// Each block is read as two little-endian 16-bit halves, and changing this
					// order changes every hash.
					hash += (UInt16)(dataToHash[i++] | (dataToHash[i++] << 8));
					tmp = (uint)((dataToHash[i++] | (dataToHash[i++] << 8)) << 11) ^ hash;
					hash = (hash << 16) ^ tmp;
					hash += (hash >> 11);
					length--;
				}
				switch (rem) {		//  Handle end cases
				case 3:
					hash += (UInt16)(dataToHash[i++] | (dataToHash[i++] << 8));
					hash ^= hash << 16;
					hash ^= ((uint)dataToHash[i]) << 18;
					hash += hash >> 11;
					break;
				case 2:
					hash += (UInt16)(dataToHash[i++] | (dataToHash[i] << 8));
					hash ^= hash << 11;
					hash += hash >> 17;
					break;
				case 1:
					hash += dataToHash[i];
					hash ^= hash << 10;
					hash += hash >> 1;
					break;
				}
				//  Force "avalanching" of the low bits since the Intel flag doesn't do it.
				hash ^= hash << 3;
				hash += hash >> 5;
				hash ^= hash << 4;
				hash += hash >> 17;
				hash ^= hash << 25;
				hash += hash >> 6;
				return hash;
			}

			private static uint Murmur2(byte[] dataToHash) {
				// The seed is fixed. Changing it changes every Murmur2 result, including any value
				// already stored or compared.
				return Murmur2(dataToHash, 0xC58F1A7B);
			}

			//   'm' and 'r' are mixing constants generated offline.
			//   They're not really 'magic', they just happen to work well.
			private const uint m = 0x5bd1e995;
			private const int r = 24;
			//   Initialize the hash to a 'random' value
			//   Mix 4 bytes at a time into the hash
			//   Handle the last few bytes of the input array
			//   Do a few final mixes of the hash to ensure the last few
			//   bytes are well-incorporated. 
			private static uint Murmur2(byte[] dataToHash, uint seed) {
				int length = dataToHash.Length;
				if( length == 0 ) return 0;
				// Mixing the length into the seed separates inputs that differ only by trailing
				// zero bytes.
				uint hash = seed ^ (uint)length;
				int i = 0;
				uint tmp;
				// Blocks are read little-endian, byte0 | byte1<<8 | byte2<<16 | byte3<<24. 6 bytes
				// give one block and a 2-byte tail.
				while( length >= 4 ) {
				  //	 Mix 4 bytes at a time into the hash
				  tmp = (uint)(dataToHash[i++] 
					| (dataToHash[i++] << 8) 
					| (dataToHash[i++] << 16) 
					| (dataToHash[i++] << 24));

				  tmp *= m;
				  tmp ^= tmp >> r;
				  tmp *= m;

				  hash *= m;
				  hash ^= tmp;
				  length -= 4;
				}
				//   Handle the last few bytes of the input array
				switch (length) {
				case 3:
					// The tail bytes are shifted by 0, 8 and 16 in input order, the same
					// little-endian order as the blocks.
					hash ^= (uint)(dataToHash[i++] | (dataToHash[i++] << 8));
					hash ^= ((uint)dataToHash[i]) << 16;
					hash *= m;
					break;
				case 2:
					hash ^= (uint)(dataToHash[i++] | (dataToHash[i] << 8));
					hash *= m;
					break;
				case 1:
					hash ^= dataToHash[i];
					hash *= m;
					break;
				}

				//   Do a few final mixes of the hash to ensure the last few
				//   bytes are well-incorporated. 

				hash ^= hash >> 13;
				hash *= m;
				hash ^= hash >> 15;
				return hash;
			}

		} 

/*==============================================================================
EnumEx

==============================================================================*/
		public class EnumEx {
			/// <summary>
			/// Underscores become spaces for display. Parse and ParseArray turn spaces back into
			/// underscores, so "DT STR" parses to DT_STR.
			/// </summary>
			public static string GetEnumName(Type enumType) {
				return enumType.Name.Replace('_', ' ');
			}

			public static string[] GetNames(Type enumType) {
				string[] names = Enum.GetNames(enumType);
				string[] namesWithoutUnderscores = new string[names.Length];
				for( int i = 0; i < names.Length; i++ ) {
					namesWithoutUnderscores[i] = names[i].Replace('_', ' ');
				}
				return namesWithoutUnderscores;
			}

			public static string GetName(object enumValue) {
				if( enumValue is Enum ) {
					return enumValue.ToString().Replace('_', ' ');
				} else {
					throw new ArgumentException(
						"Non-enum passed to GetName", 
						"enumValue"
						);
				}
			}
			
			/// <summary>
			/// A null array gives an empty result. The result is an object[] of boxed enum values
			/// typed as Array, so casting it to an enum array type throws; cast the items one by
			/// one.
			/// </summary>
			public static Array ParseArray(Type enumType, string[] stringValues) {
				int count = 0;
				if( stringValues != null ) {
					count = stringValues.Length;
				}
				object[] enumValues = new object[count];
				for( int i = 0; i < enumValues.Length; i++ ) {
					enumValues[i] = Enum.Parse(enumType, 
						stringValues[i].Replace(' ', '_')
						);
				}
				return enumValues;
			}
			
			public static object Parse(Type enumType, string stringValue) {
				// Enum.Parse is case-sensitive, accepts numeric strings, and throws
				// ArgumentException for unknown names.
				return Enum.Parse(enumType, 
					stringValue.Replace(' ', '_')
					);
			}
		}

/*==============================================================================
Variables
==============================================================================*/
		public class Variables {

			/// <summary>
			/// Null is returned whenever loadErrorOccurred is set. The flag and the message are
			/// only ever set, never cleared.
			/// </summary>
			public static string ReadVariableAsString(IDTSVariableDispenser100 variableDispenser, string variableName,
				ref bool loadErrorOccurred, ref string loadErrorMessage) {

				string value = null;

				if( !variableDispenser.Contains(variableName) ) {
					loadErrorOccurred = true;
					loadErrorMessage = "'"+variableName+"' - variable not found in package.";
				} else {  // variable exists
					IDTSVariables100 variable = null;
					try {
						variableDispenser.LockOneForRead(variableName, ref variable);
					} catch {
						loadErrorOccurred = true;
						loadErrorMessage = "Unable to lock variable '"+variableName+"' for reading.";
					}
					if( variable != null ) { //  1. variable locked
						// Only variables whose variant type maps to TypeCode.String are read;
						// other types set the error and return null.
						if( DtsConvert.TypeCodeFromVarType((ushort)variable[0].DataType) != TypeCode.String ) {
							loadErrorOccurred = true;
							loadErrorMessage = "The variable "+variableName+" is not a String.";
						} else {
							if( variable.Count != 1 ) {
								loadErrorOccurred = true;
								loadErrorMessage = "Multiple variables matched '"+variableName+"' - unable to read.";
							} else {
								value = (string)variable[0].Value;
							}
						}
					} //  1. variable locked
					if( variable != null ) {
						// Unlock runs on every path once the lock succeeded, so a failed type or
						// count check does not leave the variable locked.
						variable.Unlock();
					}
				} // variable exists
				return value;
			}

			public static void WriteVariable(IDTSVariableDispenser100 variableDispenser, string variableName, object variableValue,
				ref bool writeErrorOccurred, ref string writeErrorMessage) {

				if( variableDispenser.Contains(variableName) ) {
					IDTSVariables100 variable = null;
					try {
						variableDispenser.LockOneForWrite(variableName, ref variable);
					} catch {
						writeErrorOccurred = true;
						writeErrorMessage = "Unable to lock variable '"+variableName+"' for writing.";
					}
					if( variable != null ) {   //  1. lock successful
						if( variable.Count != 1 ) {
							writeErrorOccurred = true;
							writeErrorMessage = "Multiple variables matched '"+variableName+"' - unable to write.";
						} else {
							// The value is assigned as given; nothing here checks it against the
							// variable's type.
							variable[0].Value = variableValue;
						}
					}   //  1. lock successful
					if( variable != null ) {
						variable.Unlock();
					}
				} else {
					writeErrorOccurred = true;
					writeErrorMessage = "Variable '"+variableName+"' does not exist.";
				}
			}
		}

/*==============================================================================
VariableListConverter

		//	How to hook this up ...
		[TypeConverter(typeof(DalnoLin.SSIS.SSISUtility.VariableListConverter))]
		public string MyVariableName { ... }

==============================================================================*/
		public class VariableListConverter : StringConverter {
			/// <summary>
			/// When the context is missing, a placeholder string is returned as the only choice.
			/// The edited object must expose a public TaskHost property named "PipelineTask".
			/// System variables are skipped, and names use QualifiedName, e.g. "User::Counter".
			/// </summary>
			public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
				if( context == null ) {
					return new TypeConverter.StandardValuesCollection(
						new string[] {"null context"});
				}
				if( context.Instance == null ) {
					return new TypeConverter.StandardValuesCollection(
						new string[] {"null context instance"});
				}
				Type runtimeType = context.Instance.GetType();

				PropertyInfo property = runtimeType.GetProperty("PipelineTask", typeof(TaskHost));
				if( property == null ) {
					return new TypeConverter.StandardValuesCollection(
						new string[] {"null task host prop"});
				}
				TaskHost th = property.GetValue(context.Instance, null) as TaskHost;
				List<string> vars = new List<string>();
				//  Blank should be the first option since it's not required
				vars.Add("");
				foreach( Variable var in th.Variables ) {
					if( !var.SystemVariable ) {
						vars.Add(var.QualifiedName);
					}
				}
				// "" sorts before every non-empty string, so the blank option stays first after
				// Sort.
				vars.Sort();
				return new TypeConverter.StandardValuesCollection(vars);
			}
			/// <summary>
			/// This makes the list exclusive: only listed names can be chosen, so a variable
			/// removed from the package drops out.
			/// </summary>
			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
				return true;
			}
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
				return true;
			}
		} // VariableListConverter : StringConverter 

/*==============================================================================
Messaging

	FireError		- stop what you're doing, you have fatal errors that must be fixed.
	FireWarning		- we're going to continue, but something isn't quite right.
	FireInformation - this is a "just so you know" message, but it's not worth
					  yelling about.

	Also note that information messages are throttled so that message counts
	don't become unmanagable.
==============================================================================*/
		public class Messaging {
			/// <summary>
			/// The table is static and keyed by exact message text, so the throttle is shared by
			/// every component in the process. Once the runtime returns fireAgain false for a text,
			/// that text is not posted again by anyone. A text with different numbers in it counts
			/// as new. Entries are never removed.
			/// </summary>
			private static Hashtable _warningsFireAgain = Hashtable.Synchronized(new Hashtable());

			public static void PostError(IDTSComponentMetaData100 componentMetaData, string message) {
				bool cancel = false;
				// The cancel result is discarded. Error code 0 and an empty help file are used for
				// every message.
				componentMetaData.FireError(0, componentMetaData.Name, message, "", 0, out cancel);
				return;
			}

			public static void PostWarning(IDTSComponentMetaData100 componentMetaData, string message) {
				componentMetaData.FireWarning(0, componentMetaData.Name, message, "", 0);
				return;
			}

			public static void PostInformation(IDTSComponentMetaData100 componentMetaData, string message) {
				// A missing entry means the text has never been posted.
				if( _warningsFireAgain[message] == null 
					|| (bool)_warningsFireAgain[message] == true ) {
					bool fireAgain  = true;
					componentMetaData.FireInformation(0, componentMetaData.Name, message, "", 0, ref fireAgain);
					_warningsFireAgain[message] = fireAgain;
				}
			}
		} // public class Messaging 

/*==============================================================================
ConnectionPool

	Use the ConnectionPool class to get two critical functionalities associated 
	with managing a finite set of database connections in an SSIS environment. 
	First, it lets you limit the total # of connections that are active on the 
	database simulatneously. This can be critical when doing heavy lookup activity 
	through SSIS - and will prevent you from crippling performance of the datamart.
	Second, it allows for concurrency within a pipeline since each thread will be 
	able to lookup data for itself.

	The biggest caveat with this approach is that your connection creator 
	function must replicate the account credentials used by SSIS.

==============================================================================*/

		public class ConnectionPool {
			public delegate IDbConnection IDbConnectionCreator(object transaction);
			private IDbConnectionCreator _creator;  //  function delegate
			private bool _acquired;
			private IDbConnection[] _connections;
			private bool[] _connectionsInUse;
			private readonly object _lock = new object();

			//  Create a pool of a given size.
			#region ConnectionPool
			public ConnectionPool(int size, IDbConnectionCreator connectionCreator) {
				_creator = connectionCreator;
				_connections = new IDbConnection[size];
				_connectionsInUse = new bool[size];
				_acquired = false;
				//  zero out the client objects
				for( int i = 0; i < size; i++ ) {
					_connections[i] = null;
					_connectionsInUse[i] = false;
				}
			} 
			#endregion

			public bool HasPoolBeenAcquired { 
				get { return _acquired; } 
			}

			//  This function inserts valid connection objects into each of the
			//  client slots. Generally this should be wrapped in a try/finally
			//  block where the ReleasePool() call ends up in the finally clause.
			#region AcquirePool
			public void AcquirePool(object transaction) {
				lock(_lock) {
					_acquired = true;
					for( int i = 0; i < _connections.Length; i++ ) {
						// The creator is called once per slot with the same transaction argument,
						// inside the lock. Other pool calls wait until every connection is
						// created.
						_connections[i] = _creator(transaction);
					}
				}
			} 
			#endregion

			#region ReleasePool
			public void ReleasePool() {
				lock(_lock) {
					if( _acquired ) {
						for( int i = 0; i < _connections.Length; i++ ) {
							// Only open connections are closed and cleared; closed ones keep their
							// slot object. In-use flags are not reset, so connections already
							// handed out keep their slots.
							if( _connections[i] != null 
								&& _connections[i].State == ConnectionState.Open ) {
								_connections[i].Close();
								_connections[i] = null;
							}
						}
						_acquired = false;
					}
				}
			}
			#endregion

			// This searches for an available connection and dedicates it to the caller.
			#region UseAConnection
			public PooledConnection UseAConnection() {
				// This blocks, polling every 50 ms, until a slot is free, with no timeout. The
				// first free slot in index order is taken. Before AcquirePool, or after a slot was
				// cleared by ReleasePool, the slot holds null and Connection is null.
				PooledConnection conn = null;
				while( conn == null ) {
					lock(_lock) {
						for( int i = 0; i < _connectionsInUse.Length; i++ ) {
							if( _connectionsInUse[i] == false ) {
								conn = new PooledConnection(i, this, _connections[i]);
								_connectionsInUse[i] = true;
								break;
							}
						}
					}
					//  just wait moment if none found
					if( conn == null ) {
						System.Threading.Thread.Sleep(50);
					}
				}
				return conn;
			}
			#endregion

			#region StopUsingAConnection
			/// <summary>
			/// Any caller can free any slot by number. PooledConnection.Dispose calls this, so
			/// wrapping the connection in using returns the slot.
			/// </summary>
			public void StopUsingAConnection(int connectionNumber) {
				lock(_lock) {
					_connectionsInUse[connectionNumber] = false;
				}
			}
			#endregion

			#region PooledConnection
			public class PooledConnection : IDisposable {

				private int _myConnectionNumber;
				private ConnectionPool _parentPool;
				private IDbConnection _connection;

				public PooledConnection(int connectionNumber, 
						ConnectionPool parentPool, IDbConnection connection) {
					_myConnectionNumber = connectionNumber;
					_parentPool = parentPool;
					_connection = connection;
				}

				#region public IDbConnection Connection
				public IDbConnection Connection {
					get { return _connection; }
				} 
				#endregion

				#region IDisposable Members
				/// <summary>
				/// Dispose returns the slot to the pool and leaves the connection open for the next
				/// user.
				/// </summary>
				public void Dispose() {
					_parentPool.StopUsingAConnection(_myConnectionNumber);
				}
				#endregion
			} 
			#endregion
		}

/*==============================================================================
PerformanceProfiler
==============================================================================*/
		public class PerformanceProfiler {
			private class PerformanceProfilerTime {
				private long _start;
				private long _end;
				public PerformanceProfilerTime() {
					_start = 0;
					_end = 0;
				}
				public long Start {
					get { return _start; }
				}
				public long End {
					get { return _end; }
				}
				public long Elapsed {
					get { return _end - _start; }
				}
				public void SetEnd(long end) {
					_end = end;
				}
				public void SetStart(long start) {
					_start = start;
				}
			}

			private static readonly object _lock = new object();
			private static Hashtable _gates = new Hashtable();
			private static long _start = Stopwatch.GetTimestamp();

			/// <summary>
			/// Each MarkStart adds a new entry under the name and returns its position. Pass that
			/// index to MarkEnd with the same name. Times are Stopwatch ticks.
			/// </summary>
			public static int MarkStart(string name) {
				int index = 0;
				lock( _lock ) {
					List<PerformanceProfilerTime> times = (List<PerformanceProfilerTime>)_gates[name];
					if( times == null ) {
						times = new List<PerformanceProfilerTime>();
						_gates[name] = times;
					}
					PerformanceProfilerTime time = new PerformanceProfilerTime();
					times.Add(time);
					index = times.Count - 1;
					time.SetStart(Stopwatch.GetTimestamp());
				}
				return index;
			}

			public static void MarkEnd(string name, int index) {
				long end = Stopwatch.GetTimestamp();
				// An unknown name throws ArgumentException, and an index never returned for that
				// name throws ArgumentOutOfRangeException.
				List<PerformanceProfilerTime> times = (List<PerformanceProfilerTime>)_gates[name];
				if( times == null ) {
					if( Debugger.IsAttached ) Debugger.Break();
					throw new ArgumentException("Performance gate '"+name+"' does not exist");
				}
				PerformanceProfilerTime time = times[index];
				time.SetEnd(end);
			}

			public static double GateAverageTime(string name) {
				List<PerformanceProfilerTime> times = (List<PerformanceProfilerTime>)_gates[name];
				long total = 0;
				for( int i = 0; i < times.Count; i++ ) {
					total += times[i].Elapsed;
				}
				// This converts ticks to milliseconds. With Frequency 10,000,000, entries of
				// 20,000 and 40,000 ticks give 60,000 × 1000 / 2 / 10,000,000 = 3 ms. An unknown
				// name throws NullReferenceException.
				return total * 1000d / times.Count / Stopwatch.Frequency;
			}
			public static double GateMaxTime(string name) {
				List<PerformanceProfilerTime> times = (List<PerformanceProfilerTime>)_gates[name];
				long total = 0;
				for( int i = 0; i < times.Count; i++ ) {
					total = Math.Max(total, times[i].Elapsed);
				}
				// The maximum starts from 0 and uses the same tick-to-millisecond conversion as
				// the average.
				return total * 1000d / Stopwatch.Frequency;
			}

		}

	}	//	SSISUtility
} 	//	DalnoLin.SSIS
