/*
 * Holds the settings of one timed RF acquisition as change-notifying properties with defaults,
 * plus an ordered collection of analysis steps that also serves as its sub-activities. After the
 * instrument runs, FillResults reads this acquisition's integrity value and step count from a
 * shared ResultQueue, then hands the same queue to each step in order so each consumes its own
 * block. Equality compares every public property by reflection, while the hash mixes a fixed
 * subset of fields. Steps forward their own change notifications to this object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Platform.Ext {
	public class Acquisition : ITimedRFActivity, INotifyPropertyChanged {
		/// <summary>
		/// Shared by every instance; FillResults logs to it when the instrument's step count
		/// differs from the local one.
		/// </summary>
		private static readonly TraceSource log = new TraceSource("EXT Sequence", SourceLevels.All);

		/// <summary>
		/// Each setter stores the value and then raises PropertyChanged with the property's name,
		/// even when the value is unchanged; the properties below follow the same pattern.
		/// </summary>
		public int Number { get { return _Number; } set { _Number = value; OnPropertyChanged("Number"); } }
		private int _Number;
		public string Standard { get { return _Standard; } set { _Standard = value; OnPropertyChanged("Standard"); } }
		private string _Standard;
		public string Band { get { return _Band; } set { _Band = value; OnPropertyChanged("Band"); } }
		private string _Band;

		private List<string> getBandsAvailable() {
			return null;
		}

		public string Device { get { return _Device; } set { _Device = value; OnPropertyChanged("Device"); } }
		private string _Device;
		public string FreqChan { get { return _FreqChan; } set { _FreqChan = value; OnPropertyChanged("FreqChan"); } }
		private string _FreqChan;
		public int AvgCount { get { return _AvgCount; } set { _AvgCount = value; OnPropertyChanged("AvgCount"); } }
		private int _AvgCount;
		public double Power { get { return _Power; } set { _Power = value; OnPropertyChanged("Power"); } }
		private double _Power;
		public string InstrumentGain { get { return _InstrumentGain; } set { _InstrumentGain = value; OnPropertyChanged("InstrumentGain"); } }
		private string _InstrumentGain;
		public double Duration { get { return _Duration; } set { _Duration = value; OnPropertyChanged("Duration"); } }
		private double _Duration;
		public double DelayAfter { get { return _DelayAfter; } set { _DelayAfter = value; OnPropertyChanged("DelayAfter"); } }
		private double _DelayAfter;
		public double InputTriggerLevel { get { return _InputTriggerLevel; } set { _InputTriggerLevel = value; OnPropertyChanged("InputTriggerLevel"); } }
		private double _InputTriggerLevel;
		public string InputTriggerType { get { return _InputTriggerType; } set { _InputTriggerType = value; OnPropertyChanged("InputTriggerType"); } }
		private string _InputTriggerType;
		public double InputTriggerDelay { get { return _InputTriggerDelay; } set { _InputTriggerDelay = value; OnPropertyChanged("InputTriggerDelay"); } }
		private double _InputTriggerDelay;
		public string OutputTrigger { get { return _OutputTrigger; } set { _OutputTrigger = value; OnPropertyChanged("OutputTrigger"); } }
		private string _OutputTrigger;
		public double InstrumentGainLow { get { return _InstrumentGainLow; } set { _InstrumentGainLow = value; OnPropertyChanged("InstrumentGainLow"); } }
		private double _InstrumentGainLow;
		public string MpaPort { get { return _MpaPort; } set { _MpaPort = value; OnPropertyChanged("MpaPort"); } }
		private string _MpaPort;
		public bool MpaPreamp { get { return _MpaPreamp; } set { _MpaPreamp = value; OnPropertyChanged("MpaPreamp"); } }
		private bool _MpaPreamp;
		public string IntegrationType { get { return _IntegrationType; } set { _IntegrationType = value; OnPropertyChanged("IntegrationType"); } }
		private string _IntegrationType;
		public string RFInputBand { get { return _RFInputBand; } set { _RFInputBand = value; OnPropertyChanged("RFInputBand"); } }
		private string _RFInputBand;

		/// <summary>
		/// Reads always give NaN and writes are discarded, as for AbsoluteOffset below.
		/// </summary>
		public double DelayBefore { get { return double.NaN; } set { } }

		public double AbsoluteOffset { get { return double.NaN; } set { } }

		public float[] TraceData { get; set; }

		/// <summary>
		/// Both are set only by FillResults, so Integrity reads 0 until results have been filled.
		/// </summary>
		private int checksum;
		private int AnalysisCount;
		public int Integrity { get { return checksum; } }
		public System.Collections.ObjectModel.ObservableCollection<AnalysisStep> AnalysisSteps { get; set; }
		/// <summary>
		/// Returns the AnalysisSteps collection object itself as the sub-activities.
		/// </summary>
		public IEnumerable<ITimedRFActivity> SubActivities { get { return AnalysisSteps; } }

		public Acquisition() {
			Duration = 1.0;
			DelayAfter = 0.5;
			Power = 0.0;

			InputTriggerType = "IMMediate";
			InputTriggerLevel = -20.0;
			InputTriggerDelay = 0.0;

			OutputTrigger = "NONE";

			AvgCount = 1;
			Device = "Ms";
			InstrumentGain = "ZERO";
			InstrumentGainLow = -20;
			Standard = "NONE";
			Band = "NONE";
			FreqChan = "1000";
			MpaPort = "RFIO0";
			MpaPreamp = false;
			IntegrationType = "Normal";

			AnalysisSteps = new System.Collections.ObjectModel.ObservableCollection<AnalysisStep>();
			// Adding, removing or replacing a step raises AnalysisSteps on this object, so
			// listeners need not subscribe to the collection.
			AnalysisSteps.CollectionChanged += (sender, e) => OnPropertyChanged("AnalysisSteps");
		}

		/// <summary>
		/// Reads in a fixed order: this acquisition's integrity value, the step count the
		/// instrument reports, then one block per step. The queue is shared, so each step must read
		/// exactly its own block for the next one to line up.
		/// </summary>
		public void FillResults(ResultQueue results) {
			checksum = results.DequeueInt();
			AnalysisCount = results.DequeueInt();
			// sanity check
			if (AnalysisCount != AnalysisSteps.Count()) {
				log.Error("Unexpected number of analysis steps returned from instrument.");
			}
			// Fill results for up to expected count
			for (int i = 0; (i < AnalysisCount) && (i < AnalysisSteps.Count); i++) {
				AnalysisSteps[i].FillResults(results);
			}
		}

		/// <summary>
		/// Walks every public property by reflection. Null must match null, and sequences other
		/// than strings (AnalysisSteps, SubActivities, TraceData) are compared element by element
		/// with each element's Equals. Any other value uses its own Equals, and the first
		/// difference returns false.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is Acquisition) {
				foreach (var prop in typeof(Acquisition).GetProperties()) {
					var fromObj = prop.GetValue(obj, null);
					var fromThis = prop.GetValue(this, null);

					if (fromObj == null) {
						if (fromThis != null) return false;
					} else if (fromObj is System.Collections.IEnumerable && !(fromObj is string)) {
						if (!(fromThis is System.Collections.IEnumerable) || !((System.Collections.IEnumerable)fromObj).Cast<object>().SequenceEqual(((System.Collections.IEnumerable)fromThis).Cast<object>())) return false;
					} else if (!fromObj.Equals(fromThis)) {
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each step shifts left by 5, multiplies by 37 and XORs in one field, with null strings
		/// adding 0. Starting from 23: 23&lt;&lt;5 = 736, times 37 = 27232, and XOR with AvgCount 1
		/// gives 27233.
		/// </summary>
		public override int GetHashCode() {
			int hash = 23;
			hash = (hash << 5) * 37 ^ _AvgCount.GetHashCode();
			hash = (hash << 5) * 37 ^ (_Band == null ? 0 : _Band.GetHashCode());
			hash = (hash << 5) * 37 ^ _DelayAfter.GetHashCode();
			hash = (hash << 5) * 37 ^ (_Device == null ? 0 : _Device.GetHashCode());
			hash = (hash << 5) * 37 ^ _Duration.GetHashCode();
			hash = (hash << 5) * 37 ^ (_FreqChan == null ? 0 : _FreqChan.GetHashCode());
			hash = (hash << 5) * 37 ^ _InputTriggerDelay.GetHashCode();
			hash = (hash << 5) * 37 ^ _InputTriggerLevel.GetHashCode();
			hash = (hash << 5) * 37 ^ (_InputTriggerType == null ? 0 : _InputTriggerType.GetHashCode());
			hash = (hash << 5) * 37 ^ (_InstrumentGain == null ? 0 : _InstrumentGain.GetHashCode());
			hash = (hash << 5) * 37 ^ _Number.GetHashCode();
			hash = (hash << 5) * 37 ^ (_OutputTrigger == null ? 0 : _OutputTrigger.GetHashCode());
			hash = (hash << 5) * 37 ^ _Power.GetHashCode();
			hash = (hash << 5) * 37 ^ (_Standard == null ? 0 : _Standard.GetHashCode());
			return hash;
		}

		/// <summary>
		/// Short label such as Acq. 3, which AnalysisStep.ToString uses as a prefix.
		/// </summary>
		public override string ToString() {
			return "Acq. " + Number;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Public, because AnalysisStep calls it with each of its own change names, so listeners on
		/// the acquisition also hear about step changes.
		/// </summary>
		public virtual void OnPropertyChanged(string name) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
