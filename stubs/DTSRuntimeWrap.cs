// Stand-in for SSIS's DTSRuntimeWrap assembly (Microsoft.SqlServer.Dts.Runtime.Wrapper).
// SSIS is the host and is not rebuilt: only the members that the DalnoLin code calls.
using System;

namespace Microsoft.SqlServer.Dts.Runtime.Wrapper
{
    public enum DataType
    {
        DT_EMPTY = 0,
        DT_I2 = 2,
        DT_I4 = 3,
        DT_R4 = 4,
        DT_R8 = 5,
        DT_CY = 6,
        DT_DATE = 7,
        DT_BOOL = 11,
        DT_DECIMAL = 14,
        DT_I1 = 16,
        DT_UI1 = 17,
        DT_UI2 = 18,
        DT_UI4 = 19,
        DT_I8 = 20,
        DT_UI8 = 21,
        DT_FILETIME = 64,
        DT_GUID = 72,
        DT_BYTES = 128,
        DT_STR = 129,
        DT_WSTR = 130,
        DT_NUMERIC = 131,
        DT_DBDATE = 133,
        DT_DBTIME = 134,
        DT_DBTIMESTAMP = 135,
        DT_DBTIME2 = 145,
        DT_DBTIMESTAMPOFFSET = 146,
        DT_IMAGE = 301,
        DT_TEXT = 302,
        DT_NTEXT = 303,
        DT_DBTIMESTAMP2 = 304
    }

    /// <summary>Hands out the package's variables, locked for reading or writing.</summary>
    public interface IDTSVariableDispenser100
    {
        bool Contains(string variable);
        void LockOneForRead(string variable, ref IDTSVariables100 variables);
        void LockOneForWrite(string variable, ref IDTSVariables100 variables);
    }

    /// <summary>The variables that a dispenser locked, until Unlock releases them.</summary>
    public interface IDTSVariables100
    {
        int Count { get; }
        IDTSVariable100 this[object index] { get; }
        void Unlock();
    }

    /// <summary>One locked variable; DataType is its COM VARTYPE.</summary>
    public interface IDTSVariable100
    {
        int DataType { get; }
        object Value { get; set; }
    }
}
