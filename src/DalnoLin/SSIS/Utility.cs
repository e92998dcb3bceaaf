using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;

using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using StringHashtable = DalnoLin.SSIS.SSISUtility.StringHashtable;



namespace DalnoLin.SSIS
{
	// A few notes: Inside the base class are static functions that implement the code from the design guide.
	// The implementation of the CustomProperty nested class is not complete.  It only supports the
	// defined data types from the design guide, plus List<string>.
	// The class VariableListConverter is designed to be used as a TypeConverter.  It will
	// use the TaskHost to get a list of variables.
	public class Utility
	{
		/// <summary>
		/// Maps each information message text to the last fireAgain answer the host gave for it.
		/// The table is static and synchronized, so the answer is shared by every component and
		/// thread in the process for as long as the process runs.
		/// </summary>
		private static Hashtable _warningsFireAgain = Hashtable.Synchronized(new Hashtable());

		#region Error Messages

		/// <summary>
		/// Asks the component metadata to describe the HRESULT carried by a COMException. If Err is
		/// not a COMException, the cast yields null and the property access throws; if the lookup
		/// itself fails, the catch falls back to the exception's own message, so the method returns
		/// text rather than throwing.
		/// </summary>
		public static string GetSSISErrorMessage(IDTSComponentMetaData100 md, Exception Err)
		{
			try
			{
				COMException comException = Err as COMException;
				string description = md.GetErrorDescription(comException.ErrorCode);
				return description;
			}
			catch
			{
				return Err.Message;
			}
		}

		/// <summary>
		/// Pulls an HRESULT out of free text and asks the metadata for its description. For
		/// example, text containing "0x80000001" yields the hex "80000001", which Convert.ToInt32
		/// with base 16 reads as two's complement, giving -2147483647.
		/// </summary>
		public static string GetSSISErrorMessage(IDTSComponentMetaData100 md, string errMsg)
		{
			try
			{
				// Only the first "0x" in the message is used, even when the text holds several
				// codes.
				int hexStart = errMsg.IndexOf("0x");
				if (hexStart >= 0 && errMsg.Length > hexStart + 2)
				{
					// The length check only guarantees one character after "0x", while Substring
					// needs eight. With fewer than eight, Substring throws, and the catch below
					// returns the message unchanged, as it also does for non-hex characters.
					string hexCode = errMsg.Substring(hexStart + 2, 8);
					int errorCode = Convert.ToInt32(hexCode, 16);
					return md.GetErrorDescription(errorCode);
				}
				// Text with no "0x" marker is returned as it was passed in.
				return errMsg;
			}
			catch
			{
				return errMsg;
			}
		}

		#endregion

		#region Byte Array Helpers

