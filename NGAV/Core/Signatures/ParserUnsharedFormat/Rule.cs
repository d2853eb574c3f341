/*
 * A parsed signature rule with a name, a lowercased uid and a root process node; a new rule starts
 * with empty strings and a default root node.
 */
using System;
using NGAV.Const;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    public class Rule
    {
        #region DataMembers
        private string _uid;
        public String uid
        {
            get
            {
                return _uid;
            }
            set
            {
                _uid = value.ToLower();
            }
        }
        public String Name { get; set; }
        public Process process { get; set; }

        public Rule()
        {
            uid = string.Empty;
            _uid = string.Empty;
            Name = string.Empty;
            process = new Process();
        }
        #endregion DataMembers
    }
}
