/*
 * Turns a command line into a call to a command. Words are split on spaces, and the Command
 * property looks up the first word through KEApiFactory and caches the result. Execute checks the
 * argument count against the command method's input parameters, which it finds through reflection.
 * It then converts each argument according to its parameter type into ins, keyed by parameter
 * name, and runs the command, which fills outs. PrintOutParam formats one outs entry, walking
 * arrays and public fields recursively. Input errors are reported as CmdParserException with a
 * message for the user.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;

namespace Peltebex.KShell
{
    internal class CmdParser
    {
        private string[] words;
        private KEApiCommand command;
        public Dictionary<string, object> Outs
        {
            get
            {
                return outs;
            }
        }
        private Dictionary<string, object> ins = new Dictionary<string, object>();
        private Dictionary<string, object> outs = new Dictionary<string, object>();

        public CmdParser(string command)
        {
            // An empty or blank line gives zero words, which makes Command throw.
            words = command.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string[] InParams(KEApiCommand command)
        {
            // Only parameters marked IsIn are included, in declaration order. Each name is wrapped
            // as "<name>".
            return command.Method.GetParameters().Where(x => x.IsIn).Select(x => "<" + x.Name + ">").ToArray();
        }

        public uint Execute()
        {
            var inparams = InParams(Command);
            // The argument count must match exactly, or a usage message built from the
            // placeholders is thrown.
            if (words.Length - 1 != inparams.Length)
            {
                throw new CmdParserException(String.Format("Usage: '{0} {1}'", words[0], String.Join(" ", inparams)));
            }
            // Arguments after the command name are matched to the input parameters by position.
            initIns(words.Skip(1).ToArray());
            return Command.Execute(ins, outs);
        }

        public KEApiCommand Command
        {
            get
            {
                if (command != null)
                {
                    // Cached after the first successful lookup, so later reads do not query the
                    // factory again.
                    return command;
                }
                if (words == null || words.Length == 0)
                {
                    throw new CmdParserException("No command to execute.");
                }
                try
                {
                    return command = KEApiFactory.Instance.Get(words[0]);
                }
                catch (KeyNotFoundException e)
                {
                    throw new CmdParserException(String.Format("No such command: '{0}'", words[0]), e);
                }
            }
        }


        private void initIns(string[] prms)
        {
            ParameterInfo[] parameters = Command.Method.GetParameters();
            int i = 0;

            // Cleared so that a repeated Execute does not hit duplicate keys in Add.
            ins.Clear();
            foreach (ParameterInfo p in parameters)
            {
                if (p.IsIn)
                {
                    // i advances only for input parameters, so prms lines up with the InParams
                    // order. Execute has already checked the count.
                    ins.Add(p.Name, convertFrom(p, prms[i++]));
                }
            }
        }

        private static string prepareInteger(string s, out int fromBase)
        {
            // Only a lowercase "0x" prefix selects base 16. Example: "0x1F" returns "1F" with base
            // 16, and any other text is returned unchanged with base 10.
            fromBase = 10;
            if (s.StartsWith("0x"))
            {
                fromBase = 16;
                return s.Substring("0x".Length);
            }
            return s;
        }

        /// <summary>
        /// Plain characters become their character codes, and \xHH becomes one byte. Example:
        /// "ab\x01" gives 0x61, 0x62, 0x01. A character above 255 makes Convert.ToByte throw
        /// OverflowException, which convertFrom reports.
        /// </summary>
        private static byte[] parseBinaryData(string s)
        {
            List<byte> ret = new List<byte>();
            char[] chars = s.ToCharArray() ;

            // it must not start with quotes
            if (s.StartsWith("\"") || s.StartsWith("'"))
            {
                throw new CmdParserException(String.Format("byte-array must not contain quotes: '{0}'", s));
            }

            // parse escape sequence, like \x01
            for (int i = 0; i < chars.Length; ++i)
            {
                if (chars[i] == '\\')
                {
                    // A backslash must start a \xHH sequence with two characters after the x, so
                    // any other backslash is rejected.
                    if (((i + 4) <= chars.Length) && (chars[i + 1] == 'x' || chars[i + 1] == 'X'))
                    {
                        StringBuilder hexDigits = new StringBuilder();
                        hexDigits.Append(chars[i + 2]).Append(chars[i + 3]);
                        try
                        {
                            ret.Add(Convert.ToByte(hexDigits.ToString(), 16));
                        }
                        catch (FormatException)
                        {
                            throw new CmdParserException(String.Format("incorrect byte-value format (\\xHH) in data: '{0}'", s));
                        }
                        catch (OverflowException)
                        {
                            throw new CmdParserException(String.Format("incorrect byte-value format (\\xHH) in data: '{0}'", s)); 
                        }
                        // Together with the loop's ++i, this skips all four characters of the
                        // sequence.
                        i += 3;
                    }
                    else
                    {
                        throw new CmdParserException(String.Format("incorrect byte-value format (\\xHH) in data: '{0}'", s));
                    }
                }
                else
                {
                    ret.Add(Convert.ToByte(chars[i]));
                }
            }
            return ret.ToArray();
        }

        private object convertFrom(ParameterInfo parameter, string s)
        {
            object val;

            try
            {
                // Types are matched exactly, in this order. Convert with base 16 reads hex as
                // two's complement, so "0xFF" for SByte gives -1.
                if (parameter.ParameterType == typeof(UInt16))
                {
                    int fromBase;
                    s = prepareInteger(s, out fromBase);
                    val = Convert.ToUInt16(s, fromBase);
                }
                else if (parameter.ParameterType == typeof(UInt32))
                {
                    int fromBase;
                    s = prepareInteger(s, out fromBase);
                    val = Convert.ToUInt32(s, fromBase);
                }
                else if (parameter.ParameterType == typeof(Byte))
                {
                    int fromBase;
                    s = prepareInteger(s, out fromBase);
                    val = Convert.ToByte(s, fromBase);
                }
                else if (parameter.ParameterType == typeof(SByte))
                {
                    int fromBase;
                    s = prepareInteger(s, out fromBase);
                    val = Convert.ToSByte(s, fromBase);
                }
                else if (parameter.ParameterType == typeof(int))
                {
                    int fromBase;
                    s = prepareInteger(s, out fromBase);
                    val = Convert.ToInt32(s, fromBase);
                }
                else if (typeof(Byte[]) == parameter.ParameterType)
                {
                    val = parseBinaryData(s);
                }
                else if (parameter.ParameterType.IsByRef && typeof(sbyte) == parameter.ParameterType.GetElementType())
                {
                    // By-ref sbyte parameters (SmbusReadBlock dataLength) are parsed as SByte, so
                    // the value must lie within -128..127.
                    int fromBase;
                    s = prepareInteger(s, out fromBase);
                    val = Convert.ToSByte(s, fromBase);
                }
                else if (parameter.ParameterType.IsByRef && typeof(Int32) == parameter.ParameterType.GetElementType())
                {
                    int fromBase;
                    s = prepareInteger(s, out fromBase);
                    val = Convert.ToInt32(s, fromBase);
                }
                else
                {
                    // This exception is not a CmdParserException, so the catches below do not
                    // convert it.
                    throw new InvalidOperationException(String.Format("{0} : unsupported input parameter type : {1}", parameter.Name, parameter.ParameterType));
                }
            }
            catch (FormatException)
            {
                // Raised when the digits are not valid in the chosen base.
                throw new CmdParserException(String.Format("cannot convert '{0}' to {1} (int)", s, parameter.Name));
            }
            catch (OverflowException)
            {
                throw new CmdParserException(String.Format("'{0}' cannot fit in an Int32 param {1}", s, parameter.Name));
            }
            catch (ArgumentOutOfRangeException)
            {
                // Convert throws this for an empty number, e.g. a bare "0x".
                throw new CmdParserException(String.Format("cannot convert '{0}' to {1} (int)", s, parameter.Name));
            }
            return val;
        }

        public string PrintOutParam(string name)
        {
            // The name must be a key of outs, or the dictionary throws.
            return print(outs[name], name);
        }

        private string printPrimitive(object value)
        {
            // Strings, StringBuilders and ints are printed as-is. Anything else is printed in hex,
            // so a uint 16 prints as "0x10".
            if (value.GetType() == typeof(string) || value.GetType() == typeof(StringBuilder) || value.GetType() == typeof(int))
            {
                return value.ToString();
            }
            return String.Format("0x{0:X}", value);
        }

        private string print(object value, string name)
        {
            StringBuilder sb = new StringBuilder();

            if (value.GetType().IsArray)
            {
                // Each element is printed under an indexed name, such as data[0] and data[1].
                var arr = (System.Collections.IEnumerable)value;
                int i = 0 ;
                foreach (var o in arr)
                {
                    sb.Append(print(o, name + "[" + (i++).ToString() + "]"));
                }
            }
            else
            {
                // A value with public instance fields prints as a braced block, with each field
                // printed recursively. Otherwise it prints as one "name = value" line.
                FieldInfo[] fields = value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);

                if (fields.Length > 0)
                {
                    sb.AppendLine(String.Format("\t{0} = {{", name));
                    foreach (var f in fields)
                    {
                        sb.Append(String.Format("\t{0}", print(f.GetValue(value), f.Name)));
                    }
                    sb.AppendLine("\t}");
                }
                else
                {
                    sb.AppendLine(String.Format("\t{0} = {1}", name, printPrimitive(value)));
                }
            }
            return sb.ToString();
        }
    }
}
