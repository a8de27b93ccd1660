/*
 * Models one analysis step inside an acquisition: its timing and power, the measurement types it
 * requests as a bitmap, and the results read back for them. The parent Acquisition given to the
 * constructor supplies the Standard that limits the offered measurement types, and its
 * PropertyChanged event repeats every notification the step raises. FillResults consumes this
 * step's block from the shared ResultQueue, checks that the returned bitmap matches the requested
 * one, and builds one result per set bit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Platform.Ext {
	public class AnalysisStep : ITimedRFActivity, INotifyPropertyChanged {
		public Acquisition ParentAcquisition { get; private set; }

		public int Number { get { return _Number; } set { _Number = value; OnPropertyChanged("Number"); } }
		private int _Number;
		public double AbsoluteOffset { get { return _AbsoluteOffset; } set { _AbsoluteOffset = value; OnPropertyChanged("AbsoluteOffset"); } }
		private double _AbsoluteOffset;
		public double Duration { get { return _Duration; } set { _Duration = value; OnPropertyChanged("Duration"); } }
		private double _Duration;
		public double Power { get { return _Power; } set { _Power = value; OnPropertyChanged("Power"); } }
		private double _Power;

		private int checksum;
		public int Integrity { get { return checksum; } }

		public double DelayBefore { get { return double.NaN; } set { } }
		public double DelayAfter { get { return double.NaN; } set { } }
		public IEnumerable<ITimedRFActivity> SubActivities { get { return null; } }

		/// <summary>
		/// The getter sums the selected enum values. The setter rebuilds MeasurementTypes from
		/// every member sharing at least one bit with the value. For 5 (bits 0 and 2), members with
		/// bit 0 or bit 2 set are kept, and reading back gives 5 only when those members are
		/// exactly 1 and 4.
		/// </summary>
		public int MeasurementBitmap {
			get {
				int i = 0;
				foreach (MeasurementType b in MeasurementTypes) {
					i = i + (int)b;
				}
				return i;
			}
			set {
				MeasurementTypes = new List<MeasurementType>();
				foreach (MeasurementType b in Enum.GetValues(typeof(MeasurementType))) {
					if (((int)b & value) != 0) {
						MeasurementTypes.Add(b);
					}
				}
			}
		}

		public List<MeasurementType> MeasurementTypes { get; set; }
		/// <summary>
		/// Recomputed on each read from the parent's Standard, so it needs ParentAcquisition set;
		/// members whose attribute yields no standards are left out.
		/// </summary>
		public List<MeasurementType> AvailableMeasurementTypes {
			get {
				var res = new List<MeasurementType>();
				foreach (MeasurementType b in Enum.GetValues(typeof(MeasurementType))) {
					var standards = SupportedInStandardAttribute.GetStandards(b);
					if ((standards != null) && standards.Contains(ParentAcquisition.Standard)) res.Add(b);
				}
				return res;
			}
		}


		public List<ResultBase> MeasurementResults { get; private set; }

		/// <summary>
		/// Matches the exact runtime type, not subclasses, and gives null before FillResults or
		/// when no result of that type exists.
		/// </summary>
		public T GetSpecificResult<T>() where T : ResultBase {
			if (MeasurementResults != null) {
				return (T)(MeasurementResults.Where(res => res.GetType() == typeof(T))).FirstOrDefault();
			}
			return default(T);
		}

		public AnalysisStep(Acquisition parent) {
			// These run before ParentAcquisition is set, so their notifications are not forwarded
			// to the parent.
			Duration = 0.577;
			MeasurementBitmap = 1;
			Power = 0.0;
			ParentAcquisition = parent;
			// A change of the parent's Standard is re-raised as AvailableMeasurementTypes, which
			// OnPropertyChanged then also raises on the parent.
			parent.PropertyChanged += (s, e) => { if (e.PropertyName == "Standard") OnPropertyChanged("AvailableMeasurementTypes"); };
		}

		/// <summary>
		/// Queue layout: integrity value and returned bitmap, then a block for each set bit from 0
		/// to 30 in ascending order. Each block holds a version, a value count and that many
		/// doubles. A bitmap mismatch throws before any block is read.
		/// </summary>
		public void FillResults(ResultQueue results) {
			checksum = results.DequeueInt();
			var returnedBitmap = results.DequeueInt();
			if (MeasurementBitmap != returnedBitmap) {
				throw new InvalidDataException(string.Format("Unexpected measurement bitmap returned from instrument (expected {0}, got {1})", MeasurementBitmap, returnedBitmap));
			}
			MeasurementResults = new List<ResultBase>();
			// The list is filled after this notification, and no further one is raised.
			OnPropertyChanged("MeasurementResults");
			for (int i = 0; i < 31; i++) {
				if ((MeasurementBitmap & (1 << i)) > 0) {
					int version = results.DequeueInt();
					int valeurCount = results.DequeueInt();
					double[] valeurs = new double[valeurCount];
					for (int j = 0; j < valeurCount; j++) valeurs[j] = results.DequeueDouble();
					// For example, with bitmap 5 the blocks for bits 0 and 2 are read and passed
					// as type codes 1 and 4.
					MeasurementResults.Add(ResultBase.CreateResult(1 << i, valeurs, version));
				}
			}
		}

		public override string ToString() {
			if (MeasurementResults == null) return string.Format("{0} Step {1}", ParentAcquisition, Number);
			string res = "";
			foreach (var result in MeasurementResults) res = res + result.ToString() + Environment.NewLine;
			return res;
		}

		/// <summary>
		/// Compares every public property by reflection. A non-null pair counts as equal when
		/// either their ToString texts or their Equals agree, so ParentAcquisition matches on its
		/// Acq. label.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is AnalysisStep) {
				foreach (var prop in typeof(AnalysisStep).GetProperties()) {
					var fromObj = prop.GetValue(obj, null);
					var fromThis = prop.GetValue(this, null);

					if (fromObj == null) {
						if (fromThis != null) return false;
					} else if ((fromThis == null || !fromObj.ToString().Equals(fromThis.ToString())) && !fromObj.Equals(fromThis)) {
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode() {
			int hash = 23;
			hash = (hash << 5) * 37 ^ _AbsoluteOffset.GetHashCode();
			hash = (hash << 5) * 37 ^ _Duration.GetHashCode();
			hash = (hash << 5) * 37 ^ _Number.GetHashCode();
			hash = (hash << 5) * 37 ^ _Power.GetHashCode();
			// The parent's Number is added after mixing, not mixed in.
			hash += ParentAcquisition.Number;
			return hash;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every name raised here is raised again on the parent, including names such as Duration
		/// that the parent also uses for its own properties.
		/// </summary>
		public virtual void OnPropertyChanged(string name) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
			if (ParentAcquisition != null) ParentAcquisition.OnPropertyChanged(name);
		}
	}
}
