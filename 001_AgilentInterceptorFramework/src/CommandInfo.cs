using System.Collections.Generic;
using System;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Data structure to hold all the information about a given command.
    /// </summary>
    public class CommandInfo
    {
        /// <summary>
        /// Text fields start as empty strings rather than null, so readers can use them without a
        /// null check until a caller assigns null.
        /// </summary>
        private string _FullText = "";          // The full text of the command, including the parameters
        private string _CommandText = "";       // Just the command part of the command, without any parameters
        private string _ArgumentText = "";      // Just the arguments as a single string
        private bool _IsQuery;                  // Flag indicating whether the command is a query or a command
        private bool _IsMatch;                  // Flag indicating whether this command matches the required input
        private string _FilterString = "";      // String containing the filter for this command
        private Dictionary<string, int> _NodeIndices; // Key-value pairs of unspecified nodes and their indexes

        /// <summary>
        /// A public field, not a property, so callers can replace the list; the constructor only
        /// guarantees it starts as an empty list.
        /// </summary>
        public List<CommandArgInfo> Arguments;   // The list of all the arguments

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandInfo()
        {
            // The dictionary is created here and never replaced, so GetNodeIndices never returns
            // null and the null check in GetNodeIndex is only a guard.
            _NodeIndices = new Dictionary<string, int>();
            Arguments = new List<CommandArgInfo>();
        }


        /// <summary>
        /// The complete command line, including any arguments or parameters
        /// </summary>
        public string FullText
        {
            get { return _FullText; }
            set { _FullText = value; }
        }

        /// <summary>
        /// The text of the command only (does not include the arguments / parameters)
        /// </summary>
        public string CommandText
        {
            get { return _CommandText; }
            set { _CommandText = value; }
        }

        /// <summary>
        /// The text of the arguments / parameters, each separated with a colon
        /// </summary>
        public string ArgumentText
        {
            get { return _ArgumentText; }
            set { _ArgumentText = value; }
        }


        /// <summary>
        /// Get or set the value indicating whether this command is a query command (ends in a question mark) or a parameter command (contains arguments)
        /// </summary>
        public bool IsQuery
        {
            get { return _IsQuery; }
            set { _IsQuery = value; }
        }

        /// <summary>
        /// Get or set the value indicating whether this command (or query) is to be acted upon
        /// </summary>
        public bool IsMatch
        {
            get { return _IsMatch; }
            set { _IsMatch = value; }
        }

        /// <summary>
        /// Get or set the filter string used for command filter matching.
        /// </summary>
        public string FilterString
        {
            get { return _FilterString; }
            set { _FilterString = value; }
        }
        /// <summary>
        /// Add a node short name and the corresponding integer index
        /// </summary>
        /// <param name="nodeShortName">The node short name (e.g., "TRACe")</param>
        /// <param name="index">The corresponding integer index (e.g., 1)</param>
        public void AddNodeIndex(string nodeShortName, int index)
        {
            // Dictionary.Add throws ArgumentException on a duplicate short name, so each node can
            // be given only one index per command. Keys compare case-sensitively, so "TRAC" and
            // "trac" are separate entries.
            _NodeIndices.Add(nodeShortName, index);
        }

        /// <summary>
        /// Return the key-value pair of node-index.  In the case where there are no specified indexes, this returns an empty (not null) dictionary.
        /// </summary>
        /// <returns>Returns the key-value pair of node-index. Never returns null, but may return an empty dictionary.</returns>
        public Dictionary<string, int> GetNodeIndices()
        {
            // This returns the live dictionary, not a copy, so changes made by the caller change
            // this command's indices.
            return _NodeIndices;
        }

        /// <summary>
        /// Returns the value of a specific node index.  Returns an alternative value of there no corresponding index.
        /// </summary>
        /// <param name="shortScpiMnemonic">The short version of the requested mnemonic (e.g., "SENS")</param>
        /// <param name="defaultValue">The value to return if there is no corresponding index</param>
        /// <returns>The index that corresponds to the requested mnemonic</returns>
        public int GetNodeIndex(string shortScpiMnemonic, int defaultValue)
        {
            // Each check falls back to defaultValue, so a node that was never added gives
            // defaultValue and no exception. For example, with only ("TRAC", 2) stored,
            // GetNodeIndex("SENS", 1) returns 1 and GetNodeIndex("TRAC", 1) returns 2.
            if(_NodeIndices == null)
                return defaultValue;
            if(_NodeIndices.Count == 0)
                return defaultValue;
            if(!_NodeIndices.ContainsKey(shortScpiMnemonic))
                return defaultValue;
            // The lookup is case-sensitive, so the mnemonic must be spelled the same way it was
            // added.
            return _NodeIndices[shortScpiMnemonic];
        }
    }
}
