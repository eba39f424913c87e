/*
 * Keeps a list of named, typed command-line parameters. Callers declare them with AddParamter,
 * fill them from the process arguments with ReadArgsFromProgram, and read them back with
 * GetParamter. Names match case-insensitively. Every value passes through Paramter.Value, which
 * accepts only objects of exactly the declared type, so string arguments are first converted with
 * Convert.ChangeType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace WorkBook.CommandLine
{
    public class ParameterHelper
    {
        static readonly ILog log = LogManager.GetLogger(typeof(ParameterHelper));
        private readonly List<Paramter> parameters = new List<Paramter>();

        public ParameterHelper()
        {
        }

        /// <summary>
        /// A non-null default must already be exactly valueType, or the Paramter constructor throws
        /// InvalidCastException. Duplicate names are accepted here but make later lookups by that
        /// name throw.
        /// </summary>
        public void AddParamter(string name, string helpText, Type valueType, object valueDefault = null)
        {
            parameters.Add(new Paramter(name, helpText, valueType, valueDefault));
        }

        public void SetParamterValue(string name, object value)
        {
            var param = parameters.Single(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            var propertyInfo = typeof(Paramter).GetProperty("Value");

            // Converts the raw value to the declared type first, so "8080" for an Int32 parameter
            // becomes 8080. Single throws when no parameter has the name or more than one does.
            propertyInfo.SetValue(param, Convert.ChangeType(value, param.ValueType), null);
        }

        public T GetParamter<T>(string name)
        {
            var param = parameters.SingleOrDefault(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (param != null && param.Value != null)
            {
                // The cast unboxes, so T must be the declared type itself: an Int32 parameter read
                // as long throws InvalidCastException.
                return (T)param.Value;
            }

            return default(T);
        }

        public void ReadArgsFromProgram(int skip = 0)
        {
            var args = Environment.GetCommandLineArgs();

            bool isParamterName = false;
            string parmName = string.Empty;

            // Index 0 of GetCommandLineArgs is the program itself, so reading starts after it plus
            // skip entries. Arguments alternate name and value, so "/port 8080" sets port. While a
            // name is pending, the next argument is taken as its value even if it starts with "/".
            // A value before any name is looked up under the empty name, so Single throws.
            for (int i = skip + 1; i < args.Length; i++)
            {
                if(args[i].StartsWith("/") && !isParamterName)
                {
                    // Reading the firsta paramter name
                    parmName = args[i].Remove(0, 1);
                    isParamterName = true;
                }
                else
                {
                    SetParamterValue(parmName, args[i]);
                    isParamterName = false;
                }
            }
        }

        public void PrintConsoleHelpText()
        {
            foreach (var item in parameters)
            {
                Console.WriteLine("{0} = {1} \t\t{2}", item.Name, item.ValueType.Name, item.HelpText);
            }
        }

        public class Paramter
        {
            private object value;

            public Paramter(string name, string helpText, Type valueType, object value)
            {
                Name = name;
                HelpText = helpText;
                ValueType = valueType;
                Value = value;
            }

            public string Name { get; set; }
            public string HelpText { get; set; }
            public Type ValueType { get; set; }

            public object Value
            {
                get { return value; }
                set
                {
                    // A null assignment is ignored and the previous value stays. A value of a
                    // derived type fails the exact type comparison.
                    if (value != null)
                    {

                        if (value.GetType().Equals(ValueType))
                            this.value = value;
                        else
                            throw new InvalidCastException();
                    }
                }
            }

            public override string ToString()
            {
                return string.Format("{0}: {1}", this.Name, this.Value);
            }
        }
    }
}
