/*
 * Holds named script parameters in a case-insensitive dictionary. The setters return the same
 * instance so calls can chain, and the enum-typed setter stores each value under the enum member's
 * name.
 */
using System;
using System.Collections.Generic;

namespace VelbeRa.Mobile.Scripting
{
    public class ScriptParameters
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ScriptParameters SetParameter<T>(ScriptParameterType paramType, T parameter) where T: class
        {
            // The key is the enum name, so ScriptParameterType.Item is stored under "Item" and
            // GetParameter("item") finds it.
            this[paramType.ToString()] = parameter;

            return this;
        }

        public ScriptParameters SetParameter(string paramName, object parameter)
        {
            this[paramName] = parameter;

            return this;
        }

        public object GetParameter(string key)
        {
            return this[key];
        }

        private object this[string index]
        {
            // A missing key throws KeyNotFoundException instead of returning null.
            get => _parameters[index];
            // Setting a key that already exists overwrites its value.
            set => _parameters[index] = value;
        }
    }

    public enum ScriptParameterType
    {
        Item = 1,
        List = 2,
        Smartlist = 3,
        NewItem = 4
    }
}
