/*
 * Parses one "key=Name;Label" line: the text after the first '=' (or the whole line if there is
 * none) is split on ';' and each part is trimmed. For example, "x = a ; b" gives Name "a" and
 * Label "b", and any parts after the second are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace updmanager_cli_net
{
    public class IniInnerDesc
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public IniInnerDesc()
        {
        }

        public IniInnerDesc(string input)
        {
            int t = input.IndexOf('=');
            List<string> parts = input.Substring(t + 1, input.Length - t - 1).Trim().Split(';').Select(x => x.Trim()).ToList();
            if (parts.Count == 1)
            {
                this.Name = parts[0];
                this.Label = "";
            }
            if (parts.Count >= 2)
            {
                this.Name = parts[0];
                this.Label = parts[1];
            }
        }
    }
}
