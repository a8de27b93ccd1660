using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Agilent.Interceptor.Framework;
using Platform;
using Platform.Ext;


namespace RenteNix
{
    /// <summary>
    /// Custom Loss Compensation table computation
    /// </summary>
    internal class CustomMaskStore
    {
        /// <summary>
        /// Cached mask tables by name
        /// </summary>
        private Dictionary<string, CustomMaskTable> cachedTables = new Dictionary<string, CustomMaskTable>();

        /// <summary>
        /// Gets the <see cref="CustomMaskTable"/> with the specified name.
        /// </summary>
        /// <value>
        /// The <see cref="CustomMaskTable"/>.
        /// </value>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public CustomMaskTable this[string name]
        {
            get
            {
                // A missing name yields null instead of KeyNotFoundException; a null name throws
                // ArgumentNullException from the dictionary.
                if (this.cachedTables.ContainsKey(name))
                {
                    return this.cachedTables[name];
                }

                return null;
            }
        }
        /// <summary>
        /// Adds a new CustomMask table asmapt the specified table.
        /// </summary>
        /// <param name="table">The table.</param>
        public void Add(CustomMaskTable table)
        {
            // A table whose name is already stored replaces the old one. The name is read only
            // here, so renaming a table afterwards leaves it under its old key.
            if (this.cachedTables.ContainsKey(table.Name))
            {
                this.cachedTables[table.Name] = table;
            }
            else
            {
                this.cachedTables.Add(table.Name, table);
            }
        }

        /// <summary>
        /// Deletes the specified mask table name.
        /// </summary>
        /// <param name="name">The name.</param>
        public void Delete(string name)
        {
            if (this.cachedTables.ContainsKey(name))
            {
                this.cachedTables.Remove(name);
            }
        }

        /// <summary>
        /// Determines whether the store contains the specified CustomMast table name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if [contains] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(string name)
        {
            bool tblExists = false;
            // Linear scan with ordinal ==; gives the same answer as Exists for any non-null name,
            // and false for null where Exists throws.
            foreach (KeyValuePair<string, CustomMaskTable> kvp in this.cachedTables)
            {
                if (kvp.Key == name)
                {
                    tblExists = true;
                    break;
                }
            }

            return tblExists;
        }

        /// <summary>
        /// Determines whether the table with the specified name exists.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if [is table exist] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        public bool Exists(string name)
        {
            if (this.cachedTables.ContainsKey(name))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Persists the list; the tables are currently kept in memory only.
        /// </summary>
        public void Persist()
        {
        }
    }

    /// <summary>
    /// Wrapper for Custom Loss Compensation Table
    /// </summary>
    internal class CustomMaskTable
    {
        /// <summary>
        ///Name
        /// </summary>
        private string _Name;

        /// <summary>
        /// Offsets and Limits
        /// </summary>
        private List<double> _OffsetAndLimitList;

        /// <summary>
        /// Direction
        /// </summary>
        private CorrDirection _Direction;

        /// <summary>
        /// PortIndex
        /// </summary>
        private int _Port;

        /// <summary>
        /// DUT index
        /// </summary>
        private int _DutIndex;


        /// <summary>
        /// Gets or sets the Name of the Mask Table to be displayed in VXT
        /// </summary>
        /// <value>
        /// The Name of the Mask
        /// </value>
        public string Name
        {
            get
            {
                return this._Name;
            }

            set
            {
                this._Name = value;
            }
        }
        /// <summary>
        /// Gets or sets Offset And Limit List
        /// </summary>
        /// <value>
        /// The Offset And Limit List
        /// </value>
        public List<double> OffsetAndLimitList
        {
            get
            {
                return this._OffsetAndLimitList;
            }

            set
            {
                this._OffsetAndLimitList = value;
            }
        }


        /// <summary>
        /// Gets or sets the Direction 
        /// </summary>
        /// <value>
        /// The Direction 
        /// </value>
        public CorrDirection Direction
        {
            get
            {
                return this._Direction;
            }

            set
            {
                this._Direction = value;
            }
        }

        /// <summary>
        /// Gets or sets the Port  
        /// </summary>
        /// <value>
        /// The Port  
        /// </value>
        public int PortIndex
        {
            get
            {
                return this._Port;
            }

            set
            {
                this._Port = value;
            }
        }

        /// <summary>
        /// Gets or sets the DutIndex  
        /// </summary>
        /// <value>
        /// The DutIndex  
        /// </value>
        public int DutIndex
        {
            get
            {
                return this._DutIndex;
            }

            set
            {
                this._DutIndex = value;
            }
        }


        public CustomMaskTable()
        {

            // The list starts empty, so the Get methods return null until at least six values are
            // present.
            this._OffsetAndLimitList = new List<double>();
        }

