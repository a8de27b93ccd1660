// Plain stand-in (stubs/SignalStudio) for the Agilent.SignalStudio waveform-generation API: the setup
// objects hold what is set; no waveform is synthesised. The API objects are settings documents
// (Common.cs), which give them New(), Generate(), SaveSettingsFile() and ExportWaveform().
using System;
using System.Text;

namespace Agilent.SignalStudio.N7617
{
    public enum ModelNumber { N7617, N7617B }

    public enum Mimo11axFunction { NormalWaveformSettings, Mimo11ax, Advanced, Multiple_User, MuMimo_2x2, MuMimo_3x3, MuMimo_4x4 }

    public enum Mimo11acFunction { Mimo11ac, Advanced, Multiple_User }

    public enum MimoFunction { Mimo11n }

    public enum MarkerRouting { B, Marker2 }

    public class Wlan11axAPI : WaveformDocument
    {
        public Wlan11axAPI(ModelNumber model = ModelNumber.N7617) : base(model)
        {
        }

        public Wlan11ax.Waveform11ax WaveformSetup { get; } = new Wlan11ax.Waveform11ax();
        public SignalGeneratorConfig Hardware { get; } = new SignalGeneratorConfig();

        protected override object[] Parts
        {
            get { return new object[] { "WaveformSetup", WaveformSetup, "Hardware", Hardware }; }
        }

        public void SetWlan11axFunction(Mimo11axFunction function)
        {
            Function = function;
        }
    }

    public class Wlan11acAPI : WaveformDocument
    {
        public Wlan11acAPI(ModelNumber model = ModelNumber.N7617) : base(model)
        {
        }

        public Wlan11ac.Waveform11ac WaveformSetup { get; } = new Wlan11ac.Waveform11ac();
        public SignalGeneratorConfig Hardware { get; } = new SignalGeneratorConfig();

        protected override object[] Parts
        {
            get { return new object[] { "WaveformSetup", WaveformSetup, "Hardware", Hardware }; }
        }

        public void SetWlan11acFunction(Mimo11acFunction function)
        {
            Function = function;
        }
    }

    public class MimoAPI : WaveformDocument
    {
        public MimoAPI(ModelNumber model) : base(model)
        {
        }

        public Waveform11n WaveformSetup { get; } = new Waveform11n();

        protected override object[] Parts
        {
            get { return new object[] { "WaveformSetup", WaveformSetup }; }
        }

        public void SetMimoFunction(MimoFunction function)
        {
            Function = function;
        }
    }

    public class LegacyAPI : WaveformDocument
    {
        public LegacyAPI(ModelNumber model) : base(model)
        {
        }

        public WaveformLegacy WaveformSetup { get; } = new WaveformLegacy();
        public SignalGeneratorConfig Hardware { get; } = new SignalGeneratorConfig();

        protected override object[] Parts
        {
            get { return new object[] { "WaveformSetup", WaveformSetup, "Hardware", Hardware }; }
        }
    }

    public class SignalGeneratorConfig
    {
        public SetupCollection<SigGenConfig> SGArray { get; } = new SetupCollection<SigGenConfig>(1);

        public bool OneSG
        {
            get { return SGArray.Count == 1; }
        }
    }

    public class SigGenConfig
    {
        public MarkerRouting MarkerRoutingPulse { get; set; }
        public MarkerRouting MarkerRoutingAlcHold { get; set; }
    }

    public class ComplexMatrix
    {
        public ComplexMatrix(Complex[,] data)
        {
            Data = data;
        }

        public Complex[,] Data { get; }

        /// <summary>The direct mapping: 1 on the diagonal of a chains x streams matrix.</summary>
        internal static ComplexMatrix Direct(int chains, int streams)
        {
            Complex[,] data = new Complex[chains, streams];
            for (int i = 0; i < Math.Min(chains, streams); i++)
                data[i, i] = new Complex(1, 0);
            return new ComplexMatrix(data);
        }

        /// <summary>Rows separated by ';', elements by ','.</summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            for (int row = 0; row < Data.GetLength(0); row++)
            {
                if (row > 0)
                    text.Append(';');
                for (int column = 0; column < Data.GetLength(1); column++)
                    text.Append(column > 0 ? "," : "").Append(Data[row, column]);
            }
            return text.ToString();
        }
    }
}
