
namespace Platform.Ext
{
    /// <summary>
    /// Container class that holds Output RF Spectrum measurment results.
    /// </summary>
    [MeasurementBitmapAttribute(1 << 5)]
    public class ResultORFS : ResultBase
    {
        /// <summary>
        /// Fifteen offsets in symmetric order around 0; each per-offset array below has one entry
        /// per element, in the same order.
        /// </summary>
        private int[] offsets;

        /// <summary>
        /// Initializes a new instance of the ResultORFS class
        /// </summary>
        public ResultORFS()
        {
            offsets = new int[15] { -1800, -1200, -600, -400, -250, -200, -100, 0, 100, 200, 250, 400, 600, 1200, 1800 };
        }

        #region Public Properties

        public int[] Offsets { get { return offsets; } }

        /// <summary>
        /// SB1Port - Overall pass/fail verdict.
        /// </summary>
        public override int Verdict { get; protected set; }
        /// <summary>
        /// SB1Port - Relative Power compared to carrier for Modulation Spectrum Negative Offset Power test.
        /// </summary>
        public double[] ModulationNegOffsetPowerRelativeCarrier { get; private set; }
        /// <summary>
        /// SB1Port - Modulation Negative Offset Absolute Power for all requested offsets.
        /// </summary>
        public double[] ModulationNegOffsetAbsoluteAveragePower { get; private set; }
        /// <summary>
        /// SB1Port - Relative Power compared to carrier for Modulation Spectrum Positive Offset Power test.
        /// </summary>
        public double[] ModulationPosOffsetPowerRelativeCarrier { get; private set; }
        /// <summary>
        /// SB1Port - Modulation Positive Offset Absolute Power for all requested offsets.
        /// </summary>
        public double[] ModulationPosOffsetAbsoluteAveragePower { get; private set; }

        /// <summary>
        /// SB1Port - Relative Power compared to carrier for Spectrum for Power Switching Negative Offset Power test.
        /// </summary>
        public double[] SwitchingNegOffsetPowerRelativeCarrier { get; private set; }
        /// <summary>
        /// SB1Port - Spectrum for Power Switching Negative Offset Absolute Power for all requested offsets.
        /// </summary>
        public double[] SwitchingNegOffsetAbsoluteAveragePower { get; private set; }
        /// <summary>
        /// SB1Port - Relative Power compared to carrier for Spectrum for Power Switching Positive Offset Power test.
        /// </summary>
        public double[] SwitchingPosOffsetPowerRelativeCarrier { get; private set; }
        /// <summary>
        /// SB1Port - Spectrum for Power Switching Positive Offset Absolute Power for all requested offsets.
        /// </summary>
        public double[] SwitchingPosOffsetAbsoluteAveragePower { get; private set; }

        /// <summary>
        /// SB1Port - Modulation relative to test negative offset frequency test pass/fail per offset
        /// </summary>
        public double[] ModulationRelativeToTestNegOffsetFreq { get; private set; }
        /// <summary>
        /// SB1Port - Modulation relative to test positive offset frequency test pass/fail per offset
        /// </summary>
        public double[] ModulationRelativeToTestPosOffsetFreq { get; private set; }
        /// <summary>
        /// SB1Port - Modulation relative to test relative power limit usedtest pass/fail per offset
        /// </summary>
        public double[] ModulationRelativeToTestRelativeLimitUsed { get; private set; }
        /// <summary>
        /// SB1Port - Modulation relative to test absolute power limit usedtest pass/fail per offset
        /// </summary>
        public double[] ModulationRelativeToTestAbsoluteLimitUsed { get; private set; }

        /// <summary>
        /// SB1Port - Spectrum for power switching relative to test negative offset frequency test pass/fail per offset
        /// </summary>
        public double[] SwitchingRelativeToTestNegOffsetFreq { get; private set; }
        /// <summary>
        /// SB1Port - Spectrum for power switching relative to test positive offset frequency test pass/fail per offset
        /// </summary>
        public double[] SwitchingRelativeToTestPosOffsetFreq { get; private set; }
        /// <summary>
        /// SB1Port - Spectrum for power switching relative to test relative power limit usedtest pass/fail per offset
        /// </summary>
        public double[] SwitchingRelativeToTestRelativeLimitUsed { get; private set; }
        /// <summary>
        /// SB1Port - Spectrum for power switching relative to test absolute power limit usedtest pass/fail per offset
        /// </summary>
        public double[] SwitchingRelativeToTestAbsoluteLimitUsed { get; private set; }

        /// <summary>
        /// SB1Port - Power control limit verdict
        /// </summary>
        public double PowerControlLimit { get; private set; }

        #endregion
        #region internal methods

