/*
 * Wraps one named shell command by deriving a lowercase key and an abbreviation from the name,
 * finding the matching public KEApiCS method by reflection, and sending execution to a supplied
 * delegate that reads the input dictionary, fills the output dictionary and returns a uint.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Peltebex.KEApi;


namespace Peltebex.KShell
{
    public class KEApiCommand
    {
        const string KEAPI_PREFIX = "KEApi";
        string name;     // GetStringDescriptor
        string key;      // getstringdescriptor
        string abbr;     // gsd
        MethodInfo methodInfo; // KEApiCS.KEApiGetStringDescriptor
        Func<Dictionary<string, object>, Dictionary<string, object>, uint> impl;

        public string Name
        {
            get { return name; }
        }

        public string Key
        {
            get { return key; }
        }

        public string Abbr
        {
            get { return abbr; }
        }

        public MethodInfo Method
        {
            get { return methodInfo; }
        }

        public KEApiCommand(string name, Func<Dictionary<string, object>, Dictionary<string, object>, uint> f)
        {
            this.name = name;
            this.key = name.ToLower();
            this.abbr = GetAbbr(name);
            this.impl = f;

            // Type.GetMethod returns null when no public method has this name, so Method may be
            // null; overloads of that name make it throw instead.
            this.methodInfo = typeof(KEApiCS).GetMethod(KEAPI_PREFIX + name);
        }

        /// <summary>
        /// Keeps only ASCII capitals, then lowercases them, so a name without capitals yields an
        /// empty abbreviation.
        /// </summary>
        static string GetAbbr(string word)
        {
            StringBuilder sb = new StringBuilder();
            char[] cs = word.ToCharArray();
            foreach (var c in cs)
            {
                if (c >= 'A' && c <= 'Z') sb.Append(c);
            }
            return sb.ToString().ToLower();
        }

        public uint Execute(Dictionary<string, object> ins, Dictionary<string, object> outs)
        {
            // The result comes only from the delegate; Method is not invoked here.
            return impl(ins, outs);
        }
    }
}
