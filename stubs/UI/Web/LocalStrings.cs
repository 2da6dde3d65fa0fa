// Working replacement of the platform framework (stubs/, see README): the local string tables.
using System;
using System.Collections.Generic;
using System.IO;
using Welririx.Core;

namespace Welririx.UI.Web
{
    /// <summary>
    /// One table of texts per applet class, read from a plain file of sections:
    /// <c>[ClassName]</c> followed by <c>Key=Text</c> lines.
    /// </summary>
    public class LocalStrings
    {
        readonly Dictionary<string, Dictionary<string, string>> m_tables = new Dictionary<string, Dictionary<string, string>>();

        public LocalStrings(string file)
        {
            Dictionary<string, string> table = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!m_tables.TryGetValue(name, out table)) m_tables[name] = table = new Dictionary<string, string>();
                }
                else if (table != null && line.IndexOf('=') > 0)
                {
                    int eq = line.IndexOf('=');
                    table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
                }
            }
        }

        /// <summary>The text of the key in the table of the owner's class (owner: an object or a Type); null when there is none.</summary>
        public string Find(object owner, string key)
        {
            Type type = owner as Type ?? (owner != null ? owner.GetType() : null);
            for (; type != null; type = type.BaseType)
            {
                Dictionary<string, string> table;
                string text;
                if (m_tables.TryGetValue(type.Name, out table) && table.TryGetValue(key, out text)) return text;
            }
            return null;
        }

        /// <summary>The owner's text for the key; the key itself when there is none.</summary>
        public string LoadLocalString(string key, object owner)
        {
            return Find(owner, key) ?? key;
        }

        /// <summary>Sets <paramref name="text"/> to the owner's text for the key; a missing text leaves it as it was and gives NoDataFound.</summary>
        public Result LoadLocalString(ref string text, object owner, string key)
        {
            string found = Find(owner, key);
            if (found == null) return Result.NoDataFound(this, "No local string " + key);
            text = found;
            return Result.Success;
        }
    }
}