        /// <summary>
        /// Gets the start frequencies from the flat array of offsets and Limits
        /// </summary>
        /// <returns></returns>
        public double[] GetStartFreqs()
        {
            // The list is read as flat pairs, a frequency at each even index and its limit at the
            // following odd index. The count must be even; an odd count makes the loop index past
            // freqAndLimits and throw. Below six values this returns null.
            if(this._OffsetAndLimitList.Count >= 6)
            {
                double[] freqAndLimits = new double[this._OffsetAndLimitList.Count / 2];
                int cntr = 0;
                for (cntr = 0; cntr < this._OffsetAndLimitList.Count; cntr = cntr+2)
                {
                    freqAndLimits.SetValue(this._OffsetAndLimitList[cntr], cntr / 2);
                }

                // Only part of the pair frequencies is returned, starting at index resultLen. With
                // 10 values (pairs f0..f4) resultLen is 2 and the result is [f2, f3]; with 6
                // values it is [f1].
                int resultLen = freqAndLimits.Length / 2;
                double[] result = new double[resultLen];
                Array.Copy(freqAndLimits, resultLen, result, 0, resultLen);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Gets the stop frequencies from the flat array of offsets and Limits
        /// </summary>
        /// <returns></returns>
        public double[] GetStopFreqs()
        {
            if (this._OffsetAndLimitList.Count >= 6)
            {
                double[] freqAndLimits = new double[this._OffsetAndLimitList.Count / 2];
                int cntr = 0;
                for (cntr = 0; cntr < this._OffsetAndLimitList.Count; cntr = cntr + 2)
                {
                    freqAndLimits.SetValue(this._OffsetAndLimitList[cntr], cntr / 2);
                }

                int resultLen = freqAndLimits.Length / 2;
                double[] result = new double[resultLen];
                // Same window shifted up by one pair, so each stop equals the next start. With 10
                // values the result is [f3, f4]; with 6 values it is [f2].
                Array.Copy(freqAndLimits, resultLen + 1, result, 0, resultLen);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Gets the start limits from the flat array of offsets and Limits
        /// </summary>
        /// <returns></returns>
        public double[] GetStartLimits()
        {
            if (this._OffsetAndLimitList.Count >= 6)
            {
                double[] freqAndLimits = new double[this._OffsetAndLimitList.Count / 2];
                int cntr = 0;
                for (cntr = 0; cntr < this._OffsetAndLimitList.Count; cntr = cntr + 2)
                {
                    freqAndLimits.SetValue(this._OffsetAndLimitList[cntr+1], cntr / 2);
                }

                int resultLen = freqAndLimits.Length / 2;
                double[] result = new double[resultLen];
                // Same window as GetStartFreqs applied to the limits: 10 values give [l2, l3].
                Array.Copy(freqAndLimits, resultLen, result, 0, resultLen);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Gets the stop limits from the flat array of offsets and Limits
        /// </summary>
        /// <returns></returns>
        public double[] GetStopLimits()
        {
            if (this._OffsetAndLimitList.Count >= 6)
            {
                double[] freqAndLimits = new double[this._OffsetAndLimitList.Count / 2];
                int cntr = 0;
                for (cntr = 0; cntr < this._OffsetAndLimitList.Count; cntr = cntr + 2)
                {
                    freqAndLimits.SetValue(this._OffsetAndLimitList[cntr+1], cntr / 2);
                }

                int resultLen = freqAndLimits.Length / 2;
                double[] result = new double[resultLen];
                // Same window as GetStopFreqs applied to the limits: 10 values give [l3, l4].
                Array.Copy(freqAndLimits, resultLen + 1, result, 0, resultLen);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Gets the states from the flat array of offsets and Limits
        /// </summary>
        /// <returns></returns>
        public string GetStates()
        {
            // Pairs minus one, halved. With 10 values: 5 - 1 = 4, 4 / 2 = 2, giving "1,1", one
            // entry per value GetStartFreqs returns for that count. An empty list gives -1 / 2,
            // which truncates to 0, so the result is an empty string.
            int length = this._OffsetAndLimitList.Count / 2 - 1;
            int resultLen = length / 2;
            string states = "";
            for (int cntr = 0; cntr < resultLen; cntr++)
            {
                states += "1,";
            }

            // Trim drops the trailing comma the loop leaves behind.
            return states.Trim(new char[] { ',' });
        }

        /// <summary>
        /// Gets the FailMask list for the tokens 
        /// </summary>
        /// <returns></returns>
        public string GetLimitFailMask()
        {
            // Same count as GetStates; 10 values give "REL,REL".
            int length = this._OffsetAndLimitList.Count / 2 - 1;
            int resultLen = length / 2;
            string failmask = "";
            for (int cntr = 0; cntr < resultLen; cntr++)
            {
                failmask += "REL,";
            }

            return failmask.Trim(new char[] { ',' });
        }
    }

    /// <summary>
    /// Custom Loss Compensation Table read write computation
    /// </summary>
    internal class PathLossTableStore
    {
        /// <summary>
        /// Cached path loss tables by name
        /// </summary>
        private Dictionary<string, PathLossTable> cachedTables = new Dictionary<string, PathLossTable>();

        /// <summary>
        /// Gets the <see cref="PathLossTable"/> with the specified name.
        /// </summary>
        /// <value>
        /// The <see cref="PathLossTable"/>.
        /// </value>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public PathLossTable this[string name]
        {
            get
            {
                if (this.cachedTables.ContainsKey(name))
                {
                    return this.cachedTables[name];
                }

                return null;
            }
        }
        /// <summary>
        /// Adds a new PathLoss table asmapt the specified table.
        /// </summary>
        /// <param name="table">The table.</param>
        public void Add(PathLossTable table)
        {
            if (this.cachedTables.ContainsKey(table.Name))
            {
                this.cachedTables[table.Name] = table;
            }
            else
            {
                this.cachedTables.Add(table.Name, table);
            }
        }

        /// <summary>
        /// Deletes the specified pathloss table name.
        /// </summary>
        /// <param name="name">The name.</param>
        public void Delete(string name)
        {
            if (this.cachedTables.ContainsKey(name))
            {
                this.cachedTables.Remove(name);
            }
        }

        /// <summary>
        /// Determines whether the store contains a disabled table with the specified Cset.
        /// </summary>
        /// <param name="cset">The Cset.</param>
        /// <returns>
        ///   <c>true</c> if [contains] [the specified Cset]; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsCSet(int cset)
        {
            bool tblExists = false;
            foreach (KeyValuePair<string, PathLossTable> kvp in this.cachedTables)
            {
                // Only disabled tables count; an enabled table with the same CSet is ignored.
                if (kvp.Value.CSet == cset)
                {
                    if (kvp.Value.Enable == false)
                    {
                        tblExists = true;
                        break;
                    }
                }
            }

            return tblExists;
        }

        /// <summary>
        /// Finds an avaiable (disabled) table with the specified name
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   The avaiable table; otherwise, <c>null</c>.
        /// </returns>
        public PathLossTable ContainsAvaiableTable(string name)
        {
            int index = 0;
            PathLossTable table = null;
            foreach (KeyValuePair<string, PathLossTable> kvp in this.cachedTables)
            {
                // The match is on the Name property, but the return looks the table up by key,
                // which relies on the key still equalling Name as it was when the table was added.
                if (kvp.Value.Name == name)
                {
                    if (kvp.Value.Enable == false)
                    {
                        table = this.cachedTables[name];
                        return table;
                    }
                }
                index++;
            }

            return null;
        }

        /// <summary>
        /// Determines whether the table with the specified name exists.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if [is table exist] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        public bool Exists(string name)
        {
            if (this.cachedTables.ContainsKey(name))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Persists the list; the tables are currently kept in memory only.
        /// </summary>
        public void Persist()
        {
        }
    }

    /// <summary>
    /// Wrapper for Custom Loss Compensation Table
    /// </summary>
    internal class PathLossTable
    {
        /// <summary>
        ///Name
        /// </summary>
        private string _Name;

        /// <summary>
        /// Offsets and Loss
        /// </summary>
        private List<double> _OffsetAndLossList;

        /// <summary>
        /// Direction
        /// </summary>
        private CorrDirection _Direction;

        /// <summary>
        /// PortIndex
        /// </summary>
        private int _Port;

        /// <summary>
        /// DUT index
        /// </summary>
        private int _DutIndex;

        /// <summary>
        /// rf port numb
        /// </summary>
        private int _RFPortNumb;

        /// <summary>
        /// correction set number
        /// </summary>
        private int _CSet;

        /// <summary>
        /// A bool to enable or disable this pathloss table 
        /// </summary>
        private bool _Enable;

        /// <summary>
        /// Gets or sets the Name of the Pathloss Table
        /// </summary>
        /// <value>
        /// The Name of the Pathloss
        /// </value>
        public string Name
        {
            get
            {
                return this._Name;
            }

            set
            {
                this._Name = value;
            }
        }
        /// <summary>
        /// Gets or sets Offset And Loss List
        /// </summary>
        /// <value>
        /// The Offset And Loss List
        /// </value>
        public List<double> OffsetAndLossList
        {
            get
            {
                return this._OffsetAndLossList;
            }

            set
            {
                this._OffsetAndLossList = value;
            }
        }


        /// <summary>
        /// Gets or sets the Direction 
        /// </summary>
        /// <value>
        /// The Direction 
        /// </value>
        public CorrDirection Direction
        {
            get
            {
                return this._Direction;
            }

            set
            {
                this._Direction = value;
            }
        }

        /// <summary>
        /// Gets or sets the Port  
        /// </summary>
        /// <value>
        /// The Port  
        /// </value>
        public int PortIndex
        {
            get
            {
                return this._Port;
            }

            set
            {
                this._Port = value;
            }
        }

        /// <summary>
        /// Gets or sets the DutIndex  
        /// </summary>
        /// <value>
        /// The DutIndex  
        /// </value>
        public int DutIndex
        {
            get
            {
                return this._DutIndex;
            }

            set
            {
                this._DutIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the RFPortNumb  
        /// </summary>
        /// <value>
        /// The RFPortNumb
        /// </value>
        public int RFPortNumb
        {
            get
            {
                return this._RFPortNumb;
            }

            set
            {
                this._RFPortNumb = value;
            }
        }

        /// <summary>
        /// Gets or sets the CSet  
        /// </summary>
        /// <value>
        /// The CSet   
        /// </value>
        public int CSet
        {
            get
            {
                return this._CSet;
            }

            set
            {
                this._CSet = value;
            }
        }

        /// <summary>
        /// Gets or sets the Table Enablement flag
        /// </summary>
        /// <value>
        /// True if the table is enabled
        /// </value>
        public bool Enable
        {
            get
            {
                return this._Enable;
            }

            set
            {
                this._Enable = value;
            }
        }

        /// <summary>
        /// Enable starts false, so a new table counts as available to ContainsCSet and
        /// ContainsAvaiableTable until it is enabled.
        /// </summary>
        public PathLossTable()
        {

            this._OffsetAndLossList = new List<double>();
        }
    }

    /// <summary>
    /// Correction Table Store
    /// </summary>
    internal class CorrectionTableStore
    {
        /// <summary>
        /// Fifty slots are created up front and reused, never replaced, so the indexer never
        /// returns null for 0 to 49; any other index throws IndexOutOfRangeException.
        /// </summary>
        PathLossTable[] correctionTables = new PathLossTable[50];
        private List<int> _correcttableForsource;
        private List<int> _correcttableForSense;
        public PathLossTable this[int tableindex]
        {
            get
            {
                return this.correctionTables[tableindex];
            }
        }

        public CorrectionTableStore()
        {
            for (int j = 0; j < 50; j++)
            {
                this.correctionTables[j] = new PathLossTable();
            }

            this._correcttableForsource = new List<int>();
            this._correcttableForSense = new List<int>();
        }

        /// <summary>
        /// Adds a new PathLoss table asmapt the specified table.
        /// </summary>
        /// <param name="table">The table.</param>
        public void Add(int corrTableIndex, PathLossTable table, RenteNix.CorrDirection dir, int dutindex, int portindex, int rfportNumb, string name)
        {
            // The slot index doubles as the correction set number, so CSet equals the slot
            // position for every table set here. Only the descriptor fields are written; the
            // slot's OffsetAndLossList and Enable keep their previous values.
            this.correctionTables[corrTableIndex].CSet = corrTableIndex;
            this.correctionTables[corrTableIndex].Direction = dir;
            this.correctionTables[corrTableIndex].DutIndex = dutindex;
            this.correctionTables[corrTableIndex].PortIndex = portindex;
            this.correctionTables[corrTableIndex].RFPortNumb = rfportNumb;
            this.correctionTables[corrTableIndex].Name = name;
            // Each index is recorded at most once per list; any direction other than SOURCE or
            // SENSE is recorded in both lists.
            if (dir == CorrDirection.SOURCE)
            {
                if (!this._correcttableForsource.Contains(corrTableIndex))
                {
                    this._correcttableForsource.Add(corrTableIndex);
                }
            }
            else if (dir == CorrDirection.SENSE)
            {
                if (!this._correcttableForSense.Contains(corrTableIndex))
                {
                    this._correcttableForSense.Add(corrTableIndex);
                }
            }
            else 
            {
                if (!this._correcttableForsource.Contains(corrTableIndex))
                {
                    this._correcttableForsource.Add(corrTableIndex);
                }

                if (!this._correcttableForSense.Contains(corrTableIndex))
                {
                    this._correcttableForSense.Add(corrTableIndex);
                }
            }            
        }

        public List<int> correctionTableForSource
        {
            get
            {
                // The live list is returned, so changes made by callers alter what Add and the
                // next-index search see.
                return _correcttableForsource;
            }
            set
            {
                this._correcttableForsource = value;
            }
        }

        public List<int> correctionTableForSense
        {
            get
            {
                return _correcttableForSense;
            }
            set
            {
                this._correcttableForSense = value;
            }
        }

        /// <summary>
        /// Finds the correction set of the matching table; returns -1 if none matches.
        /// </summary>
        public int FindCorrectionTableIndex(int dutindex, int pmask, int rfport, RenteNix.CorrDirection dir)
        {
            // All 50 slots are scanned, unused ones included. After Reset every slot reads CSet 0,
            // SENSE, DutIndex 0, PortIndex 0 and RFPortNumb 0, so a SENSE query for all zeros
            // matches an unused slot and returns 0 rather than -1.
            foreach (PathLossTable itbl in this.correctionTables)
            {
                if (itbl.DutIndex == dutindex && itbl.RFPortNumb== rfport &&  itbl.Direction == dir && itbl.PortIndex == pmask)
                {
                    return itbl.CSet;
                }

            }

            return -1;
        }

        public int FindNextAvailableCorrectionTableIndex(int dutindex, int pmask, int rfport, RenteNix.CorrDirection dir)
        {
            
            // A slot already matching RF port, dut, port mask and direction is returned first, so
            // repeated calls for the same path reuse its set number instead of taking a new one.
            if (dir == CorrDirection.SENSE)
            {
                //search for recall state
                foreach (PathLossTable itbl in this.correctionTables)
                {
                    if (itbl.RFPortNumb == rfport &&  itbl.DutIndex == dutindex && itbl.PortIndex == pmask && dir == itbl.Direction)
                    {
                        return itbl.CSet;
                    }
                }

                //search for first available
                if (correctionTableForSense.Count == 0)
                    return 1;
                else
                {
                    // Sense sets start at 1 and step by 2, giving odd numbers 1, 3, 5; a list of
                    // [1, 3] yields 5. Nothing caps the result at 49, and Add with a larger index
                    // throws IndexOutOfRangeException.
                    return correctionTableForSense.Max() + 2;
                }
            }
            else 
            {
                foreach (PathLossTable itbl in this.correctionTables)
                {
                    if (itbl.RFPortNumb == rfport && itbl.DutIndex == dutindex && itbl.PortIndex == pmask && dir == itbl.Direction)
                    {
                        return itbl.CSet;
                    }
                }

                //search for first available
                if (correctionTableForSource.Count == 0)
                    return 2;
                else
                {
                    // Source sets start at 2 and step by 2, giving 2, 4, 6. An index added with a
                    // direction other than SOURCE or SENSE sits in both lists, so it also raises
                    // this maximum.
                    return correctionTableForSource.Max() + 2;
                }

            }
        }

        /// <summary>
        /// Reset the Compensation Tables store.
        /// </summary>
        public void Reset()
        {
            for (int j = 0; j < 50; j++)
            {
                // Only the descriptor fields are reset; loss lists and Enable flags stay as they
                // were. Direction is set to SENSE, which is why zeroed slots can match SENSE
                // lookups.
                this.correctionTables[j].CSet = 0;
                this.correctionTables[j].Direction = CorrDirection.SENSE;
                this.correctionTables[j].DutIndex = 0;
                this.correctionTables[j].PortIndex = 0;
                this.correctionTables[j].RFPortNumb = 0;
                this.correctionTables[j].Name = "";
            }

            // Emptying both lists restarts the next-index search at 1 for sense and 2 for source.
            this._correcttableForsource.Clear();
            this._correcttableForSense.Clear();
        }
    }

    /// <summary>
    /// Waveform information  Store
    /// </summary>
    internal class WlanTableStore
    {
        private Dictionary<int, string> cachedSourceTables = new Dictionary<int, string>();
        private Dictionary<int, string> cachedSenseTables = new Dictionary<int, string>();

        public string this[int dutIndex, int portIndex, CorrDirection dir]
        {
            get
            {
                // The key packs dut and port as dut * 10 + port, e.g. dut 2, port 3 gives 23.
                // Ports must stay within 0 to 9: dut 1, port 12 also gives 22 and would share the
                // entry of dut 2, port 2. Directions other than SOURCE and SENSE return null.
                int key = dutIndex * 10 + portIndex;
                if (dir == CorrDirection.SOURCE)
                {
                    if (this.cachedSourceTables.ContainsKey(key))
                    {
                        return this.cachedSourceTables[key];
                    }
                }
                else if (dir == CorrDirection.SENSE)
                {
                    if (this.cachedSenseTables.ContainsKey(key))
                    {
                        return this.cachedSenseTables[key];
                    }
                }

                
                return null;
            }
        }

        /// <summary>
        /// Adds a table name for the specified dut, port and direction.
        /// </summary>
        /// <param name="name">The table name.</param>
        public void Add(int dutIndex, int portIndex, string name, CorrDirection dir)
        {
            // Same key scheme as the indexer; an existing name for the key is replaced. Directions
            // other than SOURCE and SENSE are ignored.
            int key = dutIndex * 10 + portIndex;
            if (dir == CorrDirection.SOURCE)
            {
                if (this.cachedSourceTables.ContainsKey(key))
                {
                    this.cachedSourceTables[key] = name;
                }
                else
                {
                    this.cachedSourceTables.Add(key, name);
                }
            }
            else if (dir == CorrDirection.SENSE)
            {
                if (this.cachedSenseTables.ContainsKey(key))
                {
                    this.cachedSenseTables[key] = name;
                }
                else
                {
                    this.cachedSenseTables.Add(key, name);
                }
            }
        }

        /// <summary>
        /// Deletes the table name for the specified dut, port and direction.
        /// </summary>
        public void Delete(int dutIndex, int portIndex, string name, CorrDirection dir)
        {
            // Same key scheme; a missing key or another direction leaves the store unchanged.
            int key = dutIndex * 10 + portIndex;
            if (dir == CorrDirection.SOURCE)
            {
                if (this.cachedSourceTables.ContainsKey(key))
                {
                    this.cachedSourceTables.Remove(key);
                }
            }
            else if (dir == CorrDirection.SENSE)
            {
                if (this.cachedSenseTables.ContainsKey(key))
                {
                    this.cachedSenseTables.Remove(key);
                }
            }
        }

        /// <summary>
        /// Retrieve the table name for the specified dut, port and direction.
        /// </summary>
        public string GetTableName(int dutIndex, int portIndex, CorrDirection dir)
        {
            // Same lookup as the indexer, with the same null results.
            int key = dutIndex * 10 + portIndex;
            if (dir == CorrDirection.SOURCE)
            {
                if (this.cachedSourceTables.ContainsKey(key))
                {
                    return this.cachedSourceTables[key];
                }
            }
            else if (dir == CorrDirection.SENSE)
            {
                if (this.cachedSenseTables.ContainsKey(key))
                {
                    return this.cachedSenseTables[key];
                }
            }

            return null;
        }

        /// <summary>
        /// Persists the list; the tables are currently kept in memory only.
        /// </summary>
        public void Persist()
        {
        }
    }

    /// <summary>
    /// WLAN standard with its numeric value and name
    /// </summary>
    public class WlanStandard
    {
        public string name { get; set; }
        public int value { get; set; }

        /// <summary>
        /// value distinguishes the entries; names repeat, with several sharing "BG" or "AG", so a
        /// name cannot be mapped back to one standard. Value 24 is not assigned.
        /// </summary>
        public static readonly WlanStandard N5 = new WlanStandard(36, "N5");
        public static readonly WlanStandard N10 = new WlanStandard(37, "N10");
        public static readonly WlanStandard N20 = new WlanStandard(0, "N20");
        public static readonly WlanStandard N40 = new WlanStandard(1, "N40");
        public static readonly WlanStandard AC20 = new WlanStandard(2, "AC20");
        public static readonly WlanStandard AC40 = new WlanStandard(3, "AC40");
        public static readonly WlanStandard AC80 = new WlanStandard(4, "AC80");
        public static readonly WlanStandard ACT80 = new WlanStandard(5, "ACT80");
        public static readonly WlanStandard AC160 = new WlanStandard(6, "AC160");
        public static readonly WlanStandard AX20 = new WlanStandard(7, "AX20");
        public static readonly WlanStandard AX40 = new WlanStandard(8, "AX40");
        public static readonly WlanStandard AX80 = new WlanStandard(9, "AX80");
        public static readonly WlanStandard AXT80 = new WlanStandard(10, "AXT80");
        public static readonly WlanStandard AX160 = new WlanStandard(11, "AX160");
        public static readonly WlanStandard AXOFDMA20 = new WlanStandard(12, "AXOFDMA20");
        public static readonly WlanStandard AXOFDMA40 = new WlanStandard(13, "AXOFDMA40");
        public static readonly WlanStandard AXOFDMA80 = new WlanStandard(14, "AXOFDMA80");
        public static readonly WlanStandard AXOFDMAT80 = new WlanStandard(15, "AXOFDMAT80");
        public static readonly WlanStandard AXOFDMA160 = new WlanStandard(16, "AXOFDMA160");
        public static readonly WlanStandard P5 = new WlanStandard(17, "P5");
        public static readonly WlanStandard P10 = new WlanStandard(18, "JP10");
        public static readonly WlanStandard P20 = new WlanStandard(19, "AG");
        public static readonly WlanStandard BL1 = new WlanStandard(20, "BG");
        public static readonly WlanStandard BL2 = new WlanStandard(21, "BG");
        public static readonly WlanStandard BL5_5 = new WlanStandard(22, "BG");
        public static readonly WlanStandard BL11 = new WlanStandard(23, "BG");
        public static readonly WlanStandard BS2 = new WlanStandard(25, "BG");
        public static readonly WlanStandard BS5_5 = new WlanStandard(26, "BG");
        public static readonly WlanStandard BS11 = new WlanStandard(27, "BG");
        public static readonly WlanStandard A6 = new WlanStandard(28, "AG");
        public static readonly WlanStandard A9 = new WlanStandard(29, "AG");
        public static readonly WlanStandard A12 = new WlanStandard(30, "AG");
        public static readonly WlanStandard A18 = new WlanStandard(31, "AG");
        public static readonly WlanStandard A24 = new WlanStandard(32, "AG");
        public static readonly WlanStandard A36 = new WlanStandard(33, "AG");
        public static readonly WlanStandard A48 = new WlanStandard(34, "AG");
        public static readonly WlanStandard A54 = new WlanStandard(35, "AG");

        /// <summary>
        /// The private constructor limits instances to the fields above, so reference comparison
        /// between them works.
        /// </summary>
        private WlanStandard(int value, String name)
        {
            this.value = value;
            this.name = name;
        }

        /// <summary>
        /// Returns the name, so entries that share a name print alike.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }

    #region BT

    /// <summary>
    /// Wrapper for MXG_BT filter table
    /// </summary>
    public class MXGPathLossTable
    {
        //SummaryTable is of type (key,value) 
        private Dictionary<double, double> valueTables = new Dictionary<double, double>();

        /// <summary>
        /// Frequency locator
        /// </summary>
        /// <value>
        /// The key (Frequency).
        /// </value>
        /// <param name="freq">The frequency.</param>
        /// <returns></returns>
        public double this[double freq]
        {
            get
            {
                // Exact double key match only; a frequency carrying rounding error misses here and
                // goes through interpolation.
                if (this.valueTables.ContainsKey(freq))
                {
                    return this.valueTables[freq];
                }

                return this.LinearInterpolation(freq);
            }
        }

        /// <summary>
        /// Adds to Frequency Index
        /// </summary>
        /// <param name="freq">The freq.</param>
        /// <param name="value">The MXG_BT Loss.</param>
        public void Add(double freq, double value)
        {
            // Adding an existing frequency replaces its loss value.
            if (this.valueTables.ContainsKey(freq))
            {
                this.valueTables[freq] = value;
            }
            else
            {
                this.valueTables.Add(freq, value);
            }
        }

        /// <summary>
        /// Deletes index at frequency
        /// </summary>
        /// <param name="freq">The freq.</param>
        public void Delete(double freq)
        {
            if (this.valueTables.ContainsKey(freq))
            {
                this.valueTables.Remove(freq);
            }
        }

        /// <summary>
        /// Determines whether the specified freqency exists.
        /// </summary>
        /// <param name="freq">The freq.</param>
        /// <returns>
        ///   <c>true</c> if [is frequency exists] [the specified key]; otherwise, <c>false</c>.
        /// </returns>
        public bool Exists(double freq)
        {
            if (this.valueTables.ContainsKey(freq))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Persists this instance; the table is currently kept in memory only.
        /// </summary>
        public void Persist()
        {
        }

        /// <summary>
        /// Between two entries the loss is interpolated linearly; below the first entry the first
        /// value is returned; an empty table gives 0. With 2400 -&gt; 1.0 and 2480 -&gt; 3.0, a
        /// query at 2440 gives slope 2.0 / 80 = 0.025 and result 0.025 * 40 + 1.0 = 2.0, and a
        /// query at 2300 gives 1.0.
        /// </summary>
        private double LinearInterpolation(double freq)
        {
            double retVal = 0;
            bool nextFreqFound = false;
            double closestLower = 0d;
            double closestUpper = 0d;
            double highestFreqLevel = 0d;

            int iter = 0;
            // The scan stops at the first key above freq and keeps the last key at or below it, so
            // it expects the entries to enumerate in ascending frequency order.
            foreach (KeyValuePair<double, double> kvp in this.valueTables)
            {
                // Comparing the difference with double.Epsilon works as key <= freq; the next
                // branch as key > freq.
                if ((kvp.Key - freq) < double.Epsilon)
                {
                    closestLower = kvp.Key;
                    if (iter == 0)
                    {
                        double lowestFreqLevel = this.valueTables[kvp.Key];
                    }
                    if (iter == this.valueTables.Count - 1)
                    {
                        highestFreqLevel = this.valueTables[kvp.Key];
                    }
                }
                else if ((kvp.Key - freq) > double.Epsilon)
                {
                    closestUpper = kvp.Key;
                    nextFreqFound = true;
                    break;
                }

                iter++;
            }

            if (nextFreqFound)
            {
                // closestLower stays 0 when no key lies at or below freq, so 0 stands for "no
                // lower entry"; stored frequencies must be positive for this to hold.
                if (closestLower > 0d)
                {
                    /*Linear Interpolation*/
                    double deltaVal = 0;
                    
					deltaVal = (this.valueTables[closestUpper] - this.valueTables[closestLower]) / (closestUpper - closestLower);
					
					retVal = deltaVal * (freq - closestLower) + this.valueTables[closestLower];
                }
                else
                {
                    // freq lies below the first entry, so that entry's value is used unchanged.
                    retVal = this.valueTables[closestUpper];
                }
            }
            else
            {
                // No key lies above freq, so the value captured from the last entry is returned.
                if (closestLower > 0d)
                {
                    retVal = highestFreqLevel;
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Wrapper for MXG_BT filter table
    /// </summary>
    public class BTPathLossTable : MXGPathLossTable
    {
    }

    /// <summary>
    /// Wrapper for MXG_BT filter table for Source
    /// </summary>
    public class BTSourcePathLossTable : BTPathLossTable
    {
    }

    /// <summary>
    /// Wrapper for MXG_BT filter table for Sense
    /// </summary>
    public class BTSensePathLossTable : BTPathLossTable
    {
    }

    #endregion BT


    #region ZIGBEE

    /// <summary>
    /// Wrapper for MXG_ZIGBEE filter tab
    /// </summary>
    public class ZigbeePathLossTable : MXGPathLossTable
    {
    }

    /// <summary>
    /// Wrapper for MXG_ZIGBEE filter tab for Source
    /// </summary>
    public class ZigbeeSourcePathLossTable : ZigbeePathLossTable
    {
    }

    /// <summary>
    /// Wrapper for MXG_ZIGBEE filter tab for Sense
    /// </summary>
    public class ZigbeeSensePathLossTable : ZigbeePathLossTable
    {
    }

    #endregion ZIGBEE

    #region ZIGBEEPORT

    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Port Module translation table
        /// </summary>
        public partial class ZigbeePorts
        {
            // Direct mapping from Dut Port to Module and Rfio
            public SortedDictionary<int, ModuleInfo> m_DutportModuleMap = new SortedDictionary<int, ModuleInfo>();

            // Module to Dut Port mapping
            public SortedDictionary<int, List<int>> m_ModuleDutportMap = new SortedDictionary<int, List<int>>();

            // List of active port nums as set in the ActivePortMask
            private List<int> m_activePortNums = new List<int>();

            // active instrument dictionary 
            private List<InstIo> m_activeInsts = new List<InstIo>();

            // active module list
            private List<ModuleInfo> m_activeModules = new List<ModuleInfo>();

            public ZigbeePorts()
            {

            }

            /// <summary>
            /// Translate Dut Port number to rfio number. Return -1 if Dut port is invalid.
            /// </summary>
            /// <param name="port_num"></param>
            /// <returns></returns>
            public int DutPortToRfioNum (int port_num)
            {
                try
                {
                    // Any exception, such as a missing port, gives -1.
                    return m_DutportModuleMap[port_num].m_rfioNum;
                }
                catch
                {
                    return -1;
                }
            }

            /// <summary>
            /// Translate Dut Port number to module number. Return -1 if Dut port is invalid.
            /// </summary>
            /// <param name="port_num"></param>
            /// <returns></returns>
            public int DutPortToModuleNum(int port_num)
            {
                try
                {
                    // Any failure, including a missing port or a null Inst, gives -1.
                    return m_DutportModuleMap[port_num].Inst.ModuleIndex;
                }
                catch
                {
                    return -1;
                }
            }

            /// <summary>
            /// Find Dut Ports that correspond to the Modulei index. Return null if module doesn't exist.
            /// </summary>
            /// <param name="moduleidx"></param>
            /// <returns></returns>
            public List<int> ModuleIndexToDutPorts (int moduleidx)
            {
                try
                {
                    // The map's own list is returned, not a copy; a missing module gives null.
                    return m_ModuleDutportMap[moduleidx];
                }
                catch
                {
                    return null;
                }
            }

            public void SetActiveMask(int dut_port_mask)// sets portmask
            {
                // Clear the list of the active, otherwise we might 
                // not see updates if the cards were reset.
                m_activeMask = 0; 

                m_activePortNums.Clear();
                m_activeInsts.Clear();
                m_activeModules.Clear();

                int val = 1;

                // Bit i-1 of the mask selects DUT port i, for ports 1 to 32; mask 0x5 activates
                // ports 1 and 3. Bit 31 is the sign bit, so a negative mask includes port 32.
                for (int i = 1; i <= 32; i++)
                {
                    bool active = !((dut_port_mask & val) == 0);

                    // We can't be sure that Dut ports are always indexed from 1 and without gaps
                    // so we check if the key is in the dictionary first. 
                    // Also check for active==true because we might deactivate entire cards
                    // which leave the module list alone.

                    if (m_DutportModuleMap.ContainsKey(i))
                    {
                        ModuleInfo pmod = m_DutportModuleMap[i];

                        pmod.IsActive = active;  // NOTE that we deactivate certain modules regardless of entire cards
                                                 // being deactivated!
                        if (active) // need to know the active ones so we can read EVM results later
                        {
                            // The three lists grow together in ascending port order, so index k
                            // refers to the same port in each.
                            m_activePortNums.Add(i);
                            m_activeModules.Add(pmod);
                            m_activeInsts.Add(pmod.Inst);
                        }
                    }

                    val = val << 1;
                }

                // The full mask is stored even when some of its bits name unmapped ports. If the
                // loop throws, the mask keeps the 0 set at the start.
                m_activeMask = dut_port_mask;
            }

            /// <summary>
            /// Send the SCPI command to the active set of instruments
            /// </summary>
            /// <param name="format"></param>
            /// <param name="args"></param>
            public void WriteAllActiveInst (string format, params object[] args)
            {
                // Formatted once so every instrument receives identical text. Literal braces in a
                // SCPI string must be doubled, or String.Format throws FormatException.
                string modCmd = String.Format(format, args);

                // loop through the active instrument list
                foreach (InstIo inst in m_activeInsts)
                {
                    // An exception from one instrument ends the loop, so instruments later in the
                    // list are not written. If two active ports map to the same InstIo, it
                    // receives the command once per port.
                    inst.Write(modCmd);
                }
            }

            /// <summary>
            /// Send a query to the active set of instruments
            /// </summary>
            /// <param name="format"></param>
            /// <param name="args"></param>
            public List<string> QueryAllActiveInst(string format, params object[] args)
            {
                List<string> results = new List<string>();

                string modCmd = String.Format(format, args);
                string res;
                foreach (InstIo inst in m_activeInsts)
                {
                    // Results follow the order of the active list, so results[k] belongs to the
                    // k-th active port number. With no active ports the list is empty.
                    res = inst.Query(modCmd);
                    results.Add(res);
                }

                return results;

            }

            /// <summary>
            /// Check if the dut port is active
            /// </summary>
            /// <param name="dut_port_num"></param>
            /// <returns></returns>
            public bool IsActive (int dut_port_num)
            {
                // The key is checked first, so an unmapped port reports false instead of throwing.
                bool retVal = m_DutportModuleMap.ContainsKey(dut_port_num) && (m_DutportModuleMap[dut_port_num].IsActive);

                return retVal;
            }

            /// <summary>
            /// Get the InstIo based on the port number
            /// </summary>
            /// <param name="dut_port_num"></param>
            /// <returns></returns>
            public InstIo Inst (int dut_port_num)
            {
                // Unlike IsActive, an unmapped port throws KeyNotFoundException, and Write and
                // Query inherit this. The active flag is not checked.
                return m_DutportModuleMap[dut_port_num].Inst;
            }

            /// <summary>
            /// Write to the dut port
            /// </summary>
            /// <param name="dut_port_num"></param>
            /// <param name="scpi_string"></param>
            public void Write (int dut_port_num, string scpi_string)
            {
                Inst(dut_port_num).Write(scpi_string);
            }

            /// <summary>
            /// Query the dut port
            /// </summary>
            /// <param name="dut_port_num"></param>
            /// <param name="scpi_query"></param>
            public String Query (int dut_port_num, string scpi_query)
            {
                return Inst(dut_port_num).Query(scpi_query);
            }

            /// <summary>
            /// Convert maskValue to list of InstIo
            /// </summary>
            /// <param name="dut_port_mask"></param>
            /// <returns></returns>
            public List<InstIo> MaskInsts(int dut_port_mask)
            {
                List<InstIo> ioList = new List<InstIo>();

                // Ports in the mask without a mapping are skipped; active flags are left
                // unchanged.
                List<int> nums = DutPortMaskToPortNums(dut_port_mask);
                foreach (int i in nums)
                {
                    if (m_DutportModuleMap.ContainsKey(i))
                    {
                        ioList.Add(m_DutportModuleMap[i].Inst);
                    }
                }

                return ioList;
            }

            /// <summary>
            /// Convert maskValue to list of current port nums. 
            /// </summary>
            /// <param name="dut_port_mask"></param>
            /// <returns></returns>
            public List<int> DutPortMaskToPortNums(int dut_port_mask)
            {
                List<int> ioList = new List<int>();

                int val = 1;

                // Same bit-to-port rule as SetActiveMask; mask 10 (binary 1010) gives [2, 4].
                for (int i = 1; i <= 32; i++)
                {
                    bool hasit = !((dut_port_mask & val) == 0);

                    if (hasit)
                    {
                        ioList.Add(i);
                    }

                    val = val << 1;
                }

                return ioList;
            }

        }

        /// <summary>
        /// Instrument Model Type Enum
        /// </summary>
        public enum InstrumentModel
        {
            /// <summary>
            /// The end old
            /// </summary>
            EXTA,

            /// <summary>
            /// The end new
            /// </summary>
            EXTB,

            /// <summary>
            /// The excn
            /// </summary>
            EXTC,

            /// <summary>
            /// The exm
            /// </summary>
            EXM,

            /// <summary>
            /// The PXA
            /// </summary>
            PXA,

            /// <summary>
            /// The MXG
            /// </summary>
            MXG,

            /// <summary>
            /// The vxt
            /// </summary>
            VXT,

            /// <summary>
            /// The uxm
            /// </summary>
            UXM,

            /// <summary>
            /// The none
            /// </summary>
            None,

            /// <summary>
            /// The vsg
            /// </summary>
            VSG,

            /// <summary>
            /// The x3u
            /// </summary>
            X3U
        }
    }
    #endregion ZIGBEEPORT
}

namespace RenteNix
{
    /// <summary>
    /// EXT Signal Studio's instrument object
    /// </summary>
    public class PipedExtInstrument : Platform.Ext.ExtInstrument
    {
        /// <summary>
        /// VisaDevice to translate commands sent to VisaDevice into ExtInstrument 
        /// </summary>
        private VisaDevice device;

        public PipedExtInstrument(VisaDevice device)
        {
            this.device = device;
            // Marked Connected without any I/O, so a bad connection shows only when the first call
            // fails.
            this.State = Platform.StatusState.Connected;
        }

        protected override void ScpiWriteBlock(string prefix, byte[] block)
        {
            try
            {
                device.WriteIEEEBlock(this.IoTimeout, prefix, block, true);
            }
            catch (Exception within)
            {
                // VISA errors are recognised by the status name at the start of the message. Only
                // a lost connection reaches the caller, as IOException after the state is set to
                // Disconnected; other errors are logged and passed on to the caller.
                if (within.Message.StartsWith("VI_ERROR_CONN_LOST"))
                {
                    log.Error("Connection lost");
                    this.State = Platform.StatusState.Disconnected;
                    throw new IOException("Connection lost");
                }

                log.Error("SCPI block write failed ({0})", prefix);
                log.Error(within);
                throw;
            }
        }

        public override byte[] ScpiQueryBlock(string query, bool isSilent = false)
        {
            // The read is passed as a delegate so ScpiQueryBase wraps write and read with the same
            // timing, error handling and state updates.
            Func<byte[]> readFunction =
                () =>
                {
                    return (byte[])device.ReadIEEEBlock(this.IoTimeout, VisaDevicePipeline.BinaryBlockType.Indefinite, false, true);
                };

            return ScpiQueryBase(query, readFunction, isSilent);
        }

        public override string ScpiQuery(string query, bool isSilent = false)
        {
            Func<string> readFunction =
                () =>
                {
                    return device.Read();
                };

            return ScpiQueryBase(query, readFunction, isSilent);
        }

        protected override ReturnT ScpiQueryBase<ReturnT>(string query, Func<ReturnT> readFunction, bool isSilent = false)
        {
            // Disconnected is never cleared in this class, so once the connection is lost every
            // later query throws before touching the device.
            if (this.State == Platform.StatusState.Disconnected)
                throw new IOException("Not connected.");

            ReturnT ret = default(ReturnT);
            try
            {
                // The timer covers both write and read. ElapsedTicks / Frequency gives seconds;
                // 25,000 ticks at a 10 MHz frequency log as 2.50 ms.
                Stopwatch queryTime = Stopwatch.StartNew();
                device.Write(query);
                ret = readFunction.Invoke();
                if (!isSilent)
                    log.Debug(String.Format("SCPI >> {0} [{1:0.00}ms]", query,
                        1000.0 * queryTime.ElapsedTicks / Stopwatch.Frequency));
            }
            catch (Exception within)
            {
                if (within.Message.StartsWith("VI_ERROR_CONN_LOST"))
                {
                    log.Error("Connection lost");
                    this.State = Platform.StatusState.Disconnected;
                    throw new IOException("Connection lost");
                }
                else if (within.Message.StartsWith("VI_ERROR_TMO"))
                {
                    // A timeout sets Error rather than Disconnected, so a later successful query
                    // can return the state to Connected.
                    log.Error("Not responding (operation timed out)");
                    this.State = Platform.StatusState.Error;
                    throw new TimeoutException("Not responding");
                }

                log.Error("SCPI query failed ({0})", query);
                log.Error(within);
                // Other failures return default(ReturnT), which is null for string and byte[], so
                // callers must handle a null reply.
                return default(ReturnT);
            }

            // A success clears an Error left by an earlier timeout; Disconnected cannot reach this
            // point because it is rejected at entry.
            if (this.State == Platform.StatusState.Error)
                this.State = Platform.StatusState.Connected;

            if (!isSilent && ret != null)
                log.Debug("SCPI << {0}", ret.ToString().Trim());

            return ret;
        }
    }

    /// <summary>
    /// Waveform Sequence Information Container
    /// </summary>
    class QCSequence
    {
    }
}
