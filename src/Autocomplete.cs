/*
 * Completes the command line text to the left of the cursor, split into space-separated words.
 * With no words it lists every command name. With one word it lists the commands whose Key or Abbr
 * starts with that word, and sets ToRemove and ToReplace so the caller can swap the typed word for
 * the matches' common prefix. With more words it returns the typed first word followed by that
 * command's input parameter placeholders, or nothing when the command is unknown or has no input
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peltebex.KShell
{
    /* aaa bbb [*.*] -b --c?3                     <- line
     *         0123456789012345678901234
     * cursor  0 <= current_word.Length <= (Length of the Longest word) 
     */
    internal class Autocomplete
    {
        public int ToRemove
        {
            get;
            set;
        }

        public string ToReplace
        {
            get;
            set;
        }

        private string[] words;

        public Autocomplete(string substring)
        {
            // RemoveEmptyEntries collapses runs of spaces, so an empty or all-blank string gives
            // zero words.
            words = substring.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Example: "get " gives ["get", ""], so Complete takes the parameter-help branch
            // instead of matching names.
            if (words.Length > 0 && substring.Last() == ' ') { // aaa bbb (_)  <- curson is here
                var temp2 = words.ToList();
                temp2.Add("");
                words = temp2.ToArray();
            }
        }

        public string[] Complete()
        {
            if (words.Length == 0)
            {
                return KEApiFactory.Instance.GetAll().Select(x => x.Name).ToArray();
            }
            else if (words.Length == 1)
            {
                var result = Match(KEApiFactory.Instance.GetAll(), words[0]);
                // The caller deletes this many characters before the cursor.
                ToRemove = words[0].Length;
                ToReplace = GetLongestCommonPrefix(result);
                return result.ToArray();
            }
            else
            {
                try
                {
                    // Get throws KeyNotFoundException for an unknown name, which the catch below
                    // turns into an empty result.
                    var inParms = CmdParser.InParams(KEApiFactory.Instance.Get(words[0]));
                    if (inParms.Length == 0)
                    {
                        return new string[] { };
                    }
                    // The result has at least two entries here, so the caller always shows it as a
                    // list.
                    var temp = inParms.ToList();
                    temp.Insert(0, words[0]);
                    return temp.ToArray();
                }
                catch (KeyNotFoundException)
                {
                    return new string[] { };
                }
            }
        }

        private static bool Match(KEApiCommand command, string pattern)
        {
            return command.Key.StartsWith(pattern) || command.Abbr.StartsWith(pattern);
        }

        private IEnumerable<string> Match(IEnumerable<KEApiCommand> apis, string pattern)
        {
            // A blank pattern gives no matches.
            pattern = pattern.Trim().ToLower();
            if (pattern.Length == 0)
            {
                return Enumerable.Empty<string>();
            }
            return apis.Where(x => Match(x, pattern)).Select(x => x.Name);
        }

        /// <summary>
        /// The longest common prefix of names. E.g. "getA","getB" give "get".
        /// </summary>
        private static string GetLongestCommonPrefix(IEnumerable<string> names)
        {
            // Starts from the first name and drops trailing characters until every name starts
            // with it. Example: "getA", then "getB" shortens "getA" to "get".
            string res = names.FirstOrDefault();
            if (res == null)
            {
                return "";
            }
            foreach (string name in names)
            {
                while (!name.StartsWith(res))
                {
                    res = res.Substring(0, res.Length - 1);
                    if (res == "")
                    {
                        break;
                    }
                }
            }
            return res;
        }
    }
}
