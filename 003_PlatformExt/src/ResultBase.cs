using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;

namespace Platform.Ext
{
    /// <summary>
    /// This is the base class for all test results.
    /// It maps integer bitmaps to result types.
    /// It is used to create specific result types.
    /// </summary>
    public abstract class ResultBase
    {
        /// <summary>
        /// Decides which of the two result types sharing bitmap 1 &lt;&lt; 11 wins in ResultTypes;
        /// set it before the dictionary is read, because every read rebuilds the map from this
        /// value.
        /// </summary>
        public static ResultTechType resultTechTypeFlag = ResultTechType.Wlan;
        /// <summary>
        /// Returns a dictionary of test result bitmaps and result types.
        /// </summary>
        /// <returns>Dictionary of bitmaps and result types.</returns>
        public static Dictionary<int, Type> ResultTypes
        {
            // Rebuilds the map by reflection on every access and overwrites the static field, so
            // CreateResult scans the assembly twice per call.
            get
            {
                #region Attribute Reflection
                
                // The flag is true by default and is cleared only when a duplicate bitmap must
                // keep the type already registered.
                bool flag = true;
                
                resultTypes = new Dictionary<int, Type>();

                Assembly ass = Assembly.GetExecutingAssembly();

                // check all types in the same assmebly as ResultBase
                foreach (Type t in ass.GetTypes())
                {
                    // if the currently checked type is a subtype of ResultBase
                    if (t.IsSubclassOf(typeof(ResultBase)))
                    {
                        // get all measurement bitmap attributes of the type
                        var attribs = t.GetCustomAttributes(false).Where(a => a is MeasurementBitmapAttribute);

                        // check if there is any attribute of this type
                        if (attribs.Count() > 0)
                        {
                            // Only the first MeasurementBitmapAttribute counts; any further ones
                            // on the same type are ignored.
                            MeasurementBitmapAttribute mBMAttr = attribs.First() as MeasurementBitmapAttribute;
                            
                            // Types are met in assembly order, so for a shared bitmap the
                            // duplicate branch decides between the type already added and the
                            // current one.
                            if (resultTypes.ContainsKey(mBMAttr.Bitmap))
                            {
                                //special handling for BT, since the 117 and 011 modes have the same measmap, but different result structures
                                if (resultTechTypeFlag == ResultTechType.Wlan || resultTechTypeFlag == ResultTechType.Zigbee)
                                {
                                    // For Wlan (and Zigbee, which reads neither) the modulation accuracy type is kept: a Bluetooth
                                    // type met second is skipped, and a modulation accuracy type
                                    // met second replaces the first entry.
                                    if (t.FullName == "Platform.Ext.ResultBtTransmitAnalysis")
                                        flag = false;
                                    else if (t.FullName == "Platform.Ext.ResultModulationAccuracy")
                                        resultTypes.Remove(mBMAttr.Bitmap);
                                }
                                else if (resultTechTypeFlag == ResultTechType.BT)
                                {
                                    // For BT the reverse applies: the Bluetooth transmit analysis
                                    // type is kept whichever of the two is found first.
                                    if (t.FullName == "Platform.Ext.ResultBtTransmitAnalysis")
                                        resultTypes.Remove(mBMAttr.Bitmap);
                                    else if (t.FullName == "Platform.Ext.ResultModulationAccuracy")
                                        flag = false;
                                }
                                else if(resultTechTypeFlag != ResultTechType.Zigbee)
                                   Trace.TraceError(string.Format("A result type with a bitmap of {0} has already been added.", mBMAttr.Bitmap));
                            }

                            // Any duplicate that was neither removed nor skipped reaches Add and
                            // throws.
                            if (flag)
                            {
                                resultTypes.Add(mBMAttr.Bitmap, t);
                            }

                            flag = true;
                        }
                    }
                }

                return resultTypes;

                #endregion
            }
        }

        /// <summary>
        /// Each override reads fixed positions from the array, so an array shorter than the layout
        /// expects throws IndexOutOfRangeException.
        /// </summary>
        internal abstract void Fill(double[] results);

