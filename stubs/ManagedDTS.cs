// Stand-in for SSIS's ManagedDTS assembly (Microsoft.SqlServer.Dts.Runtime): the package's variables,
// the task host that holds them, and a variable dispenser over them, as the SSIS host hands them in.
// SSIS is the host and is not rebuilt: only the members that the DalnoLin code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace Microsoft.SqlServer.Dts.Runtime
{
    public static class DtsConvert
    {
        // COM VARTYPE codes and the CLR type codes they stand for
        private static readonly int[] VarTypes = { 0, 2, 3, 4, 5, 7, 8, 11, 14, 16, 17, 18, 19, 20, 21 };
        private static readonly TypeCode[] TypeCodes = { TypeCode.Empty, TypeCode.Int16, TypeCode.Int32, TypeCode.Single, TypeCode.Double,
            TypeCode.DateTime, TypeCode.String, TypeCode.Boolean, TypeCode.Decimal, TypeCode.SByte, TypeCode.Byte, TypeCode.UInt16,
            TypeCode.UInt32, TypeCode.Int64, TypeCode.UInt64 };

        public static TypeCode TypeCodeFromVarType(ushort varType)
        {
            int i = Array.IndexOf(VarTypes, (int)varType);
            return i < 0 ? TypeCode.Object : TypeCodes[i];
        }

        internal static int VarTypeFromTypeCode(TypeCode typeCode)
        {
            int i = Array.IndexOf(TypeCodes, typeCode);
            return i < 0 ? 13 : VarTypes[i];
        }
    }

    public class Variable : IDTSVariable100
    {
        public Variable(string nameSpace, string name, object value)
        {
            Namespace = nameSpace;
            Name = name;
            Value = value;
        }

        public string Namespace { get; private set; }
        public string Name { get; private set; }
        public string QualifiedName { get { return Namespace + "::" + Name; } }
        public bool SystemVariable { get { return Namespace == "System"; } }
        public object Value { get; set; }
        public TypeCode DataType { get { return Value == null ? TypeCode.Empty : Type.GetTypeCode(Value.GetType()); } }
        int IDTSVariable100.DataType { get { return DtsConvert.VarTypeFromTypeCode(DataType); } }
    }

    public class Variables : IEnumerable
    {
        private readonly List<Variable> _variables = new List<Variable>();

        public int Count { get { return _variables.Count; } }

        public Variable this[object index]
        {
            get
            {
                Variable found = index is int ? _variables[(int)index] : Find((string)index);
                if (found == null)
                    throw new ArgumentOutOfRangeException("index", "Variable '" + index + "' was not found.");
                return found;
            }
        }

        /// <summary>
        /// The readOnly argument is ignored in this stub, so the variable it adds stays writable.
        /// In SSIS, a variable added as read-only is read-only.
        /// </summary>
        public Variable Add(string name, bool readOnly, string nameSpace, object value)
        {
            Variable v = new Variable(nameSpace, name, value);
            _variables.Add(v);
            return v;
        }

        public bool Contains(object index)
        {
            return Find((string)index) != null;
        }

        /// <summary>The variable of this name or qualified name, or null.</summary>
        private Variable Find(string name)
        {
            return _variables.Find(v => v.Name == name || v.QualifiedName == name);
        }

        public IEnumerator GetEnumerator()
        {
            return _variables.GetEnumerator();
        }
    }

    /// <summary>
    /// Dispenses the variables of a package, as the host does for a running component: a variable is locked by
    /// many readers or by one writer, and a lock that is taken while another holds it fails.
    /// </summary>
    public class VariableDispenser : IDTSVariableDispenser100
    {
        private readonly Variables _variables;
        private readonly Dictionary<Variable, int> _locks = new Dictionary<Variable, int>(); // readers, or -1 for a writer

        public VariableDispenser(Variables variables)
        {
            _variables = variables;
        }

        public bool Contains(string variable)
        {
            return _variables.Contains(variable);
        }

        public void LockOneForRead(string variable, ref IDTSVariables100 variables)
        {
            variables = Lock(_variables[variable], false);
        }

        public void LockOneForWrite(string variable, ref IDTSVariables100 variables)
        {
            variables = Lock(_variables[variable], true);
        }

        private LockedVariables Lock(Variable variable, bool forWrite)
        {
            int locks;
            _locks.TryGetValue(variable, out locks);
            if (locks < 0 || (forWrite && locks > 0))
                throw new InvalidOperationException("Variable '" + variable.QualifiedName + "' is already locked.");
            _locks[variable] = forWrite ? -1 : locks + 1;
            return new LockedVariables(this, variable);
        }

        private void Release(Variable variable)
        {
            int locks = _locks[variable];
            _locks[variable] = locks < 0 ? 0 : locks - 1;
        }

        private class LockedVariables : IDTSVariables100
        {
            private readonly Variable _variable;
            private VariableDispenser _dispenser;
            public LockedVariables(VariableDispenser dispenser, Variable variable) { _dispenser = dispenser; _variable = variable; }
            public int Count { get { return 1; } }
            public IDTSVariable100 this[object index] { get { return _variable; } }

            public void Unlock()
            {
                if (_dispenser == null)
                    throw new InvalidOperationException("The variables are already unlocked.");
                _dispenser.Release(_variable);
                _dispenser = null;
            }
        }
    }

    public class TaskHost
    {
        private readonly Variables _variables = new Variables();

        public Variables Variables { get { return _variables; } }
    }

    /// <summary>
    /// Connections is empty in this stub. In SSIS, it is the collection of a package's connection
    /// managers.
    /// </summary>
    public class Connections
    {
    }
}
