/*
 * Node of a parsed signature rule tree: each node holds a lowercased type and condition, an id and
 * child nodes. A new node defaults to the root type, an empty condition, id and child list, and
 * the SenTree component type.
 */
using System;
using System.Collections.Generic;
using NGAV.Const;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    public class Process
    {
        #region DataMembers
        private String _type;
        private String _condition;
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// The setter lowercases the value, so assigning null throws; condition behaves the same
        /// way.
        /// </summary>
        public String type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value.ToLower();
            }
        }


        public String condition
        {
            get
            {
                return _condition;
            }
            set
            {
                _condition = value.ToLower();
            }
        }

        public String UID { get; set; }
        public List<Process> process { get; set; }

        public Process()
        {
            type = ProcessTypes.Root.ToString().ToLower();
            condition = string.Empty;
            UID = string.Empty;
            _type = ProcessTypes.Root.ToString().ToLower();
            _condition = string.Empty;
            process = new List<Process>();
            ComponentType = ComponentType.SenTree;          
        }
        #endregion DataMembers

    }
}