        /// <summary>
        /// Integrity indicator values.
        /// </summary>
        [Flags]
        public enum IntegrityIndicator : int
        {
            /// <summary>
            /// No integrity error
            /// </summary>
            Ok = 0,
            None = Ok,
            /// <summary>
            /// Trigger error
            /// </summary>
            TriggerError = 1,
            /// <summary>
            /// Input overload
            /// </summary>
            InputOverload = 2,
            /// <summary>
            /// Memory error
            /// </summary>
            MemError = 4,
            /// <summary>
            /// Acquisition error
            /// </summary>
            AcqFailure = 8,
            /// <summary>
            /// Measurement incomplete
            /// </summary>
            Incomplete = 16,
            /// <summary>
            /// Measurement timed out
            /// </summary>
            Timeout = 32,

            /// <summary>
            /// One or more burst not found
            /// </summary>
            BurstNotFound = 64,
            /// <summary>
            /// Sync error
            /// </summary>
            SyncError = 128,
            /// <summary>
            /// Signal too noisy
            /// </summary>
            SignalTooNoisy = 256,
            /// <summary>
            /// Insufficient data
            /// </summary>
            InsufficientData = 512,
            /// <summary>
            /// A measurment error occured
            /// </summary>
            MeasError = 1024,
            /// <summary>
            /// No result fetched yet
            /// </summary>
            NoData = 2048
        }

        public enum ResultTechType
        {
            Wlan = 0,
            BT = 1,
            Zigbee = 2,
            /// <summary>
            /// Other names of the three modes: None keeps the WLAN result types, Interconnect the
            /// BT ones.
            /// </summary>
            None = Wlan,
            Interconnect = BT,
            ZigbeeAnalysisResult = Zigbee
        }

        /// <summary>
        /// Verdict values: 0 - Pass, -1 - no verdict (Error).
        /// </summary>
        public static class VerdictResult
        {
            public const int Pass = 0;
            public const int Error = -1;
        }

        /// <summary>
        /// Gets or sets the integrity indicator for the results.
        /// Used to determine if the measurment was successful.
        /// </summary>
        public virtual IntegrityIndicator IntegrityValue { get; protected set; }

        /// <summary>
        /// Gets or sets the verdict for the results.
        /// Used to determine whether the measurment passes or fails.
        /// 0 - Pass, 1 - Fail.
        /// </summary>
        public virtual int Verdict { get; protected set; }

        // dictionary of measurement bitmaps and result types
        private static Dictionary<int, Type> resultTypes;

        /// <summary>
        /// Creates a result object based on the measurement bitmap.
        /// </summary>
        /// <param name="measMap">Measurement bitmap.</param>
        /// <returns>The result object based on the measurement bitmap.</returns>
        internal static ResultBase CreateResult(int measMap, double[] results, int integrityValue)
        {
            // Known bitmaps get a typed result with Verdict preset to -1, so a Fill that does not
            // set Verdict leaves -1 rather than the pass value 0.
            ResultBase result;
            if (ResultTypes.ContainsKey(measMap))
            {
                result = Activator.CreateInstance(ResultTypes[measMap]) as ResultBase;
                // The raw integer is cast to the flags enum without checks, so undeclared bits are
                // kept as they are.
                result.IntegrityValue = (IntegrityIndicator)integrityValue;
                result.Verdict = -1;
                result.Fill(results);

                return result;
            }
            else
            {
                // unexptected bitmap. Return the generic class
                ResultGeneric GenericResult = new ResultGeneric();
                // Unknown bitmaps fall back to ResultGeneric, which keeps the whole raw array; its
                // Verdict stays at the default 0.
                GenericResult.IntegrityValue = (IntegrityIndicator)integrityValue;
                GenericResult.Fill(results);

                return GenericResult;
            }
        }

        /// <summary>
        /// Formats the doubles to ensure they are not measurement not available markers silently returned by the scope.
        /// </summary>
        /// <param name="val">the value to format</param>
        /// <returns>if the number was 9.91E+37 a nan is returned. Otherwise, val is returned</returns>
        protected double FormatDouble(double val)
        {
            // Only an exact match with the marker is turned into NaN; close values pass through
            // unchanged.
            if (val == 9.91E+37)
            {
                return double.NaN;
            }
            else
            {
                return val;
            }
        }
    }
}
