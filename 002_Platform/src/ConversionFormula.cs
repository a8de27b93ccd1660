/*
 * Converts RF power and signal-quality figures between units: dBm to watts and to peak or RMS
 * volts, watts back to dBm, ratios and EVM percentages to decibels and back, and an average power
 * to its burst power for a duty cycle.
 */
using System;

namespace Platform
{
    public static class ConversionFormula
    {
        public static double dBmToVoltsPeak(double dBm)
        {
            double watts     = dBmToWatts(dBm);
            // This is Vpeak = sqrt(2·R·P) with R = 50 ohms, so 10 dBm (0.01 W) gives 1 V peak.
            double voltsPeak = Math.Sqrt(100 * watts);
            return voltsPeak;
        }
        
        public static double dBmToVoltsRms(double dBm)
        {
            double watts     = dBmToWatts(dBm);
            // This is Vrms = sqrt(R·P) for a 50-ohm load, so 10 dBm gives about 0.707 V.
            double voltsRms  = Math.Sqrt(50 * watts);
            return voltsRms;
        }
        
        public static double dBmToWatts(double dBm)
        {
            double watts = Math.Pow(10, ((dBm - 30) / 10));
            return watts;
        }
        
        public static double WattsTodBm(double W)
        {
            double mw  = W * 1000;
            // Zero watts gives negative infinity and a negative input gives NaN, because
            // Math.Log10 does not throw.
            double dBm = 10*Math.Log10(mw);
            return dBm;
        }
        
        public static double IqRatioToDb(double ratio)
        {
            double db = 20 * Math.Log10(ratio);
            return db;
        }
        
        public static double EvmPercentToDb(double percent)
        {
            double db = 20 * Math.Log10(percent / 100);
            return db;
        }
        
        public static double EvmDbToPercent(double dB)
        {
            // This inverts EvmPercentToDb, since 20·log10(p/100) = 20·log10(p) − 40; −40 dB maps
            // back to 1 percent.
            double percent = Math.Pow(10, (dB + 40) / 20);
            return percent;
        }
        
        /// <summary>
        /// Convert to burst power (equivalent to non-bursting modulation)
        /// </summary>
        public static double CyclePowerToBurstPowerdBm(double duty_cycle, double dBm)
        {
            // Both ends are excluded, so a duty cycle of exactly 1 is rejected too.
            if (duty_cycle <= 0.0 || 1.0 <= duty_cycle)
            {
                throw new ArgumentException("byteDutyCyclePowerToBurstPowerdBm() invalid duty_cycle");
            }

            double working_power_mW = Math.Pow(10, dBm / 10);
            double burst_power_mW   = working_power_mW / duty_cycle;
            // Example: 10 dBm at duty cycle 0.5 is 10 mW, giving 20 mW burst, about 13.01 dBm.
            double burst_power_dBm  = 10 * Math.Log10(burst_power_mW);
            return burst_power_dBm;
        }
    }
}