		/// <summary>
		/// Each ToArray overload writes the value through a BinaryWriter and returns the stream
		/// bytes. The layout is little-endian, with one byte for sbyte, two for short and ushort,
		/// four for int and uint, eight for long, ulong and double, and sixteen for decimal. For
		/// example, ToArray(258) gives {2,1,0,0}.
		/// </summary>
		public static byte[] ToArray(sbyte value)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(value);
				return stream.ToArray();
			}
		}

		public static byte[] ToArray(short value)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(value);
				return stream.ToArray();
			}
		}

		public static byte[] ToArray(ushort value)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(value);
				return stream.ToArray();
			}
		}

		public static byte[] ToArray(int value)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(value);
				return stream.ToArray();
			}
		}

		public static byte[] ToArray(uint value)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(value);
				return stream.ToArray();
			}
		}

		public static byte[] ToArray(double value)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(value);
				return stream.ToArray();
			}
		}

		public static byte[] ToArray(long value)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(value);
				return stream.ToArray();
			}
		}

		public static byte[] ToArray(ulong value)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(value);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// BinaryWriter writes the decimal as its four 32-bit parts (low, mid, high, then flags
		/// with the scale and sign), which gives 16 bytes.
		/// </summary>
		public static byte[] ToArray(decimal value)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(value);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Grows the array by one and stores the byte in the new last slot. Array.Resize allocates
		/// a new array and copies the old one each call, so appending in a loop costs time
		/// proportional to the square of the final length. The ref parameter is needed because the
		/// caller's variable must point at the new array.
		/// </summary>
		public static void Append(ref byte[] array, byte value)
		{
			Array.Resize<byte>(ref array, array.Length + 1);
			array[array.Length - 1] = value;
		}

		/// <summary>
		/// Resizes to the combined length, then copies value into the tail. For example, appending
		/// {9,8} to {1,2,3} resizes to 5 and copies into indexes 3 and 4, giving {1,2,3,9,8}. A
		/// null array or value throws.
		/// </summary>
		public static void Append(ref byte[] array, byte[] value)
		{
			Array.Resize<byte>(ref array, array.Length + value.Length);
			Array.Copy(value, 0, array, array.Length - value.Length, value.Length);
		}

		/// <summary>
		/// The typed Append overloads all convert the value through the matching ToArray and append
		/// those bytes. For example, appending the int 258 to {1,2} gives {1,2,2,1,0,0}.
		/// </summary>
		public static void Append(ref byte[] array, sbyte value)
		{
			Append(ref array, ToArray(value));
		}

		public static void Append(ref byte[] array, short value)
		{
			Append(ref array, ToArray(value));
		}

		public static void Append(ref byte[] array, ushort value)
		{
			Append(ref array, ToArray(value));
		}

		public static void Append(ref byte[] array, int value)
		{
			Append(ref array, ToArray(value));
		}

		public static void Append(ref byte[] array, long value)
		{
			Append(ref array, ToArray(value));
		}

		public static void Append(ref byte[] array, uint value)
		{
			Append(ref array, ToArray(value));
		}

		public static void Append(ref byte[] array, double value)
		{
			Append(ref array, ToArray(value));
		}

		public static void Append(ref byte[] array, decimal value)
		{
			Append(ref array, ToArray(value));
		}

		/// <summary>
		/// Encodes the single character with the given encoding, so the byte count depends on it:
		/// one byte for an ASCII character in UTF-8 and two in UTF-16.
		/// </summary>
		public static void Append(ref byte[] array, char value, Encoding Encoding)
		{
			Append(ref array, Encoding.GetBytes(new char[] { value }));
		}

		/// <summary>
		/// The string is encoded as a whole with the given encoding and appended. No length prefix
		/// or terminator is written, so a reader cannot find where the string ends from these bytes
		/// alone.
		/// </summary>
		public static void Append(ref byte[] array, string value, Encoding Encoding)
		{
			Append(ref array, Encoding.GetBytes(value));
		}

		/// <summary>
		/// Computes Bob Jenkins' one-at-a-time hash over the bytes. Each byte is added and mixed
		/// with a shift-left-add and a shift-right-xor, then three final steps spread the bits. The
		/// arithmetic is on a signed int, so additions wrap in the default unchecked context and
		/// right shifts carry the sign bit. An empty array returns 0, because every step then works
		/// on zero.
		/// </summary>
		public static int jenkins_one_at_a_time_hash(byte[] key)
		{
			int hash = 0;
			for (int index = 0; index < key.Length; ++index)
			{
				hash += key[index];
				hash += hash << 10;
				hash ^= hash >> 6;
			}
			// The final avalanche runs once after the loop, so every input byte affects all of the
			// output bits.
			hash += hash << 3;
			hash ^= hash >> 11;
			hash += hash << 15;
			return hash;
		}

		#endregion

		#region Environment and Events

		/// <summary>
		/// Counts the CPUs the process may run on by turning the affinity mask into a binary string
		/// and counting its '1' characters. For example, a mask of 11 becomes "1011", removing the
		/// zeros leaves "111", and the result is 3.
		/// </summary>
		public static int GetNumberOfProcessorCores()
		{
			long affinity = Process.GetCurrentProcess().ProcessorAffinity.ToInt64();
			int cores = Convert.ToString(affinity, 2).Replace("0", "").Length;
			// Clamps the result to at least one, so callers can divide work by it without a zero
			// check.
			return Math.Max(1, cores);
		}

		/// <summary>
		/// Fires an error event with error code 0 and no help file, and uses the component's name
		/// as the subcomponent. The cancel flag the host returns is ignored.
		/// </summary>
		public static void PostError(IDTSComponentMetaData100 componentMetaData, string message)
		{
			bool cancel = false;
			componentMetaData.FireError(0, componentMetaData.Name, message, "", 0, out cancel);
		}

		public static void PostWarning(IDTSComponentMetaData100 componentMetaData, string message)
		{
			componentMetaData.FireWarning(0, componentMetaData.Name, message, "", 0);
		}

		/// <summary>
		/// Fires an information event unless the host has earlier answered fireAgain = false for
		/// the same message text. After that answer, later calls with that exact text are skipped
		/// for the rest of the process, across all components.
		/// </summary>
		public static void PostInformation(IDTSComponentMetaData100 componentMetaData, string message)
		{
			// A missing entry reads as null, so the first posting of any message is always fired.
			if (_warningsFireAgain[message] == null || (bool)_warningsFireAgain[message])
			{
				bool fireAgain = true;
				componentMetaData.FireInformation(0, componentMetaData.Name, message, "", 0, ref fireAgain);
				// Stores the host's answer so the check above can suppress repeats. Two threads
				// racing on a new message may both fire before either stores its answer.
				_warningsFireAgain[message] = fireAgain;
			}
		}

		#endregion

		#region Data Type Comparison

		/// <summary>
		/// Compares a schema row against a wanted type, reading its DataType, CharacterLength,
		/// NumericPrecision and NumericScale columns. Each of those columns must hold the exact
		/// boxed type being unboxed, or the cast throws. A null row returns -1 with a message
		/// instead of throwing.
		/// </summary>
		public static int CompareDataTypes(DataRow schemaColumn, DataType dataType, int length, int precision, int scale, CompareDataTypesStrictness strictness, out string compareProblem)
		{
			if (schemaColumn == null)
			{
				compareProblem = "column doesn't exist.";
				return -1;
			}

			DataType schemaDataType = (DataType)schemaColumn["DataType"];
			int schemaLength = (int)schemaColumn["CharacterLength"];
			int schemaPrecision = 0;
			int schemaScale = 0;
			int schemaCodePage = 0;

			// For DT_STR rows the NumericScale column is read as a code page, and precision and
			// scale stay 0. Otherwise precision and scale come from the numeric columns.
			if (schemaDataType == DataType.DT_STR)
			{
				schemaCodePage = (int)schemaColumn["NumericScale"];
			}
			else
			{
				schemaPrecision = (int)schemaColumn["NumericPrecision"];
				schemaScale = (int)schemaColumn["NumericScale"];
			}

			// Code page is passed as 0 on both sides, so the code-page step of the full comparison
			// finds no difference for schema rows.
			return CompareDataTypes(schemaDataType, schemaLength, schemaPrecision, schemaScale, 0, dataType, length, precision, scale, 0, strictness, out compareProblem);
		}

		/// <summary>
		/// Compares two virtual input columns on all five attributes. A missing column on either
		/// side gives -1 and "column doesn't exist.".
		/// </summary>
		public static int CompareDataTypes(IDTSVirtualInputColumn100 inputOne, IDTSVirtualInputColumn100 inputTwo, CompareDataTypesStrictness strictness, out string compareProblem)
		{
			if (inputOne == null || inputTwo == null)
			{
				compareProblem = "column doesn't exist.";
				return -1;
			}

			return CompareDataTypes(inputOne.DataType, inputOne.Length, inputOne.Precision, inputOne.Scale, inputOne.CodePage, inputTwo.DataType, inputTwo.Length, inputTwo.Precision, inputTwo.Scale, inputTwo.CodePage, strictness, out compareProblem);
		}

		/// <summary>
		/// Compares only type and length. Precision, scale and code page go through as zeros and so
		/// always match.
		/// </summary>
		public static int CompareDataTypes(IDTSVirtualInputColumn100 vColumn, DataType dataType, int length, CompareDataTypesStrictness strictness, out string compareProblem)
		{
			if (vColumn == null)
			{
				compareProblem = "column doesn't exist.";
				return -1;
			}

			return CompareDataTypes(vColumn.DataType, vColumn.Length, dataType, length, strictness, out compareProblem);
		}

		public static int CompareDataTypes(IDTSVirtualInputColumn100 vColumn, DataType dataType, int length, int precision, int scale, int codePage, CompareDataTypesStrictness strictness, out string compareProblem)
		{
			if (vColumn == null)
			{
				compareProblem = "column doesn't exist.";
				return -1;
			}

			return CompareDataTypes(vColumn.DataType, vColumn.Length, vColumn.Precision, vColumn.Scale, vColumn.CodePage, dataType, length, precision, scale, codePage, strictness, out compareProblem);
		}

		/// <summary>
		/// Type-and-length form of the full comparison, with zeros for the other attributes.
		/// </summary>
		public static int CompareDataTypes(DataType dataType1, int length1, DataType dataType2, int length2, CompareDataTypesStrictness strictness, out string compareProblem)
		{
			return CompareDataTypes(dataType1, length1, 0, 0, 0, dataType2, length2, 0, 0, 0, strictness, out compareProblem);
		}

		/// <summary>
		/// Checks type, then length, precision, scale and code page in that order, and stops at the
		/// first attribute that differs. Returns 0 with an empty compareProblem on a match.
		/// Otherwise it returns the CompareTo sign of the failing attribute and sets a readable
		/// reason, so callers should test against zero rather than rely on the sign's meaning.
		/// </summary>
		public static int CompareDataTypes(DataType dataType1, int length1, int precision1, int scale1, int codePage1, DataType dataType2, int length2, int precision2, int scale2, int codePage2, CompareDataTypesStrictness strictness, out string compareProblem)
		{
			int result = 0;
			compareProblem = "";

			// Enum CompareTo orders by the DataType numeric values, so a nonzero result only means
			// the types differ.
			result = dataType1.CompareTo(dataType2);
			if (result != 0)
			{
				// Only Loose treats DT_STR and DT_WSTR as one type, and DT_DECIMAL and DT_NUMERIC
				// as one type. Superset, like Strict, needs the exact type.
				if (strictness == CompareDataTypesStrictness.Loose)
				{
					if ((dataType1 == DataType.DT_STR || dataType1 == DataType.DT_WSTR)
						&& (dataType2 == DataType.DT_STR || dataType2 == DataType.DT_WSTR))
					{
						result = 0;
					}
					else if ((dataType1 == DataType.DT_DECIMAL || dataType1 == DataType.DT_NUMERIC)
						&& (dataType2 == DataType.DT_DECIMAL || dataType2 == DataType.DT_NUMERIC))
					{
						result = 0;
					}
				}

				if (result != 0)
				{
					compareProblem = "Type is " + dataType1.ToString() + " not " + dataType2.ToString();
				}
			}

			if (result == 0)
			{
				// Once the types agree, lengths are compared. Strict needs them equal. Superset
				// and Loose accept a first length larger than the second: lengths 50 and 30 pass,
				// while 30 and 50 fail with "Length should be 30 or shorter, not 50".
				result = length1.CompareTo(length2);
				if (result != 0)
				{
					if (strictness == CompareDataTypesStrictness.Strict)
					{
						compareProblem = "Length is " + length1.ToString() + " not " + length2.ToString();
					}
					else if (length1 > length2)
					{
						result = 0;
					}
					else
					{
						compareProblem = "Length should be " + length1.ToString() + " or shorter, not " + length2.ToString();
					}
				}
			}

			// Precision, scale and code page need exact equality whatever the strictness, so Loose
			// still rejects DT_DECIMAL(18,2) against DT_NUMERIC(18,4) at the scale step.
			if (result == 0)
			{
				result = precision1.CompareTo(precision2);
				if (result != 0)
				{
					compareProblem = "Precision is " + precision1.ToString() + " not " + precision2.ToString();
				}
			}

			if (result == 0)
			{
				result = scale1.CompareTo(scale2);
				if (result != 0)
				{
					compareProblem = "Scale is " + scale1.ToString() + " not " + scale2.ToString();
				}
			}

			if (result == 0)
			{
				result = codePage1.CompareTo(codePage2);
				if (result != 0)
				{
					compareProblem = "Code page is " + codePage1.ToString() + " not " + codePage2.ToString();
				}
			}

			return result;
		}

		/// <summary>
		/// Orders two field values of the given SSIS type. Null sorts before any value and two
		/// nulls are equal. Each side is unboxed directly when it already has the CLR type for that
		/// DataType and otherwise goes through Convert, so for example a string "5" compares as 5
		/// under DT_I4. Unsupported types throw ArgumentException.
		/// </summary>
		public static int CompareFields(DataType type, object fieldOne, object fieldTwo, bool ignoreLeadingAndTrailingSpaces, bool ignoreCase, CultureInfo culture)
		{
			if (fieldOne == null && fieldTwo == null)
				return 0;
			if (fieldOne == null)
				return -1;
			if (fieldTwo == null)
				return 1;

			try
			{
				switch (type)
				{
					case DataType.DT_BOOL:
						{
							bool valueOne = fieldOne is bool ? (bool)fieldOne : Convert.ToBoolean(fieldOne);
							bool valueTwo = fieldTwo is bool ? (bool)fieldTwo : Convert.ToBoolean(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					// Currency, decimal and numeric all compare as System.Decimal.
					case DataType.DT_CY:
					case DataType.DT_DECIMAL:
					case DataType.DT_NUMERIC:
						{
							decimal valueOne = fieldOne is decimal ? (decimal)fieldOne : Convert.ToDecimal(fieldOne);
							decimal valueTwo = fieldTwo is decimal ? (decimal)fieldTwo : Convert.ToDecimal(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					// All date and time types compare as DateTime, so the time-only and
					// offset-free variants share one ordering.
					case DataType.DT_DATE:
					case DataType.DT_DBDATE:
					case DataType.DT_DBTIME:
					case DataType.DT_DBTIMESTAMP:
					case DataType.DT_DBTIME2:
					case DataType.DT_DBTIMESTAMP2:
						{
							DateTime valueOne = fieldOne is DateTime ? (DateTime)fieldOne : Convert.ToDateTime(fieldOne);
							DateTime valueTwo = fieldTwo is DateTime ? (DateTime)fieldTwo : Convert.ToDateTime(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					// DT_FILETIME compares as its raw 64-bit unsigned value.
					case DataType.DT_UI8:
					case DataType.DT_FILETIME:
						{
							ulong valueOne = fieldOne is ulong ? (ulong)fieldOne : Convert.ToUInt64(fieldOne);
							ulong valueTwo = fieldTwo is ulong ? (ulong)fieldTwo : Convert.ToUInt64(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					// DT_I1 always goes through Convert.ToSByte, which also accepts a boxed sbyte.
					case DataType.DT_I1:
						return Convert.ToSByte(fieldOne).CompareTo(Convert.ToSByte(fieldTwo));

					case DataType.DT_UI1:
						{
							byte valueOne = fieldOne is byte ? (byte)fieldOne : Convert.ToByte(fieldOne);
							byte valueTwo = fieldTwo is byte ? (byte)fieldTwo : Convert.ToByte(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					case DataType.DT_I2:
						{
							short valueOne = fieldOne is short ? (short)fieldOne : Convert.ToInt16(fieldOne);
							short valueTwo = fieldTwo is short ? (short)fieldTwo : Convert.ToInt16(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					case DataType.DT_I4:
						{
							int valueOne = fieldOne is int ? (int)fieldOne : Convert.ToInt32(fieldOne);
							int valueTwo = fieldTwo is int ? (int)fieldTwo : Convert.ToInt32(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					case DataType.DT_I8:
						{
							long valueOne = fieldOne is long ? (long)fieldOne : Convert.ToInt64(fieldOne);
							long valueTwo = fieldTwo is long ? (long)fieldTwo : Convert.ToInt64(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					case DataType.DT_R4:
						{
							float valueOne = fieldOne is float ? (float)fieldOne : Convert.ToSingle(fieldOne);
							float valueTwo = fieldTwo is float ? (float)fieldTwo : Convert.ToSingle(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					case DataType.DT_R8:
						{
							double valueOne = fieldOne is double ? (double)fieldOne : Convert.ToDouble(fieldOne);
							double valueTwo = fieldTwo is double ? (double)fieldTwo : Convert.ToDouble(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					case DataType.DT_UI2:
						{
							ushort valueOne = fieldOne is ushort ? (ushort)fieldOne : Convert.ToUInt16(fieldOne);
							ushort valueTwo = fieldTwo is ushort ? (ushort)fieldTwo : Convert.ToUInt16(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					case DataType.DT_UI4:
						{
							uint valueOne = fieldOne is uint ? (uint)fieldOne : Convert.ToUInt32(fieldOne);
							uint valueTwo = fieldTwo is uint ? (uint)fieldTwo : Convert.ToUInt32(fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					// Both values must be boxed Guids or the cast throws. SqlGuid ordering follows
					// SQL Server's byte order, not Guid.CompareTo, so results match sorted SQL
					// Server output.
					case DataType.DT_GUID:
						{
							SqlGuid valueOne = new SqlGuid((Guid)fieldOne);
							SqlGuid valueTwo = new SqlGuid((Guid)fieldTwo);
							return valueOne.CompareTo(valueTwo);
						}

					case DataType.DT_BYTES:
					case DataType.DT_IMAGE:
					case DataType.DT_TEXT:
					case DataType.DT_NTEXT:
						{
							// Both values must already be byte arrays, even for DT_TEXT and
							// DT_NTEXT. Length decides first, so {1,2} sorts before {0,0,0}; only
							// arrays of equal length are compared byte by byte.
							byte[] bytesOne = (byte[])fieldOne;
							byte[] bytesTwo = (byte[])fieldTwo;
							if (bytesOne.Length != bytesTwo.Length)
							{
								return bytesOne.Length.CompareTo(bytesTwo.Length);
							}
							for (int index = 0; index < bytesOne.Length; ++index)
							{
								int byteResult = bytesOne[index].CompareTo(bytesTwo[index]);
								if (byteResult != 0)
								{
									return byteResult;
								}
							}
							return 0;
						}

					case DataType.DT_STR:
					case DataType.DT_WSTR:
						{
							// String types must arrive as strings; other objects throw
							// InvalidCastException. Trimming removes all leading and trailing
							// white space, not only spaces.
							string valueOne = (string)fieldOne;
							string valueTwo = (string)fieldTwo;
							if (ignoreLeadingAndTrailingSpaces)
							{
								valueOne = valueOne.Trim();
								valueTwo = valueTwo.Trim();
							}
							// Comparison uses the given culture's collation, with case folding
							// when ignoreCase is set. A null culture falls back to the current
							// culture.
							return String.Compare(valueOne, valueTwo, ignoreCase, culture);
						}

					default:
						throw new ArgumentException("Unsupported Data Type for comparison: " + type.ToString());
				}
			}
			catch
			{
				// Any conversion or cast failure breaks into an attached debugger and is then
				// rethrown unchanged to the caller.
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
				throw;
			}
		}

		/// <summary>
		/// Returns the first output column whose name matches exactly, with case-sensitive ordinal
		/// equality. Returns null when none matches.
		/// </summary>
		public static IDTSOutputColumn100 FindColumnByName(IDTSOutput100 output, string columnName)
		{
			IDTSOutputColumn100 result = null;

			foreach (IDTSOutputColumn100 column in output.OutputColumnCollection)
			{
				if (column.Name == columnName)
				{
					result = column;
					break;
				}
			}

			return result;
		}

		#endregion

        #region Nested Class Definitions

        #region CustomProperty Helpers

		/// <summary>
		/// Stores typed settings on a component as SSIS custom properties. The typed overloads
		/// encode each value into something the property can hold and then call the object-level
		/// Create, Load or Save, which find the property by scanning the collection for a matching
		/// name.
		/// </summary>
		public class CustomProperty
		{
			/// <summary>
			/// Chooses whether the property accepts SSIS property expressions. AllowExpressions
			/// maps to CPET_NOTIFY, DenyExpressions to CPET_NONE.
			/// </summary>
			public enum CPEx
			{
				AllowExpressions,
				DenyExpressions
			}

			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, object defaultValue, string description, CPEx allowExpressions)
			{
				Create(componentMetaData, propertyName, defaultValue, description, allowExpressions, null);
			}

			/// <summary>
			/// Finds or creates the named property. The default value is written only when the
			/// property is new, so calling Create again on a configured component keeps the user's
			/// value but still refreshes the expression type, description and, when given, the type
			/// converter. Any failure is swallowed after an optional debugger break, so a failed
			/// Create leaves no sign to the caller.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, object defaultValue, string description, CPEx allowExpressions, Type typeConverterClass)
			{
				try
				{
					IDTSCustomProperty100 prop = null;

					foreach (IDTSCustomProperty100 itr in componentMetaData.CustomPropertyCollection)
					{
						if (itr.Name == propertyName)
						{
							prop = itr;
							break;
						}
					}

					if (prop == null)
					{
						prop = componentMetaData.CustomPropertyCollection.New();
						prop.Name = propertyName;
						prop.Value = defaultValue;
					}

					if (allowExpressions == CPEx.AllowExpressions)
						prop.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
					else
						prop.ExpressionType = DTSCustomPropertyExpressionType.CPET_NONE;

					prop.Description = description;

					// The converter is stored by assembly-qualified name so the designer can load
					// it by name. Passing null leaves any converter set earlier in place.
					if (typeConverterClass != null)
						prop.TypeConverter = typeConverterClass.AssemblyQualifiedName;
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, string defaultValue, string description, CPEx allowExpressions)
			{
				try
				{
					#region string

					Create(componentMetaData, propertyName, (object)defaultValue, description, allowExpressions);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Encodes the list as "{" + items joined by "\0-\0" + "}", so {"a","b"} becomes
			/// "{a\0-\0b}" and an empty list becomes "{}". The matching Load splits on the same
			/// separator, so an item that itself contains "\0-\0" would come back as two items.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, List<string> defaultValue, string description, CPEx allowExpressions)
			{
				Create(componentMetaData, propertyName, defaultValue, description, allowExpressions, null);
			}

			private static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, List<string> defaultValue, string description, CPEx allowExpressions, Type typeConverterClass)
			{
				try
				{
					#region List<string>

					Create(componentMetaData, propertyName, (object)("{" + String.Join("\0-\0", defaultValue.ToArray()) + "}"), description, allowExpressions, typeConverterClass);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, decimal defaultValue, string description, CPEx allowExpressions)
			{
				try
				{
					#region decimal

					Create(componentMetaData, propertyName, (object)defaultValue, description, allowExpressions);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Routes to the private int overload with no converter, which boxes the value and
			/// calls the object overload.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, int defaultValue, string description, CPEx allowExpressions)
			{
				Create(componentMetaData, propertyName, defaultValue, description, allowExpressions, null);
			}

			private static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, int defaultValue, string description, CPEx allowExpressions, Type typeConverterClass)
			{
				try
				{
					#region int

					Create(componentMetaData, propertyName, (object)defaultValue, description, allowExpressions, typeConverterClass);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Encodes the list as comma-separated decimal text in braces. For example, {3,10}
			/// becomes "{3,10}".
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, List<int> defaultValue, string description, CPEx allowExpressions)
			{
				Create(componentMetaData, propertyName, defaultValue, description, allowExpressions, null);
			}

			private static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, List<int> defaultValue, string description, CPEx allowExpressions, Type typeConverterClass)
			{
				try
				{
					#region List<int>

					string result = "{";
					for (int count = 0; count < defaultValue.Count; ++count)
					{
						// A length above 1 means at least one number is already after the "{", so
						// a comma is needed before the next one.
						if (result.Length > 1)
							result += ",";

						result += defaultValue[count].ToString();
					}
					result += "}";

					Create(componentMetaData, propertyName, (object)result, description, allowExpressions, typeConverterClass);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, bool defaultValue, string description, CPEx allowExpressions)
			{
				try
				{
					#region bool

					Create(componentMetaData, propertyName, (object)defaultValue, description, allowExpressions);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

            /// <summary>
            /// The object encodes itself through EncodeToString, and the result is stored through
            /// the string overload. Load must get an object of the same kind to decode it.
            /// </summary>
            public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, ISerializableObject defaultValue, string description, CPEx allowExpressions)
            {
                try
                {
                    #region ISerializableObject

                    string val = defaultValue.EncodeToString();
                    Create(componentMetaData, propertyName, val, description, allowExpressions);

                    #endregion
                }
                catch
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }

			/// <summary>
			/// Stored as "Width,Height", for example "640,480". The matching Load parses that form.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, Size defaultValue, string description, CPEx allowExpressions)
			{
				try
				{
					#region Size

					string val = defaultValue.Width.ToString() + "," + defaultValue.Height.ToString();
					Create(componentMetaData, propertyName, val, description, allowExpressions);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime defaultValue, string description, CPEx allowExpressions)
			{
				try
				{
					#region DateTime

					Create(componentMetaData, propertyName, (object)defaultValue, description, allowExpressions);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// A DateTime? with no value boxes to null, so the new property is created with a null
			/// value.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime? defaultValue, string description, CPEx allowExpressions)
			{
				try
				{
					#region DataTimeNullable

					Create(componentMetaData, propertyName, (object)defaultValue, description, allowExpressions);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, ValueType defaultValue, string description, CPEx allowExpressions)
			{
				Create(componentMetaData, propertyName, defaultValue, description, allowExpressions, null);
			}

			/// <summary>
			/// Unboxes the value as int, which succeeds only for a boxed int or an enum whose
			/// underlying type is int. Any other value type makes the cast throw, and the catch
			/// here swallows it, so no property is created.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, ValueType defaultValue, string description, CPEx allowExpressions, Type typeConverterClass)
			{
				try
				{
					#region ValueType

					Create(componentMetaData, propertyName, (int)defaultValue, description, allowExpressions, typeConverterClass);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Stored as the string StringHashtable.Serialize produces, and rebuilt by the matching
			/// Load through Deserialize.
			/// </summary>
			public static void Create(IDTSComponentMetaData100 componentMetaData, string propertyName, StringHashtable defaultValue, string description, CPEx allowExpressions)
			{
				try
				{
					#region StringHashtable

					Create(componentMetaData, propertyName, defaultValue.Serialize(), description, allowExpressions);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}
			#region Load

			/// <summary>
			/// Returns the stored value of the named property, or defaultValue with
			/// loadErrorOccurred set to true when it does not exist. The flag is only ever set,
			/// never cleared, so a caller can reset it once, run several Loads and check it at the
			/// end. Unlike Create and Save, failures here are rethrown.
			/// </summary>
			private static object Load(IDTSComponentMetaData100 componentMetaData, string propertyName, object defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					IDTSCustomProperty100 prop = null;

					foreach (IDTSCustomProperty100 itr in componentMetaData.CustomPropertyCollection)
					{
						if (itr.Name == propertyName)
						{
							prop = itr;
							break;
						}
					}

					if (prop == null)
					{
						loadErrorOccurred = true;
						return defaultValue;
					}

					return prop.Value;
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// The typed Load overloads cast the stored object to their own type, so a value saved
			/// as another type, or a null stored value under a value-type overload, throws
			/// InvalidCastException or NullReferenceException to the caller.
			/// </summary>
			public static string Load(IDTSComponentMetaData100 componentMetaData, string propertyName, string defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region string

					object ret = Load(componentMetaData, propertyName, (object)defaultValue, ref loadErrorOccurred);
					return (string)ret;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			public static List<string> Load(IDTSComponentMetaData100 componentMetaData, string propertyName, List<string> defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region List<string>

					// The default is encoded in the same braced form Save uses, so a missing
					// property decodes back into a copy of defaultValue.
					object ret = Load(componentMetaData, propertyName, "{" + String.Join("\0-\0", defaultValue.ToArray()) + "}", ref loadErrorOccurred);

					if (ret != null)
					{
						string work = (string)ret;
						List<string> result = new List<string>();
						// Braces alone ("{}") or a shorter string give an empty list. Otherwise
						// the outer braces are stripped and the rest is split on "\0-\0", so
						// "{a\0-\0b}" yields ["a","b"].
						if (work.Length > 2)
						{
							string[] parts = work.Substring(1, work.Length - 2).Split(new string[] { "\0-\0" }, StringSplitOptions.None);
							result = new List<string>(parts);
						}
						return result;
					}
					// Null is returned only when the stored value is null.
					return null;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			public static decimal Load(IDTSComponentMetaData100 componentMetaData, string propertyName, decimal defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region decimal

					object ret = Load(componentMetaData, propertyName, (object)defaultValue, ref loadErrorOccurred);
					return (decimal)ret;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			public static int Load(IDTSComponentMetaData100 componentMetaData, string propertyName, int defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region int

					object ret = Load(componentMetaData, propertyName, (object)defaultValue, ref loadErrorOccurred);
					return (int)ret;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Reads the braced comma list Save writes. For example, "{3,10}" strips to "3,10" and
			/// yields [3,10], while "{}" yields an empty list. A part that is not an integer makes
			/// Convert.ToInt32 throw, and that is rethrown.
			/// </summary>
			public static List<int> Load(IDTSComponentMetaData100 componentMetaData, string propertyName, List<int> defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region List<int>

					string defaultValueStr = "{";
					for (int count = 0; count < defaultValue.Count; ++count)
					{
						if (defaultValueStr.Length > 1)
							defaultValueStr += ",";

						defaultValueStr += defaultValue[count].ToString();
					}
					defaultValueStr += "}";

					object ret = Load(componentMetaData, propertyName, defaultValueStr, ref loadErrorOccurred);
					if (ret != null)
					{
						string work = (string)ret;
						// Assumes the stored string has one character of braces at each end. A
						// string shorter than two characters makes Substring throw.
						string work2 = work.Substring(1, work.Length - 2);
						List<int> temp = new List<int>();
						if (work2.Length > 0)
						{
							string[] parts = work2.Split(new char[] { ',' });
							for (int count = 0; count < parts.Length; ++count)
							{
								temp.Add(Convert.ToInt32(parts[count]));
							}
						}
						return temp;
					}
					return null;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			public static bool Load(IDTSComponentMetaData100 componentMetaData, string propertyName, bool defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region bool

					object ret = Load(componentMetaData, propertyName, (object)defaultValue, ref loadErrorOccurred);
					return (bool)ret;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

            /// <summary>
            /// Decodes the stored string into the very object passed as defaultValue and returns
            /// that same instance, so the caller's default is changed. When the property is
            /// missing, the object re-decodes its own encoding.
            /// </summary>
            public static ISerializableObject Load(IDTSComponentMetaData100 componentMetaData, string propertyName, ISerializableObject defaultValue, ref bool loadErrorOccurred)
            {
                try
                {
                    #region ISerializableObject

                    string work = defaultValue.EncodeToString();
                    string result = Load(componentMetaData, propertyName, work, ref loadErrorOccurred);

                    defaultValue.DecodeFromString(result);
                    return defaultValue;

                    #endregion
                }
                catch
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    throw;
                }
            }

			/// <summary>
			/// Parses "Width,Height". Exactly two parts are needed, otherwise defaultValue comes
			/// back. Parts that are not integers make Convert throw, and that is rethrown.
			/// </summary>
			public static Size Load(IDTSComponentMetaData100 componentMetaData, string propertyName, Size defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region Size

					string val = defaultValue.Width.ToString() + "," + defaultValue.Height.ToString();
					string result = Load(componentMetaData, propertyName, val, ref loadErrorOccurred);

					string[] parts = result.Split(new char[] { ',' });
					if (parts.Length == 2)
					{
						return new Size(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]));
					}
					return defaultValue;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			public static DateTime Load(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region DateTime

					object ret = Load(componentMetaData, propertyName, (object)defaultValue, ref loadErrorOccurred);
					return (DateTime)ret;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// A stored null comes back as a DateTime? with no value, matching what Save stores for
			/// one.
			/// </summary>
			public static DateTime? Load(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime? defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region DateTimeNullable

					object ret = Load(componentMetaData, propertyName, (object)defaultValue, ref loadErrorOccurred);
					return (DateTime?)ret;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// The default is unboxed as int before the lookup, so an enum default must have int as
			/// its underlying type. The stored boxed value is returned as it is, so callers cast it
			/// to their enum type.
			/// </summary>
			public static ValueType Load(IDTSComponentMetaData100 componentMetaData, string propertyName, ValueType defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region ValueType

					object ret = Load(componentMetaData, propertyName, (int)defaultValue, ref loadErrorOccurred);
					return (ValueType)ret;

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}
			}

			/// <summary>
			/// Passes the serialized default as the fallback, so a missing property deserializes
			/// into a copy of defaultValue.
			/// </summary>
			public static StringHashtable Load(IDTSComponentMetaData100 componentMetaData, string propertyName, StringHashtable defaultValue, ref bool loadErrorOccurred)
			{
				try
				{
					#region StringHashtable

					string result = Load(componentMetaData, propertyName, defaultValue.Serialize(), ref loadErrorOccurred);
					return StringHashtable.Deserialize(result);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					throw;
				}

			}

			#endregion Load

			#region Save

			/// <summary>
			/// Finds or creates the named property and always overwrites its name, value and
			/// ContainsID flag, unlike Create, which keeps an existing value. ContainsID marks the
			/// value as holding lineage IDs. Failures are swallowed after an optional debugger
			/// break.
			/// </summary>
			private static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, object property, bool containsLineageIDs)
			{
				try
				{
					IDTSCustomProperty100 prop = null;

					foreach (IDTSCustomProperty100 itr in componentMetaData.CustomPropertyCollection)
					{
						if (itr.Name == propertyName)
						{
							prop = itr;
							break;
						}
					}

					if (prop == null)
					{
						prop = componentMetaData.CustomPropertyCollection.New();
					}
					prop.Name = propertyName;
					prop.Value = property;
					prop.ContainsID = containsLineageIDs;
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, string property, bool containsLineageIDs)
			{
				try
				{
					#region string

					Save(componentMetaData, propertyName, (object)property, containsLineageIDs);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Uses the same "{a\0-\0b}" encoding as Create, so Load reads either one back.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, List<string> property, bool containsLineageIDs)
			{
				try
				{
					#region List<string>

					Save(componentMetaData, propertyName, "{" + String.Join("\0-\0", property.ToArray()) + "}", containsLineageIDs);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, decimal property, bool containsLineageIDs)
			{
				try
				{
					#region decimal

					Save(componentMetaData, propertyName, (object)property, containsLineageIDs);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, int property, bool containsLineageIDs)
			{
				try
				{
					#region int

					Save(componentMetaData, propertyName, (object)property, containsLineageIDs);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Builds the same braced comma list as Create, for example [3,10] to "{3,10}".
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, List<int> property, bool containsLineageIDs)
			{
				try
				{
					#region List<int>

					string val = "{";
					for (int count = 0; count < property.Count; ++count)
					{
						if (val.Length > 1)
							val += ",";

						val += property[count].ToString();
					}
					val += "}";

					Save(componentMetaData, propertyName, val, containsLineageIDs);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, bool property, bool containsLineageIDs)
			{
				try
				{
					#region bool

					Save(componentMetaData, propertyName, (object)property, containsLineageIDs);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

            public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, ISerializableObject property, bool containsLineageIDs)
            {
                try
                {
                    #region ISerializableObject

                    string val = property.EncodeToString();
                    Save(componentMetaData, propertyName, val, containsLineageIDs);

                    #endregion
                }
                catch
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }

			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, Size property, bool containsLineageIDs)
			{
				try
				{
					string val = property.Width.ToString() + "," + property.Height.ToString();
					Save(componentMetaData, propertyName, val, containsLineageIDs);
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime property, bool containsLineageIDs)
			{
				try
				{
					#region DateTime

					Save(componentMetaData, propertyName, (object)property, containsLineageIDs);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// A value is saved as a DateTime. No value stores a null property value, which the
			/// DateTime? Load turns back into an empty nullable.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, DateTime? property, bool containsLineageIDs)
			{
				try
				{
					#region Nullable DateTime

					if (property.HasValue)
					{
						Save(componentMetaData, propertyName, (DateTime)property, containsLineageIDs);
					}
					else
					{
						Save(componentMetaData, propertyName, (object)null, containsLineageIDs);
					}

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			/// <summary>
			/// Unboxes as int, so only an int or an int-based enum saves. Other value types throw
			/// inside the try and are swallowed, leaving the property unchanged.
			/// </summary>
			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, System.ValueType property, bool containsLineageIDs)
			{
				try
				{
					#region ValueType

					Save(componentMetaData, propertyName, (int)property, containsLineageIDs);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			public static void Save(IDTSComponentMetaData100 componentMetaData, string propertyName, StringHashtable property, bool containsLineageIDs)
			{
				try
				{
					#region StringHashtable

					Save(componentMetaData, propertyName, property.Serialize(), containsLineageIDs);

					#endregion
				}
				catch
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
				}
			}

			#endregion Save

			/// <summary>
			/// Deletes the named property by its ID. A missing name does nothing.
			/// </summary>
			public static void Remove(IDTSComponentMetaData100 componentMetaData, string propertyName)
			{
				IDTSCustomProperty100 prop = null;

				foreach (IDTSCustomProperty100 itr in componentMetaData.CustomPropertyCollection)
				{
					if (itr.Name == propertyName)
					{
						prop = itr;
						break;
					}
				}

				if (prop != null)
				{
					componentMetaData.CustomPropertyCollection.RemoveObjectByID(prop.ID);
				}
			}
		}

		#endregion

		// Handy helper functions for variables.
		#region VariablesHelpers
		
		public class Variables
		{
			/// <summary>
			/// Returns the value of a String package variable, or null. Any problem leaves null and
			/// sets loadErrorOccurred and loadErrorMessage; neither is ever cleared, so the caller
			/// must reset them. A variable that is not a String is reported even when it exists.
			/// </summary>
			public static string ReadVariableAsString(IDTSVariableDispenser100 variableDispenser, string variableName, ref bool loadErrorOccurred, ref string loadErrorMessage)
			{
				string returnValue = null;

				if (!variableDispenser.Contains(variableName))
				{
					loadErrorOccurred = true;
					loadErrorMessage = "'" + variableName + "' - variable not found in package.";
				}
				else
				{
					IDTSVariables100 vars = null;
					try
					{
						// A failed lock leaves vars null, so the checks below are skipped and only
						// the lock message is reported.
						variableDispenser.LockOneForRead(variableName, ref vars);
					}
					catch
					{
						loadErrorOccurred = true;
						loadErrorMessage = "Unable to lock variable '" + variableName + "' for reading.";
					}

					if (vars != null)
					{
						// The type is checked on the first locked variable, turned from its
						// variant type code into a TypeCode, before the count is checked.
						if (Microsoft.SqlServer.Dts.Runtime.DtsConvert.TypeCodeFromVarType((ushort)vars[0].DataType) != TypeCode.String)
						{
							loadErrorOccurred = true;
							loadErrorMessage = "The variable " + variableName + " is not a String.";
						}
						else
						{
							if (vars.Count == 1)
							{
								returnValue = (string)vars[0].Value;
							}
							else
							{
								loadErrorOccurred = true;
								loadErrorMessage = "Multiple variables matched '" + variableName + "' - unable to read.";
							}
						}
					}

					// The unlock runs whenever a lock was obtained, including the error paths
					// above, so the variable is not left locked.
					if (vars != null)
					{
						vars.Unlock();
					}
				}

				return returnValue;
			}

			/// <summary>
			/// Writes a value to an existing package variable under a write lock. Errors are
			/// reported through the ref flag and message, not by throwing, and the lock is released
			/// whenever it was obtained. The value is assigned as given, so a type the variable
			/// cannot hold surfaces as an exception from the Value setter.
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
		/// Gives a property-grid drop-down listing the package's user variables. It expects the
		/// edited object to expose a PipelineTask property of type TaskHost, found by reflection.
		/// </summary>
		public class VariableListConverter : StringConverter
		{
			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				// Missing context parts return a single placeholder entry instead of throwing, so
				// the drop-down shows the reason.
				if (context == null)
					return new StandardValuesCollection(new string[] { "null context" });
				if (context.Instance == null)
					return new StandardValuesCollection(new string[] { "null context instance" });

				Type CtxType = context.Instance.GetType();
				// GetProperty looks for a public instance property with this exact name and return
				// type. A property of another type gives null here.
				PropertyInfo pInf = CtxType.GetProperty("PipelineTask", typeof(Microsoft.SqlServer.Dts.Runtime.TaskHost));
				if (pInf == null)
					return new StandardValuesCollection(new string[] { "null task host prop" });

				Microsoft.SqlServer.Dts.Runtime.TaskHost th = pInf.GetValue(context.Instance, null) as Microsoft.SqlServer.Dts.Runtime.TaskHost;

				List<string> scratch = new List<string>();
				// The empty entry lets the user choose no variable. An empty string sorts first,
				// so it stays at the top after sorting.
				scratch.Add("");
				foreach (Microsoft.SqlServer.Dts.Runtime.Variable v in th.Variables)
				{
					if (!v.SystemVariable)
					{
						scratch.Add(v.QualifiedName);
					}
				}
				// Names are sorted with the current culture's ordering.
				scratch.Sort();

				return new StandardValuesCollection(scratch);
			}

			/// <summary>
			/// Returning true makes the grid accept only listed names, not free text.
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
		// Profiling code.  This basically lets you see how long
		// it takes to execute certain blocks of code.
		#region PerformanceProfiler

		public class PerformanceProfiler
		{
			/// <summary>
			/// One timed run: raw Stopwatch timestamps for its start and end. Elapsed is in
			/// Stopwatch ticks, not milliseconds.
			/// </summary>
			private class PerformanceProfilerTime
			{
				private long _start;
				private long _end;

				public PerformanceProfilerTime()
				{
					_start = 0;
					_end = 0;
				}

				public long Start { get { return _start; } }
				public long End { get { return _end; } }

				public long Elapsed { get { return _end - _start; } }

				public void SetEnd(long end)
				{
					_end = end;
				}

				public void SetStart(long start)
				{
					_start = start;
				}
			}

			private static readonly object _lock = new object();
			/// <summary>
			/// Maps each gate name to a list of its timed runs, in the order they started. The
			/// table is static, so timings from every caller in the process build up here and are
			/// never removed.
			/// </summary>
			private static Hashtable _gates = new Hashtable();
			private static long _start = System.Diagnostics.Stopwatch.GetTimestamp();

			/// <summary>
			/// Adds a new run to the named gate and returns its index, which must be passed to
			/// MarkEnd. The timestamp is taken last, inside the lock, so the list lookup is not
			/// counted in the timing.
			/// </summary>
			public static int MarkStart(string name)
			{
				int idx = 0;
				lock (_lock)
				{
					List<PerformanceProfilerTime> list = (List<PerformanceProfilerTime>)_gates[name];
					if (list == null)
					{
						list = new List<PerformanceProfilerTime>();
						_gates[name] = list;
					}

					var t = new PerformanceProfilerTime();
					list.Add(t);
					idx = list.Count - 1;
					t.SetStart(System.Diagnostics.Stopwatch.GetTimestamp());
				}
				return idx;
			}

			/// <summary>
			/// Records the end time of the run at index. The timestamp is taken first so the lookup
			/// below is not timed. An unknown gate throws ArgumentException, and an index out of
			/// range throws ArgumentOutOfRangeException.
			/// </summary>
			public static void MarkEnd(string name, int index)
			{
				var endTime = System.Diagnostics.Stopwatch.GetTimestamp();

				var list = (List<PerformanceProfilerTime>)_gates[name];
				if (list == null)
				{
					if (Debugger.IsAttached) Debugger.Break();
					throw new ArgumentException("Performance gate '" + name + "' does not exist");
				}

				PerformanceProfilerTime t = list[index];
				t.SetEnd(endTime);
			}

			/// <summary>
			/// Returns the mean elapsed time of the gate's runs in milliseconds. For example, with
			/// a Frequency of 10,000,000 and runs of 5,000,000 and 15,000,000 ticks, the total of
			/// 20,000,000 times 1000, divided by 2 and then by the frequency, gives 1000 ms.
			/// </summary>
			public static double GateAverageTime(string name)
			{
				List<PerformanceProfilerTime> list = (List<PerformanceProfilerTime>)_gates[name];
				long total = 0;
				for (int count = 0; count < list.Count; ++count)
				{
					total += list[count].Elapsed;
				}
				// Multiplying by 1000.0 first turns the arithmetic into double, so short runs do
				// not truncate to zero.
				return (((total * 1000.0) / list.Count) / System.Diagnostics.Stopwatch.Frequency);
			}

			/// <summary>
			/// Returns the longest single run in milliseconds, using the same tick-to-millisecond
			/// conversion as the average.
			/// </summary>
			public static double GateMaxTime(string name)
			{
				List<PerformanceProfilerTime> list = (List<PerformanceProfilerTime>)_gates[name];
				long max = 0;
				for (int count = 0; count < list.Count; ++count)
				{
					max = Math.Max(max, list[count].Elapsed);
				}
				return ((max * 1000.0) / System.Diagnostics.Stopwatch.Frequency);
			}
		}

		#endregion
		#region ConnectionPool

		/// <summary>
		/// A fixed number of connection slots shared between threads. AcquirePool fills every slot
		/// through the creator delegate, UseAConnection claims a free slot, and disposing the
		/// returned wrapper frees it again. All slot state is guarded by the instance lock.
		/// </summary>
		public class ConnectionPool
		{
			/// <summary>
			/// Builds one connection for a slot. AcquirePool passes its transaction argument to
			/// every call.
			/// </summary>
			public delegate IDbConnection IDbConnectionCreator(object transaction);

			/// <summary>
			/// A handle to one claimed slot. Disposing it only marks the slot free; the connection
			/// stays open for the next user, so the usual pattern is a using block around
			/// UseAConnection.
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
					get { return _connection; }
				}

				public void Dispose()
				{
					_parentPool.StopUsingAConnection(_myConnectionNumber);
				}
			}


			/// <summary>
			/// Creates size empty, unused slots. No connections exist until AcquirePool runs, and a
			/// size of 0 makes UseAConnection wait forever.
			/// </summary>
			public ConnectionPool(int size, IDbConnectionCreator connectionCreator)
			{
				_creator = connectionCreator;
				_connections = new IDbConnection[size];
				_connectionsInUse = new bool[size];
				_acquired = false;

				for (int count = 0; count < size; ++count)
				{
					_connections[count] = null;
					_connectionsInUse[count] = false;
				}
			}

			public bool HasPoolBeenAcquired { get { return _acquired; } }

			/// <summary>
			/// Creates a connection for every slot, replacing any already there, and marks the pool
			/// acquired. The pool does not open or close these connections; their state is whatever
			/// the creator returns.
			/// </summary>
			public void AcquirePool(object transaction)
			{
				lock (_lock)
				{
					_acquired = true;
					for (int count = 0; count < _connections.Length; ++count)
					{
						_connections[count] = _creator(transaction);
					}
				}
			}

			/// <summary>
			/// Closes and clears only the connections that are open. Slots whose connection is not
			/// open keep their object. Slots in use are not checked, so a holder can be left with a
			/// closed connection.
			/// </summary>
			public void ReleasePool()
			{
				lock (_lock)
				{
					if (_acquired)
					{
						for (int count = 0; count < _connections.Length; ++count)
						{
							if ((_connections[count] != null) && (_connections[count].State == ConnectionState.Open))
							{
								_connections[count].Close();
								_connections[count] = null;
							}
						}
						_acquired = false;
					}
				}
			}

			/// <summary>
			/// Claims the lowest free slot, polling every 50 ms until one is free, with no timeout.
			/// It does not check HasPoolBeenAcquired, so before AcquirePool the handle's Connection
			/// is null.
			/// </summary>
			public PooledConnection UseAConnection()
			{
				PooledConnection result = null;
				while (result == null)
				{
					lock (_lock)
					{
						for (int count = 0; count < _connectionsInUse.Length; ++count)
						{
							if (!_connectionsInUse[count])
							{
								// The slot is marked in use under the same lock that found it
								// free, so two threads cannot claim the same slot.
								result = new PooledConnection(count, this, _connections[count]);
								_connectionsInUse[count] = true;
								break;
							}
						}
					}

					if (result == null)
					{
						// None were available, so wait a bit...
						System.Threading.Thread.Sleep(50); // 50 milliseconds
					}

					// Then go back and try again...
				}

				return result;
			}

			/// <summary>
			/// Marks the slot free under the lock. PooledConnection.Dispose calls this, and the
			/// slot number must be one that UseAConnection handed out.
			/// </summary>
			public void StopUsingAConnection(int connectionNumber)
			{
				lock (_lock)
				{
					_connectionsInUse[connectionNumber] = false;
				}
			}

			private IDbConnectionCreator _creator;
			/// <summary>
			/// Slot state: _connections holds each slot's connection, _connectionsInUse marks slots
			/// claimed by UseAConnection, and _acquired is set by AcquirePool and cleared by
			/// ReleasePool. All of them are changed only under _lock.
			/// </summary>
			bool _acquired;
			IDbConnection[] _connections;
			bool[] _connectionsInUse;
			private readonly object _lock = new object();
		}

		#endregion

        #endregion

        #region misc
        
        /// <summary>
        /// Sets how far CompareDataTypes bends. Strict needs an exact match. Superset also lets the
        /// first length be larger than the second. Loose adds to that by treating DT_STR and
        /// DT_WSTR, and DT_DECIMAL and DT_NUMERIC, as the same type.
        /// </summary>
        public enum CompareDataTypesStrictness
        {
            Strict,
            Superset,
            Loose
        }
		#endregion

    }
}