        /// <summary>
        /// Fill all results measured in the Output RF Spectrum measurment from the results double[].
        /// The order is determined by the measurment procedure.
        /// </summary>
        /// <param name="results">results double[].</param>
        internal override void Fill(double[] results)
        {
            // Pre-allocate for offsets
            ModulationNegOffsetAbsoluteAveragePower = new double[15];
            // Each of the sixteen arrays has 15 entries, one per offset; the four 60-value blocks
            // divide evenly by 4 to give these 15.
            ModulationNegOffsetPowerRelativeCarrier = new double[15];
            ModulationPosOffsetAbsoluteAveragePower = new double[15];
            ModulationPosOffsetPowerRelativeCarrier = new double[15];

            SwitchingNegOffsetAbsoluteAveragePower = new double[15];
            SwitchingNegOffsetPowerRelativeCarrier = new double[15];
            SwitchingPosOffsetAbsoluteAveragePower = new double[15];
            SwitchingPosOffsetPowerRelativeCarrier = new double[15];

            ModulationRelativeToTestNegOffsetFreq = new double[15];
            ModulationRelativeToTestPosOffsetFreq = new double[15];
            ModulationRelativeToTestRelativeLimitUsed = new double[15];
            ModulationRelativeToTestAbsoluteLimitUsed = new double[15];

            SwitchingRelativeToTestNegOffsetFreq = new double[15];
            SwitchingRelativeToTestPosOffsetFreq = new double[15];
            SwitchingRelativeToTestRelativeLimitUsed = new double[15];
            SwitchingRelativeToTestAbsoluteLimitUsed = new double[15];

            // Layout is 1 verdict, then four blocks of 60 values at positions 1, 61, 121 and 181,
            // then the power control limit at 241, so at least 242 values are needed.
            Verdict = (int)results[0];
            // 4 results per offset, times 15 (max) 4*15 = 60
            for (int i = 0; i < 60; i++)
            {
                // Within each block the four values for one offset are contiguous; for example
                // block position i = 7 is offset 1 (7 / 4), and 7 % 4 = 3 selects the fourth
                // array.
                switch (i % 4)
                {
                    case 0:
                        ModulationNegOffsetAbsoluteAveragePower[i / 4] = results[i + 1];
                        break;
                    case 1:
                        ModulationNegOffsetPowerRelativeCarrier[i / 4] = results[i + 1];
                        break;
                    case 2:
                        ModulationPosOffsetAbsoluteAveragePower[i / 4] = results[i + 1];
                        break;
                    case 3:
                        ModulationPosOffsetPowerRelativeCarrier[i / 4] = results[i + 1];
                        break;
                }
            }

            // next four results can have 15 offsets each 4*15 = 60
            for (int i = 0; i < 60; i++)
            {
                switch (i % 4)
                {
                    case 0:
                        // Starts at 61, directly after the modulation block (1 + 60).
                        SwitchingNegOffsetAbsoluteAveragePower[i / 4] = results[i + 61];
                        break;
                    case 1:
                        SwitchingNegOffsetPowerRelativeCarrier[i / 4] = results[i + 61];
                        break;
                    case 2:
                        SwitchingPosOffsetAbsoluteAveragePower[i / 4] = results[i + 61];
                        break;
                    case 3:
                        SwitchingPosOffsetPowerRelativeCarrier[i / 4] = results[i + 61];
                        break;
                }
            }

            // pass/fail results can have 15 offsets each to 4*15 = 60
            for (int i = 0; i < 60; i++)
            {
                switch (i % 4)
                {
                    case 0:
                        // Per-offset pass/fail values are stored as doubles, exactly as received.
                        ModulationRelativeToTestNegOffsetFreq[i / 4] = results[i + 121];
                        break;
                    case 1:
                        ModulationRelativeToTestPosOffsetFreq[i / 4] = results[i + 121];
                        break;
                    case 2:
                        ModulationRelativeToTestRelativeLimitUsed[i / 4] = results[i + 121];
                        break;
                    case 3:
                        ModulationRelativeToTestAbsoluteLimitUsed[i / 4] = results[i + 121];
                        break;
                }
            }

            // last 60 pass/fail results
            for (int i = 0; i < 60; i++)
            {
                switch (i % 4)
                {
                    case 0:
                        SwitchingRelativeToTestNegOffsetFreq[i / 4] = results[i + 181];
                        break;
                    case 1:
                        SwitchingRelativeToTestPosOffsetFreq[i / 4] = results[i + 181];
                        break;
                    case 2:
                        SwitchingRelativeToTestRelativeLimitUsed[i / 4] = results[i + 181];
                        break;
                    case 3:
                        SwitchingRelativeToTestAbsoluteLimitUsed[i / 4] = results[i + 181];
                        break;
                }
            }

            // Last value, at 1 + 4 * 60.
            PowerControlLimit = results[241];
        }
        #endregion
    }
}
