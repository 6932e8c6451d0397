/*
 * Parses one script line: the text after the first '=' is split on ';' and trimmed into Type,
 * Name, Label and optional flags. Fewer than three parts leaves every property at its default, and
 * a non-numeric first part makes int.Parse throw. Condition stays null unless a part supplies it,
 * and Utf8 is set only by the seven-part form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace updmanager_cli_net
{
    public class IniInnerScript
    {
        public int Type { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        public bool SkipErrors { get; set; }

        public bool FullExec { get; set; }

        public string Condition { get; set; }

        public bool Utf8 { get; set; }

        public IniInnerScript()
        {
        }

        public IniInnerScript(string input)
        {
            int t = input.IndexOf('=');
            List<string> parts = input.Substring(t + 1, input.Length - t - 1).Trim().Split(';').Select(x => x.Trim()).ToList();
            if (parts.Count >= 3)
            {
                this.Type = int.Parse(parts[0]);
                this.Name = parts[1];
                this.Label = parts[2];
                this.SkipErrors = false;
                this.FullExec = false;
                // Optional parts are read by how many there are: with four, the fourth part is
                // either a case-insensitive SKIPERRORS flag or the Condition.
                if(parts.Count > 3)
                {
                    if(parts.Count == 4)
                    {
                        if (parts[3].ToUpper() == "SKIPERRORS")
                        {
                            this.SkipErrors = true;
                        }
                        else this.Condition = parts[3];
                    }
                    else if(parts.Count == 5)
                    {
                        if (parts[3].ToUpper() == "SKIPERRORS")
                        {
                            this.SkipErrors = true;
                            this.Condition = parts[4];
                        }
                        else if(parts[4].ToUpper() == "SKIPERRORS")
                        {
                            this.SkipErrors = true;
                            this.Condition = parts[3];
                        }
                    }
                    else if(parts.Count >= 6)
                    {
                        if (parts[3].ToUpper() == "SKIPERRORS")
                        {
                            this.SkipErrors = true;
                        }
                        if (parts[4].ToUpper() == "FULLEXEC")
                        {
                            this.FullExec= true;
                        }
                        // An empty sixth part leaves Condition null rather than "".
                        if(parts[5] != "")
                        {
                            this.Condition = parts[5];
                        }
                        // UTF8 is honoured only when there are exactly seven parts; extra parts
                        // beyond that are ignored.
                        if(parts.Count == 7 && parts[6].ToUpper() == "UTF8")
                        {
                            this.Utf8= true;
                        }
                    }
                }
            }
        }
    }
}
