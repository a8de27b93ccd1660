/*
 * Holds a measurement sequence of acquisitions, each owning analysis steps, plus a list of source
 * steps, and moves it to and from a tab-separated text file with an Analyzer section and a Source
 * section. Constructors hand the stream to LoadStream and Load. Those split the text into sections
 * with IntermediateFile, and parseIntermediate then turns each row into an object by looking up a
 * per-version column-to-property table in ColumnIndexMaps and setting the values through
 * FillProperties. Save walks the same tables the other way, writing each object as a row through
 * WriteObject; both directions run under the invariant culture so numbers keep a '.' decimal
 * point. Adds and removals in either collection, and property changes on added items, set IsDirty,
 * which a finished load or save clears again. FillResults later reads an instrument result string
 * into the loaded acquisitions in collection order and sets HasResults.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace Platform.Ext
{
    /// <summary>
    /// Raises PropertyChanged for FileName and IsDirty only; the collections, HasResults and
    /// IntegritySummary change without notification. The collections themselves are only replaced
    /// during construction, since Load and InitializeEmptySequence are reached from constructors
    /// alone.
    /// </summary>
    public class ListSequence : INotifyPropertyChanged
    {
        /// <summary>
        /// Path that the parameterless Save writes to. The file constructors assign this field
        /// directly, so no FileName change is raised for them, and it stays set even when the file
        /// did not exist.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Third value of the last result string passed to FillResults; zero until then.
        /// </summary>
        private int integritySummary;
        /// <summary>
        /// Backing store for IsDirty; written only through the property so every change is
        /// announced.
        /// </summary>
        private bool isDirty;
        /// <summary>
        /// The stream constructors set this to null and Save(string) sets it after a successful
        /// write; while it is null the parameterless Save cannot open a file.
        /// </summary>
        public String FileName
        {
            get { return fileName; }
            private set { 
                fileName = value; 
                OnPropertyChanged("FileName");
            }
        }
        public int IntegritySummary
        {
            get { return integritySummary; }
        }

        /// <summary>
        /// Cleared at the start of every stream or file load and set by FillResults once the result
        /// string has been read, even when its counts did not match.
        /// </summary>
        public bool HasResults
        {
            get;
            private set;
        }
        /// <summary>
        /// Set by any change to the two collections or to an added item, and cleared in the finally
        /// blocks of Load and Save. It is therefore false right after construction and after a
        /// save, even one that threw.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            private set { isDirty = value;
            OnPropertyChanged("IsDirty");
            }
        }

        /// <summary>
        /// Acquisitions in file order; each one's AnalysisSteps list holds the analysis rows that
        /// followed it in the Analyzer section.
        /// </summary>
        public ObservableCollection<Acquisition> Acquisitions
        {
            get;
            private set;
        }
        /// <summary>
        /// Steps read from the Source section, in file order.
        /// </summary>
        public ObservableCollection<SourceStep> SourceSteps
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts with two empty, hooked collections and no file name, so Save(string) or
        /// Save(Stream) must be used before the parameterless Save.
        /// </summary>
        public ListSequence()
        {
            InitializeEmptySequence();
        }

        /// <summary>
        /// Shared by all instances; reports load failures, header mismatches, result count
        /// mismatches and completed saves.
        /// </summary>
        private static readonly TraceSource log = new TraceSource("EXT Sequence", SourceLevels.All);
        /// <summary>
        /// Returns true only when Load accepted the analyzer version and parsed without an
        /// exception. Disposing the StreamReader also closes the caller's stream, so a stream
        /// cannot be reused after any constructor that takes one. On failure the collections Load
        /// partly filled are swapped for fresh empty ones, leaving a usable empty sequence rather
        /// than half a file.
        /// </summary>
        private bool LoadStream(Stream sequenceFileStream)
        {
             HasResults = false;
            bool ValidSequence = false;
            using (var reader = new StreamReader(sequenceFileStream))
            {
                ValidSequence = Load(reader);
            }
            if (!ValidSequence)
            {
                // Only the file constructors set fileName before loading, so stream loads fail
                // without this warning; Load has already logged any exception.
                if (!String.IsNullOrEmpty(this.fileName))
                {
                    log.Warning("Could not load sequence file '{0}'. Creating empty sequence.", this.fileName);
                }
                this.InitializeEmptySequence();
            }
            return ValidSequence;
        }

        /// <summary>
        /// Reports through ValidSequence whether the stream held a readable sequence; on false the
        /// instance is still usable and empty.
        /// </summary>
        public ListSequence(Stream sequenceFileStream, out bool ValidSequence)
        {
            this.FileName = null;
            ValidSequence = LoadStream(sequenceFileStream);
        }
        /// <summary>
        /// Same load as above, with the outcome visible only through the log and the empty
        /// collections.
        /// </summary>
        public ListSequence(Stream sequenceFileStream)
        {
            this.FileName = null;
            LoadStream(sequenceFileStream);
        }

        /// <summary>
        /// A missing file is not an error: the sequence starts empty, ValidFile is false, and
        /// fileName is kept so the parameterless Save creates that file. FileShare.ReadWrite lets
        /// the file be opened while another process holds it open for writing.
        /// </summary>
        public ListSequence(string filename, out bool ValidFile)
        {
            this.fileName = filename;
            if (File.Exists(filename))
            {
                ValidFile = LoadStream(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            }
            else
            {
                ValidFile = false;
                InitializeEmptySequence();
            }
        }


        /// <summary>
        /// Same as the constructor above, without reporting whether the file loaded.
        /// </summary>
        public ListSequence(string filename)
        {
            this.fileName = filename;
            if (File.Exists(filename))
            {
                LoadStream(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            }
            else
            {
                InitializeEmptySequence();
            }
        }

        /// <summary>
        /// Both collections get OnSequenceChanged so adds and removals mark the sequence dirty.
        /// Load repeats these steps when it builds its own collections, and any other place that
        /// creates them needs the same hookup or its changes will not set IsDirty.
        /// </summary>
        private void InitializeEmptySequence()
        {
            this.Acquisitions = new ObservableCollection<Acquisition>();
            this.SourceSteps = new ObservableCollection<SourceStep>();
            this.Acquisitions.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(OnSequenceChanged);
            this.SourceSteps.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(OnSequenceChanged);
        }

        /// <summary>
        /// Returns the smallest gap, in list order, between the end of one analysis step
        /// (AbsoluteOffset + Duration) and the start of the next, for the acquisition at acqIndex.
        /// Example: steps at offset 0 for 2, offset 5 for 1 and offset 6 for 1 give gaps 3 and 0,
        /// so 0 is returned; overlapping steps give a negative gap. An index past the end returns
        /// -1, and a negative index passes this check and reaches the collection indexer.
        /// </summary>
        public double GetMinBlueBarGap(int acqIndex)
        {
            if (acqIndex >= this.Acquisitions.Count)
                return -1;
            // Start value, returned unchanged when the acquisition has fewer than two analysis
            // steps because the loop then never runs.
            double minbbgap = 1000000000;
            Acquisition currAcq = this.Acquisitions[acqIndex];
           
            for (int i = 0; i < currAcq.AnalysisSteps.Count - 1; ++i)
            {
                AnalysisStep step1 = currAcq.AnalysisSteps[i];
                AnalysisStep step2 = currAcq.AnalysisSteps[i + 1];
                double currTotalDuration = step1.AbsoluteOffset + step1.Duration;
                double nextStepOffset = step2.AbsoluteOffset;
                double currbbgap = nextStepOffset - currTotalDuration;
                if (currbbgap < minbbgap)
                    minbbgap = currbbgap;
            }
            return minbbgap;
        }




        /// <summary>
        /// Consumes the result string as a queue: two fixed fields, the integrity summary, a count
        /// of acquisitions, then each acquisition's values in collection order. Acquisitions whose
        /// IntegrationType is 'lower' or 'upper' (in any case) do not parse their own values; they
        /// discard as many values as the last other acquisition consumed. Mismatched counts are
        /// only logged, so HasResults ends up true whatever the string held.
        /// </summary>
        internal void FillResults(string resultStr)
        {
            ResultQueue resultQ = new ResultQueue(resultStr);

            //
            // ANALYZER: CSV INDEX 0 -- 2 fixed columns. (1) Keyword 'RESULTS'; (2) Interface Name 'CSV'
            //

            resultQ.DequeueInt();       // 0: Value 1 - Indicates Keyword 'RESULTS'
            resultQ.Dequeue();          // 1: Value 2 - Indicates Interface Name 'CSV'

            // Kept for IntegritySummary; no change notification is raised.
            integritySummary = resultQ.DequeueInt();           // 2: Integrity Summary

            // Read the Number of Acqusitions (this should line up with the number in our class list)
            // As a cross-check, below, we verify that the value returned is the same as Acquisitions.Count

            //
            // ANALYZER: CSV INDEX 3 -- 1 Fixed Column. Indicates the NUMBER OF ACQUISITIONS that follow this value in the return CSV string
            //

            int ret_num_acqs = resultQ.DequeueInt();           // 3: Number of Acquisitions

            // A mismatch is only logged; the loop below still walks this.Acquisitions, so values
            // are matched to acquisitions purely by position.
            if (ret_num_acqs != Acquisitions.Count) { log.Error("Unexpected number of acqusitions returned from instrument."); }

            // Iterate through all acquisitions and get the results

            int resultQ_count_at_beginning_of_acquisition = 0;
            // Number of values the most recent non-lower/upper acquisition took from the queue. It
            // starts at 0, so a lower or upper acquisition before any other discards nothing.
            int resultQ_count_at_beginning_of_acquisition_delta = 0;

            foreach (Acquisition acq in Acquisitions)
            {
                // Snapshot of the remaining count, used below to work out how many values
                // acq.FillResults consumed.
                resultQ_count_at_beginning_of_acquisition = resultQ.Count;

                // Example: if the previous acquisition brought the queue from 100 to 88 values,
                // the delta is 12, and a following 'upper' acquisition dequeues and drops the next
                // 12 values without storing them. The delta is not reset here, so several lower or
                // upper acquisitions in a row each drop the same count.
                if ((acq.IntegrationType.ToLower() == "lower") || (acq.IntegrationType.ToLower() == "upper"))
                {
                    for (int j = 0; j < resultQ_count_at_beginning_of_acquisition_delta; j++)
                        resultQ.Dequeue();

                }
                else
                {
                           
                    // Acquisition.FillResults reads its own values from the shared queue, so this
                    // loop's order must match the order the instrument returned them in.
                    acq.FillResults(resultQ);
                
                    // Recomputed only in this branch, so the delta always reflects the latest
                    // acquisition that parsed its own values.
                    resultQ_count_at_beginning_of_acquisition_delta = (resultQ_count_at_beginning_of_acquisition - resultQ.Count);
                }
            }

            // Values left over after every acquisition has read its share are logged but otherwise
            // ignored.
            if (resultQ.Count > 0)
                log.Error("Unexpected number of results returned from instrument.");

            HasResults = true;
        }

        /// <summary>
        /// Reads the whole file into an IntermediateFile, accepts only analyzer versions 1.0.0 to
        /// 1.3.0, and fills fresh collections through parseIntermediate. Any exception, including
        /// an unknown source version, a number that does not parse or a non-empty cell in an
        /// unmapped column, is logged and turned into false; LoadStream then replaces the partly
        /// filled collections.
        /// </summary>
        private bool Load(StreamReader readFile)
        {
            // The invariant culture makes the int, byte and double parsing in FillProperties read
            // files the same way whatever the user's regional settings; the previous culture is
            // put back in finally.
            System.Globalization.CultureInfo previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // Collections are created and hooked before parsing so parseIntermediate can add to
            // them; each add marks the sequence dirty until the finally below clears it.
            Acquisitions = new ObservableCollection<Acquisition>();
            SourceSteps = new ObservableCollection<SourceStep>();
            Acquisitions.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(OnSequenceChanged);
            SourceSteps.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(OnSequenceChanged);
            try
            {
                var file = new IntermediateFile(readFile);

                // The version comes from the 'Version:' line of the Analyzer section; a file
                // without one gives null here, which falls to default and fails the load.
                switch (file[FileSectionType.Analyzer].Version)
                {
                    case "1.0.0":
                    case "1.1.0":
                    case "1.2.0":
                    case "1.3.0":
                        parseIntermediate(file);
                        break;
                    default:
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return false;
            }
            finally
            {
                // Runs on success, failure and early return alike; clearing IsDirty here undoes
                // the flag that every Add during parsing set.
                System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
                this.IsDirty = false;
            }
        }
        /// <summary>
        /// Undefined is the state before any section title line. IntermediateFile creates no entry
        /// for it, so a lookup while in this state throws KeyNotFoundException.
        /// </summary>
        private enum FileSectionType
        {
            Undefined,
            Analyzer,
            Source
        }

        /// <summary>
        /// One section's raw content: the '#' column line seen before its title, its version
        /// string, and its rows already split on tabs. BodyLines stays null when the section has no
        /// rows.
        /// </summary>
        private class IntermidiateFileSection
        {
            public string HeaderLine { get; set; }
            public string Version { get; set; }
            public List<string[]> BodyLines { get; set; }
        }
        /// <summary>
        /// Splits the text into the Analyzer and Source sections line by line. Each line is classed
        /// by its tab count and first character: single-column lines are titles or version lines,
        /// lines starting with '#' are column headers, and everything else is a data row for the
        /// current section. A header line is remembered and attached to the next section whose
        /// title follows it.
        /// </summary>
        private class IntermediateFile : Dictionary<FileSectionType, IntermidiateFileSection>
        {
            public IntermediateFile(StreamReader file)
            {
                string line;
                string headerLine = null;

                // Both sections always exist, so later code can index them without checks even if
                // the file lacks one.
                this[FileSectionType.Analyzer] = new IntermidiateFileSection();
                this[FileSectionType.Source] = new IntermidiateFileSection();
                FileSectionType currentSection = FileSectionType.Undefined;

                while ((line = file.ReadLine()) != null)
                {
                    var columns = line.Split('\t');

                    // Tested before the '#' check so that a title such as '### Analyzer ###',
                    // which has no tab, is read as a section title and not as a header. Blank
                    // lines also land here; they name no section, so they keep the current one and
                    // re-attach the last header to it.
                    if (columns.Length == 1)
                    {
                        if (line.Contains("Version:"))
                        {
                            // Takes the dotted number after 'Version:' with an optional space,
                            // e.g. 'Version:1.3.0' gives '1.3.0'; each part is matched as a single
                            // digit. A version line before any title throws because the section is
                            // still Undefined.
                            this[currentSection].Version =
                                System.Text.RegularExpressions.Regex.Match(line, @"Version: ?(?<num>(?:\d\.)+\d)").Groups["num"].Value;
                        }
                        else
                        {
                            // 'Analyzer' is checked first, so a title containing both words counts
                            // as Analyzer; a line with neither keeps the current section.
                            if (line.Contains("Analyzer"))
                                currentSection = FileSectionType.Analyzer;
                            else if (line.Contains("Source"))
                                currentSection = FileSectionType.Source;

                            // Saved files put the column header line just before the section
                            // title, so the header read most recently belongs to this section.
                            // Before any title has been seen, this lookup throws and the load
                            // fails.
                            this[currentSection].HeaderLine = headerLine;
                        }
                    }
                    else if (line.StartsWith("#"))
                    {
                        for (int n = 0; n < columns.Length; n++)
                            columns[n] = columns[n].Trim(new[] { ' ', '#' });
                        // The raw line is kept, tabs and '#' included, because parseIntermediate
                        // compares it verbatim with the expected header.
                        headerLine = line;
                    }
                    else
                    {
                        // Rows before the first title reach the Undefined section and throw, which
                        // Load turns into a failed load.
                        if (this[currentSection].BodyLines == null)
                            this[currentSection].BodyLines = new List<string[]>();
                        this[currentSection].BodyLines.Add(columns);
                    }
                }
            }
        }
        /// <summary>
        /// Per-version tables that tie each tab column to an Acquisition, AnalysisStep or
        /// SourceStep property, plus the exact header line each version expects. Acquisition and
        /// analysis-step rows share the Analyzer section, so analysis rows use the later columns of
        /// the same header and leave the leading ones empty. A null entry marks a column with no
        /// property: it is skipped on load and written empty on save. A new version needs all three
        /// maps, both header lines and a case in Load's switch.
        /// </summary>
        private static class ColumnIndexMaps
        {
            /// <summary>
            /// Versions Save writes when the caller does not name one.
            /// </summary>
            public const string LatestAnalyzerVersion = "1.3.0";
            public const string LatestSourceVersion = "1.3.0";

            /// <summary>
            /// Analyzer version to column index to Acquisition property.
            /// </summary>
            private static readonly Dictionary<string, Dictionary<int, PropertyInfo>> AcquisitionMap =
                    new Dictionary<string, Dictionary<int, PropertyInfo>>();
            /// <summary>
            /// Analyzer version to column index to AnalysisStep property; indices count from the
            /// start of the whole row, not from the first analysis column.
            /// </summary>
            private static readonly Dictionary<string, Dictionary<int, PropertyInfo>> AnalysisStepMap =
                    new Dictionary<string, Dictionary<int, PropertyInfo>>();
            /// <summary>
            /// Analyzer version to the exact header line, '#' and tabs included, compared with the
            /// file's header on load and written out on save.
            /// </summary>
            private static readonly Dictionary<string, string> AnalyzerHeaderLine = new Dictionary<string, string>();
            /// <summary>
            /// Source version to column index to SourceStep property.
            /// </summary>
            private static readonly Dictionary<string, Dictionary<int, PropertyInfo>> SourceMap =
                    new Dictionary<string, Dictionary<int, PropertyInfo>>();
            /// <summary>
            /// Source version to the exact Source header line.
            /// </summary>
            private static readonly Dictionary<string, string> SourceHeaderLine = new Dictionary<string, string>();

            /// <summary>
            /// Builds every table once, before the first use of ColumnIndexMaps; an exception from
            /// GetPropertyInfo here would surface as a TypeInitializationException.
            /// </summary>
            static ColumnIndexMaps()
            {
                AnalyzerHeaderLine["1.0.0"] = "#Acq Number\t"
                    + "Radio Standard\t"
                    + "Radio Band\t"
                    + "Device\t"
                    + "Freq/Chan\t"
                    + "Average Count\t"
                    + "Peak Power (dBm)\t"
                    + "Instrument Gain\t"
                    + "Transition Time (ms)\t"
                    + "Acq Duration (ms)\t"
                    + "Input Trigger Type\t"
                    + "RFB Input Trigger Level (dBm)\t"
                    + "Input Trigger Delay (ms)\t"
                    + "Output Trigger\t"
                    + "Analysis Number\t"
                    + "Analysis Offset (ms)\t"
                    + "Analysis Interval (ms)\t"
                    + "Measurement Bitmap\t"
                    + "Exp Power at DUT Output (dBm)";
                // Columns 0 to 13 of an acquisition row; the header text at the same index gives
                // the unit, e.g. DelayAfter is 'Transition Time (ms)'.
                AcquisitionMap["1.0.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {0, GetPropertyInfo((Acquisition acq) => acq.Number)},
                        {1, GetPropertyInfo((Acquisition acq) => acq.Standard)},
                        {2, GetPropertyInfo((Acquisition acq) => acq.Band)},
                        {3, GetPropertyInfo((Acquisition acq) => acq.Device)},
                        {4, GetPropertyInfo((Acquisition acq) => acq.FreqChan)},
                        {5, GetPropertyInfo((Acquisition acq) => acq.AvgCount)},
                        {6, GetPropertyInfo((Acquisition acq) => acq.Power)},
                        {7, GetPropertyInfo((Acquisition acq) => acq.InstrumentGain)},
                        {8, GetPropertyInfo((Acquisition acq) => acq.DelayAfter)},
                        {9, GetPropertyInfo((Acquisition acq) => acq.Duration)},
                        {10, GetPropertyInfo((Acquisition acq) => acq.InputTriggerType)},
                        {11, GetPropertyInfo((Acquisition acq) => acq.InputTriggerLevel)},
                        {12, GetPropertyInfo((Acquisition acq) => acq.InputTriggerDelay)},
                        {13, GetPropertyInfo((Acquisition acq) => acq.OutputTrigger)},
                    };
                // Analysis rows in 1.0.0 start at column 14, right after the last acquisition
                // column.
                AnalysisStepMap["1.0.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {14, GetPropertyInfo((AnalysisStep step) => step.Number)},
                        {15, GetPropertyInfo((AnalysisStep step) => step.AbsoluteOffset)},
                        {16, GetPropertyInfo((AnalysisStep step) => step.Duration)},
                        {17, GetPropertyInfo((AnalysisStep step) => step.MeasurementBitmap)},
                        {18, GetPropertyInfo((AnalysisStep step) => step.Power)},
                    };
                SourceHeaderLine["1.0.0"] = "#Step Number\t"
                    + "Trigger\t"
                    + "Trigger Arm\t"
                    + "Trigger Delay(ms)\t"
                    + "Setup Time(ms)\t"
                    + "Radio Band\t"
                    + "Device(ms)\t"
                    + "Frequency/Channel\t"
                    + "Power(dBm)\t"
                    + "Waveform\t"
                    + "Duration(ms)\t"
                    + "RF Blanking\t"
                    + "Output Trigger";
                // Columns 2 and 11 ('Trigger Arm' and 'RF Blanking' in the header) have no
                // property, so they are ignored on load and left empty on save.
                SourceMap["1.0.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {0, GetPropertyInfo((SourceStep step) => step.Number)},
                        {1, GetPropertyInfo((SourceStep step) => step.Trigger)},
                        {2, null},
                        {3, GetPropertyInfo((SourceStep step) => step.TriggerDelay)},
                        {4, GetPropertyInfo((SourceStep step) => step.DelayBefore)},
                        {5, GetPropertyInfo((SourceStep step) => step.Band)},
                        {6, GetPropertyInfo((SourceStep step) => step.Device)},
                        {7, GetPropertyInfo((SourceStep step) => step.Frequency)},
                        {8, GetPropertyInfo((SourceStep step) => step.Power)},
                        {9, GetPropertyInfo((SourceStep step) => step.Waveform)},
                        {10, GetPropertyInfo((SourceStep step) => step.Duration)},
                        {11, null},
                        {12, GetPropertyInfo((SourceStep step) => step.OutputTrigger)},
                    };

                AnalyzerHeaderLine["1.1.0"] = "#Acq Number\t"
                    + "Radio Standard\t"
                    + "Radio Band\t"
                    + "Device\t"
                    + "Freq(MHz)/Chan\t"
                    + "Average Count\t"
                    + "Peak Power (dBm)\t"
                    + "Instrument Gain (Type)\t"
                    + "Transition Time (ms)\t"
                    + "Acq Duration (ms)\t"
                    + "Input Trigger Type\t"
                    + "RFB Input Trigger Level (dBm)\t"
                    + "Input Trigger Delay (ms)\t"
                    + "Output Trigger\t"
                    + "Instrument Gain (Low Value)\t"
                    + "Analysis Number\t"
                    + "Analysis Offset (ms)\t"
                    + "Analysis Interval (ms)\t"
                    + "Measurement Bitmap\t"
                    + "Exp Power at DUT Output (dBm)";
                // 1.1.0 adds InstrumentGainLow at 14, which pushes the analysis columns to 15-19.
                AcquisitionMap["1.1.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {0, GetPropertyInfo((Acquisition acq) => acq.Number)},
                        {1, GetPropertyInfo((Acquisition acq) => acq.Standard)},
                        {2, GetPropertyInfo((Acquisition acq) => acq.Band)},
                        {3, GetPropertyInfo((Acquisition acq) => acq.Device)},
                        {4, GetPropertyInfo((Acquisition acq) => acq.FreqChan)},
                        {5, GetPropertyInfo((Acquisition acq) => acq.AvgCount)},
                        {6, GetPropertyInfo((Acquisition acq) => acq.Power)},
                        {7, GetPropertyInfo((Acquisition acq) => acq.InstrumentGain)},
                        {8, GetPropertyInfo((Acquisition acq) => acq.DelayAfter)},
                        {9, GetPropertyInfo((Acquisition acq) => acq.Duration)},
                        {10, GetPropertyInfo((Acquisition acq) => acq.InputTriggerType)},
                        {11, GetPropertyInfo((Acquisition acq) => acq.InputTriggerLevel)},
                        {12, GetPropertyInfo((Acquisition acq) => acq.InputTriggerDelay)},
                        {13, GetPropertyInfo((Acquisition acq) => acq.OutputTrigger)},
                        {14, GetPropertyInfo((Acquisition acq) => acq.InstrumentGainLow)}
                    };
                AnalysisStepMap["1.1.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {15, GetPropertyInfo((AnalysisStep step) => step.Number)},
                        {16, GetPropertyInfo((AnalysisStep step) => step.AbsoluteOffset)},
                        {17, GetPropertyInfo((AnalysisStep step) => step.Duration)},
                        {18, GetPropertyInfo((AnalysisStep step) => step.MeasurementBitmap)},
                        {19, GetPropertyInfo((AnalysisStep step) => step.Power)},
                    };
                SourceHeaderLine["1.1.0"] = "#Step Number\t"
                    + "Step Trigger\t"
                    + "Transition Time(ms)\t"
                    + "Radio Band\t"
                    + "Radio Band Link(Device)\t"
                    + "Freq(MHz)/Chan\t"
                    + "Power(dBm)\t"
                    + "Waveform\t"
                    + "Step Duration\t"
                    + "Time(ms)/Count\t"
                    + "Output Trigger";
                // Column 8 ('Step Duration') has no property in 1.1.0; 1.2.0 maps it to
                // DurationType.
                SourceMap["1.1.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {0, GetPropertyInfo((SourceStep step) => step.Number)},
                        {1, GetPropertyInfo((SourceStep step) => step.Trigger)},
                        {2, GetPropertyInfo((SourceStep step) => step.DelayAfter)},
                        {3, GetPropertyInfo((SourceStep step) => step.Band)},
                        {4, GetPropertyInfo((SourceStep step) => step.Device)},
                        {5, GetPropertyInfo((SourceStep step) => step.Frequency)},
                        {6, GetPropertyInfo((SourceStep step) => step.Power)},
                        {7, GetPropertyInfo((SourceStep step) => step.Waveform)},
                        {8, null},
                        {9, GetPropertyInfo((SourceStep step) => step.Duration)},
                        {10, GetPropertyInfo((SourceStep step) => step.OutputTrigger)},
                    };

                // Same header text as 1.1.0, so the header check cannot tell the two versions
                // apart; only the Version line does.
                AnalyzerHeaderLine["1.2.0"] = "#Acq Number\t"
                    + "Radio Standard\t"
                    + "Radio Band\t"
                    + "Device\t"
                    + "Freq(MHz)/Chan\t"
                    + "Average Count\t"
                    + "Peak Power (dBm)\t"
                    + "Instrument Gain (Type)\t"
                    + "Transition Time (ms)\t"
                    + "Acq Duration (ms)\t"
                    + "Input Trigger Type\t"
                    + "RFB Input Trigger Level (dBm)\t"
                    + "Input Trigger Delay (ms)\t"
                    + "Output Trigger\t"
                    + "Instrument Gain (Low Value)\t"
                    + "Analysis Number\t"
                    + "Analysis Offset (ms)\t"
                    + "Analysis Interval (ms)\t"
                    + "Measurement Bitmap\t"
                    + "Exp Power at DUT Output (dBm)";
                // MpaPort and MpaPreamp sit at 15 and 16, the same indices the 1.2.0 analysis map
                // uses, and the 1.2.0 header has no columns of their own for them.
                // parseIntermediate stops reading 1.2.0 acquisition rows at column 15, so on load
                // those indices are only read for analysis rows.
                AcquisitionMap["1.2.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {0, GetPropertyInfo((Acquisition acq) => acq.Number)},
                        {1, GetPropertyInfo((Acquisition acq) => acq.Standard)},
                        {2, GetPropertyInfo((Acquisition acq) => acq.Band)},
                        {3, GetPropertyInfo((Acquisition acq) => acq.Device)},
                        {4, GetPropertyInfo((Acquisition acq) => acq.FreqChan)},
                        {5, GetPropertyInfo((Acquisition acq) => acq.AvgCount)},
                        {6, GetPropertyInfo((Acquisition acq) => acq.Power)},
                        {7, GetPropertyInfo((Acquisition acq) => acq.InstrumentGain)},
                        {8, GetPropertyInfo((Acquisition acq) => acq.DelayAfter)},
                        {9, GetPropertyInfo((Acquisition acq) => acq.Duration)},
                        {10, GetPropertyInfo((Acquisition acq) => acq.InputTriggerType)},
                        {11, GetPropertyInfo((Acquisition acq) => acq.InputTriggerLevel)},
                        {12, GetPropertyInfo((Acquisition acq) => acq.InputTriggerDelay)},
                        {13, GetPropertyInfo((Acquisition acq) => acq.OutputTrigger)},
                        {14, GetPropertyInfo((Acquisition acq) => acq.InstrumentGainLow)},
                        {15, GetPropertyInfo((Acquisition acq) => acq.MpaPort)},
                        {16, GetPropertyInfo((Acquisition acq) => acq.MpaPreamp)}
                    };
                AnalysisStepMap["1.2.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {15, GetPropertyInfo((AnalysisStep step) => step.Number)},
                        {16, GetPropertyInfo((AnalysisStep step) => step.AbsoluteOffset)},
                        {17, GetPropertyInfo((AnalysisStep step) => step.Duration)},
                        {18, GetPropertyInfo((AnalysisStep step) => step.MeasurementBitmap)},
                        {19, GetPropertyInfo((AnalysisStep step) => step.Power)},
                    };

                AnalyzerHeaderLine["1.3.0"] = "#Acq Number\t"
                    + "Radio Standard\t"
                    + "Radio Band\t"
                    + "Device\t"
                    + "Freq(MHz)/Chan\t"
                    + "Average Count\t"
                    + "Peak Power (dBm)\t"
                    + "Instrument Gain (Type)\t"
                    + "Transition Time (ms)\t"
                    + "Acq Duration (ms)\t"
                    + "Input Trigger Type\t"
                    + "RFB Input Trigger Level (dBm)\t"
                    + "Input Trigger Delay (ms)\t"
                    + "Output Trigger\t"
                    + "Instrument Gain (Low Value)\t"
                    + "MPA Input Port\t"
                    + "MPA Preamplifier\t"
                    + "Integration Type\t"
                    + "Analysis Number\t"
                    + "Analysis Offset (ms)\t"
                    + "Analysis Interval (ms)\t"
                    + "Measurement Bitmap\t"
                    + "Exp Power at DUT Output (dBm)";
                // 1.3.0 gives the MPA fields and IntegrationType their own columns 15-17, matching
                // the header; IntegrationType is what FillResults checks for 'lower' and 'upper'.
                AcquisitionMap["1.3.0"] = new Dictionary<int, PropertyInfo>
                    {
                        { 0, GetPropertyInfo((Acquisition acq) => acq.Number) },
                        { 1, GetPropertyInfo((Acquisition acq) => acq.Standard) },
                        { 2, GetPropertyInfo((Acquisition acq) => acq.Band) },
                        { 3, GetPropertyInfo((Acquisition acq) => acq.Device) },
                        { 4, GetPropertyInfo((Acquisition acq) => acq.FreqChan) },
                        { 5, GetPropertyInfo((Acquisition acq) => acq.AvgCount) },
                        { 6, GetPropertyInfo((Acquisition acq) => acq.Power) },
                        { 7, GetPropertyInfo((Acquisition acq) => acq.InstrumentGain) },
                        { 8, GetPropertyInfo((Acquisition acq) => acq.DelayAfter) },
                        { 9, GetPropertyInfo((Acquisition acq) => acq.Duration) },
                        { 10, GetPropertyInfo((Acquisition acq) => acq.InputTriggerType) },
                        { 11, GetPropertyInfo((Acquisition acq) => acq.InputTriggerLevel) },
                        { 12, GetPropertyInfo((Acquisition acq) => acq.InputTriggerDelay) },
                        { 13, GetPropertyInfo((Acquisition acq) => acq.OutputTrigger) },
                        { 14, GetPropertyInfo((Acquisition acq) => acq.InstrumentGainLow) },
                        { 15, GetPropertyInfo((Acquisition acq) => acq.MpaPort) },
                        { 16, GetPropertyInfo((Acquisition acq) => acq.MpaPreamp) },
                        { 17, GetPropertyInfo((Acquisition acq) => acq.IntegrationType) }
                    };
                // Analysis columns move to 18-22 so they sit after the acquisition's 18 columns.
                AnalysisStepMap["1.3.0"] = new Dictionary<int, PropertyInfo>
                    {
                        { 18, GetPropertyInfo((AnalysisStep step) => step.Number) },
                        { 19, GetPropertyInfo((AnalysisStep step) => step.AbsoluteOffset) },
                        { 20, GetPropertyInfo((AnalysisStep step) => step.Duration) },
                        { 21, GetPropertyInfo((AnalysisStep step) => step.MeasurementBitmap) },
                        { 22, GetPropertyInfo((AnalysisStep step) => step.Power) },
                    };

                // Same header as 1.1.0; only the map differs.
                SourceHeaderLine["1.2.0"] = "#Step Number\t"
                    + "Step Trigger\t"
                    + "Transition Time(ms)\t"
                    + "Radio Band\t"
                    + "Radio Band Link(Device)\t"
                    + "Freq(MHz)/Chan\t"
                    + "Power(dBm)\t"
                    + "Waveform\t"
                    + "Step Duration\t"
                    + "Time(ms)/Count\t"
                    + "Output Trigger";
                SourceMap["1.2.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {0, GetPropertyInfo((SourceStep step) => step.Number)},
                        {1, GetPropertyInfo((SourceStep step) => step.Trigger)},
                        {2, GetPropertyInfo((SourceStep step) => step.DelayAfter)},
                        {3, GetPropertyInfo((SourceStep step) => step.Band)},
                        {4, GetPropertyInfo((SourceStep step) => step.Device)},
                        {5, GetPropertyInfo((SourceStep step) => step.Frequency)},
                        {6, GetPropertyInfo((SourceStep step) => step.Power)},
                        {7, GetPropertyInfo((SourceStep step) => step.Waveform)},
                        {8, GetPropertyInfo((SourceStep step) => step.DurationType)},
                        {9, GetPropertyInfo((SourceStep step) => step.Duration)},
                        {10, GetPropertyInfo((SourceStep step) => step.OutputTrigger)},
                    };

                SourceHeaderLine["1.3.0"] = "#Step Number\t"
                                       + "Step Trigger\t"
                                       + "Transition Time(ms)\t"
                                       + "Radio Band\t"
                                       + "Radio Band Link(Device)\t"
                                       + "Freq(MHz)/Chan\t"
                                       + "Power(dBm)\t"
                                       + "Waveform\t"
                                       + "Step Duration\t"
                                       + "Time(ms)/Count\t"
                                       + "Output Trigger\t"
                                       + "MPA TX Port Bitmap";
                // Adds column 11 for MpaTxPortBitmap, matching the extra 1.3.0 header column.
                SourceMap["1.3.0"] = new Dictionary<int, PropertyInfo>
                    {
                        {0, GetPropertyInfo((SourceStep step) => step.Number)},
                        {1, GetPropertyInfo((SourceStep step) => step.Trigger)},
                        {2, GetPropertyInfo((SourceStep step) => step.DelayAfter)},
                        {3, GetPropertyInfo((SourceStep step) => step.Band)},
                        {4, GetPropertyInfo((SourceStep step) => step.Device)},
                        {5, GetPropertyInfo((SourceStep step) => step.Frequency)},
                        {6, GetPropertyInfo((SourceStep step) => step.Power)},
                        {7, GetPropertyInfo((SourceStep step) => step.Waveform)},
                        {8, GetPropertyInfo((SourceStep step) => step.DurationType)},
                        {9, GetPropertyInfo((SourceStep step) => step.Duration)},
                        {10, GetPropertyInfo((SourceStep step) => step.OutputTrigger)},
                        {11, GetPropertyInfo((SourceStep step) => step.MpaTxPortBitmap)},
                    };
            }

            /// <summary>
            /// Returns the map for one of the three row types, or null for any other type; an
            /// unknown version becomes an InvalidDataException naming the version and type.
            /// </summary>
            public static Dictionary<int, PropertyInfo> GetMap(Type objectType, string version)
            {
                try
                {
                    if (objectType == typeof(Acquisition))
                        return AcquisitionMap[version];
                    if (objectType == typeof(AnalysisStep))
                        return AnalysisStepMap[version];
                    if (objectType == typeof(SourceStep))
                        return SourceMap[version];
                    return null;
                }
                catch (KeyNotFoundException ex)
                {
                    throw new System.IO.InvalidDataException(string.Format("Don't know how to parse version {0} of {1}.", version, objectType.Name), ex);
                }
            }
            /// <summary>
            /// Returns the expected header text for a section, or null for Undefined. An unknown
            /// version throws ArgumentOutOfRangeException from the checks below; during a load,
            /// Load catches it and reports failure.
            /// </summary>
            public static string GetHeaderLine(FileSectionType section, string version)
            {
                try
                {
                    switch (section)
                    {
                        case FileSectionType.Analyzer:
                            if (AnalyzerHeaderLine.ContainsKey(version) == false)
                            {
                                throw new ArgumentOutOfRangeException("Not a valid file version ({0})", version);
                            }
                            return AnalyzerHeaderLine[version];
                        case FileSectionType.Source:
                            if (SourceHeaderLine.ContainsKey(version) == false)
                            {
                                throw new ArgumentOutOfRangeException("Not a valid file version ({0})", version);
                            }
                            return SourceHeaderLine[version];
                        default:
                            return null;
                    }
                }
                catch (KeyNotFoundException ex)
                {
                    throw new System.IO.InvalidDataException(string.Format("Don't know how to parse version {0} of {1} section", version, section), ex);
                }
            }

            /// <summary>
            /// Pulls the PropertyInfo out of a lambda such as acq =&gt; acq.Number, so the maps
            /// refer to properties through code rather than name strings. Tprop is inferred as the
            /// property's own type, so a value-type property is not wrapped in a conversion node
            /// and the body stays a MemberExpression.
            /// </summary>
            private static PropertyInfo GetPropertyInfo<TSource, Tprop>(
                    Expression<Func<TSource, Tprop>> propertyLambda)
            {
                Type type = typeof(TSource);

                var member = propertyLambda.Body as MemberExpression;
                if (member == null)
                    throw new ArgumentException(string.Format(
                            "Expression '{0}' refers to a method, not a property.",
                            propertyLambda.ToString()));

                var propInfo = member.Member as PropertyInfo;
                if (propInfo == null)
                    throw new ArgumentException(string.Format(
                            "Expression '{0}' refers to a field, not a property.",
                            propertyLambda.ToString()));

                // Rejects a lambda that reaches a property of some other object, such as acq =>
                // acq.X.Y, whose property is reflected from the type of X.
                if (type != propInfo.ReflectedType &&
                        !type.IsSubclassOf(propInfo.ReflectedType))
                    throw new ArgumentException(string.Format(
                            "Expresion '{0}' refers to a property that is not from type {1}.",
                            propertyLambda.ToString(),
                            type));

                return propInfo;
            }
        }

        /// <summary>
        /// Turns each section's rows into objects. Rows with an empty first column become
        /// AnalysisSteps of the most recent acquisition, other Analyzer rows become Acquisitions,
        /// and other Source rows become SourceSteps. For each row the non-empty cells are collected
        /// by property name through the version's map and applied with FillProperties, so a cell
        /// left empty keeps the object's default.
        /// </summary>
        private void parseIntermediate(IntermediateFile file)
        {
            // Parent for analysis rows. An analysis row before any acquisition row leaves it null,
            // so the Add below throws and the load fails.
            Acquisition currAcq = null;

            foreach (var section in file)
            {
                // A section missing its header line, version or any rows is skipped entirely, so
                // an empty Source section leaves SourceSteps empty.
                if (section.Value.HeaderLine != null && section.Value.Version != null &&
                    section.Value.BodyLines != null)
                {
                    // A mismatch only warns; parsing goes on by column position with the map for
                    // the stated version.
                    if (section.Value.HeaderLine !=
                        ColumnIndexMaps.GetHeaderLine(section.Key, section.Value.Version))
                    {
                        log.Warning("Headers in file are not as expected.");
                    }

                    foreach (var columns in section.Value.BodyLines)
                    {
                        Type type = typeof(Acquisition);
                        // Empty acquisition index must mean this line in the CSV is for an analysis step.
                        if (String.IsNullOrEmpty(columns[0]))
                        {
                            type = typeof(AnalysisStep);
                        }
                        else if (section.Key == FileSectionType.Analyzer)
                        {
                            type = typeof(Acquisition);
                        }
                        else if (section.Key == FileSectionType.Source)
                        {
                            type = typeof(SourceStep);
                        }

                        var properties = new Dictionary<string, string>();
                        var indexMap = ColumnIndexMaps.GetMap(type, section.Value.Version);

                        for (int i = 0; i < columns.Length; i++)
                        {
                            // For 1.2.0 acquisition rows, reading stops at column 15, so values in
                            // columns 15 and later never reach the acquisition.
                            if (section.Value.Version == "1.2.0" &&
                                section.Key == FileSectionType.Analyzer && i >= 15 &&
                                !String.IsNullOrEmpty(columns[0]))
                            {
                                break;
                            }
                            // Empty cells are skipped before the map is consulted, which is what
                            // lets analysis rows leave the acquisition columns blank; a non-empty
                            // cell at an index the map lacks throws KeyNotFoundException.
                            if (!String.IsNullOrEmpty(columns[i]) && indexMap[i] != null)
                            {
                                properties.Add(indexMap[i].Name, columns[i]);
                            }                           
                        }

                        // Only acquisition rows change currAcq, so every following analysis row
                        // attaches to it until the next acquisition row.
                        if (type == typeof(Acquisition))
                        {
                            currAcq = new Acquisition();
                            FillProperties(currAcq, properties);
                            Acquisitions.Add(currAcq);
                        }
                        else if (type == typeof(AnalysisStep))
                        {
                            // The step receives its parent at construction as well as being added
                            // to that parent's list.
                            var currAnalysis = new AnalysisStep(currAcq);
                            FillProperties(currAnalysis, properties);
                                currAcq.AnalysisSteps.Add(currAnalysis);                            
                        }
                        else if (type == typeof(SourceStep))
                        {
                            var currSrcStep = new SourceStep();
                             FillProperties(currSrcStep, properties);
                            SourceSteps.Add(currSrcStep);                         
                        }
                    }
                }
            }
        }

        // Given pointers to a destination object and a source dictionary that hold property names/values, assign all temporary object's
        // properties from properties contained in the source dictionary object.
        private void FillProperties(object destination, Dictionary<string, string> source)
        {
            // Public properties of the object's runtime type are matched by name to the collected
            // cells and parsed as string, int, byte, double or bool; properties with no cell keep
            // their defaults. Parsing uses the current culture, which Load has set to invariant,
            // and a value that does not parse throws and fails the load. bool.Parse reads the
            // 'True'/'False' text that WriteObject produces, and a cell for a property of any
            // other type throws InvalidProgramException.
            PropertyInfo[] destinationProperties = destination.GetType().GetProperties();
            String name;
            foreach (PropertyInfo prop in destinationProperties)
            {
                name = prop.Name;
                if(source.ContainsKey(name))
                    if (prop.PropertyType == typeof(string))
                        prop.SetValue(destination, source[name], null);
                    else if (prop.PropertyType == typeof(int))
                        prop.SetValue(destination, int.Parse(source[name]), null);
                    else if (prop.PropertyType == typeof(byte))
                        prop.SetValue(destination, byte.Parse(source[name]), null);
                    else if (prop.PropertyType == typeof(double))
                        prop.SetValue(destination, double.Parse(source[name]), null);
                    else if (prop.PropertyType == typeof(bool))
                        prop.SetValue(destination, bool.Parse(source[name]), null);
                    else
                        throw new InvalidProgramException("Cannot fill data into property of type " + prop.PropertyType.ToString());
            }
            
        }

        /// <summary>
        /// Writes one tab-separated row with a cell for every index from 0 to the map's largest
        /// key. A cell is filled only when the map holds a property declared on the object's own
        /// type, so analysis rows get empty leading cells. Trailing empty cells are trimmed, e.g.
        /// an acquisition whose last property is empty writes one column fewer, which the loader
        /// accepts because it loops over the columns present. Values go through ToString under the
        /// current culture, which Save sets to invariant.
        /// </summary>
        private static void WriteObject(TextWriter writer,
                Dictionary<int, PropertyInfo> columnMap, object obj)
        {
            var objstr = new StringBuilder();
            var sep = "";
            var objectType = obj.GetType();
            
            for (var i = 0; i <= columnMap.Keys.Max(); i++)
            {
                objstr.Append(sep);
                if (columnMap.ContainsKey(i) && columnMap[i] != null &&
                        columnMap[i].DeclaringType == objectType)
                {
                    objstr.Append(columnMap[i].GetValue(obj, null));
                }
                sep = "\t";
            }

            var objlstr = objstr.ToString();
            writer.WriteLine(objlstr.TrimEnd(new[] { '\t' }));
        }

        /// <summary>
        /// Writes to the path last loaded or saved; with no file name, as after the stream or
        /// default constructors, the FileStream constructor throws.
        /// </summary>
        public void Save()
        {
            this.Save(this.FileName);
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. FileName changes only after the write
        /// completes without an exception, so a failed save keeps the old path.
        /// </summary>
        public void Save(string path)
        {
            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                this.Save(fileStream);
            }

            this.FileName = path;

            log.TraceInformation("Sequence saved to " + path);
        }

        /// <summary>
        /// Writes the Analyzer section (acquisitions, each followed by its analysis steps) and then
        /// the Source section, each as header line, title line, 'Version:' line and rows. The
        /// header comes before the title because IntermediateFile attaches the last header it saw
        /// when it meets a title, and the version line follows the title so it lands in that
        /// section. An unknown version throws from GetMap before anything is written.
        /// </summary>
        public void Save(Stream stream,
                string analyzerVersionStr = ColumnIndexMaps.LatestAnalyzerVersion,
                string sourceVersionStr = ColumnIndexMaps.LatestSourceVersion)
        {    
            System.Globalization.CultureInfo previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            try
            {
                var acquisitionPropertyIndexMap = ColumnIndexMaps.GetMap(typeof(Acquisition), analyzerVersionStr);
                var analysisStepPropertyIndexMap = ColumnIndexMaps.GetMap(typeof(AnalysisStep), analyzerVersionStr);
                var sourcePropertyIndexMap = ColumnIndexMaps.GetMap(typeof(SourceStep), sourceVersionStr);
                // Only flushed, never disposed, so the caller's stream stays open; Save(string)
                // closes its file itself.
                TextWriter writer = new StreamWriter(stream);

                writer.WriteLine(ColumnIndexMaps.GetHeaderLine(FileSectionType.Analyzer, analyzerVersionStr));
                writer.WriteLine("### Analyzer ###");
                writer.WriteLine("Version:" + analyzerVersionStr);

                foreach (Acquisition acq in Acquisitions)
                {
                    WriteObject(writer, acquisitionPropertyIndexMap, acq);
                    foreach (AnalysisStep step in acq.AnalysisSteps)
                    {
                        WriteObject(writer, analysisStepPropertyIndexMap, step);
                    }
                }

                writer.WriteLine(ColumnIndexMaps.GetHeaderLine(FileSectionType.Source, sourceVersionStr));
                writer.WriteLine("### Source ###");
                writer.WriteLine("Version:" + sourceVersionStr);

                foreach (SourceStep step in SourceSteps)
                {
                    WriteObject(writer, sourcePropertyIndexMap, step);
                }

                writer.Flush();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
                this.IsDirty = false;
            }
        }

        /// <summary>
        /// Starts with an empty handler so OnPropertyChanged can invoke it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Any collection change marks the sequence dirty. For additions, each new item is also
        /// subscribed so its later property changes mark the sequence dirty; the foreach casts each
        /// new item to INotifyPropertyChanged.
        /// </summary>
        private void OnSequenceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.IsDirty = true;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += (sender2, e2) => this.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Combines the hashes of all acquisitions and then all source steps, in order, with null
        /// entries counting as 0. Example: an empty sequence hashes to 23, and one acquisition with
        /// hash h gives (23 &lt;&lt; 5) * 37 ^ h = 27232 ^ h.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 23;
            foreach( Acquisition acq in Acquisitions)
            {
                hash = (hash << 5) * 37 ^ (acq == null ? 0 : acq.GetHashCode());
            }
            foreach (SourceStep srcStep in SourceSteps)
            {
                hash = (hash << 5) * 37 ^ (srcStep == null ? 0 : srcStep.GetHashCode());
            }
            return hash;
        }

        /// <summary>
        /// A non-ListSequence falls back to object.Equals, so null or another type gives false. Two
        /// sequences are equal when their acquisition lists have the same length and pairwise equal
        /// entries in order; SourceSteps are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ListSequence))
                return base.Equals(obj);
            ListSequence other = (ListSequence)obj;
            if (other.Acquisitions.Count != this.Acquisitions.Count)
                return false;
            for (int i = 0; i < this.Acquisitions.Count; i++)
            {
                if (!this.Acquisitions[i].Equals(other.Acquisitions[i]))
                    return false;
            }
            return true;
        }
    }
}
