// Plain stand-in (stubs/SignalStudio) for the Agilent.SignalStudio waveform-generation API: the setup
// objects hold what is set; no waveform is synthesised. The API objects pass New(), Generate(),
// SaveSettingsFile() and ExportWaveform() to their settings document (Common.cs).
using System;
using System.Text;

namespace Agilent.SignalStudio.N7617
{
    public enum ModelNumber { N7617, N7617B }

    public enum Mimo11axFunction { NormalWaveformSettings, Mimo11ax, Advanced, Multiple_User, MuMimo_2x2, MuMimo_3x3, MuMimo_4x4 }

    public enum Mimo11acFunction { Mimo11ac, Advanced, Multiple_User }

    public enum MimoFunction { Mimo11n }

    public enum MarkerRouting { B, Marker2 }

    public class Wlan11axAPI
    {
        private readonly WaveformDocument document;

        public Wlan11axAPI(ModelNumber model = ModelNumber.N7617)
        {
            document = new WaveformDocument(model, "WaveformSetup", WaveformSetup, "Hardware", Hardware);
        }

        public Wlan11ax.Waveform11ax WaveformSetup { get; } = new Wlan11ax.Waveform11ax();
        public SignalGeneratorConfig Hardware { get; } = new SignalGeneratorConfig();

        public void SetWlan11axFunction(Mimo11axFunction function)
        {
            document.Function = function;
        }

        public void New()
        {
            document.New();
        }

        public void Generate()
        {
            document.Generate();
        }

        public void SaveSettingsFile(string path)
        {
            document.SaveSettingsFile(path);
        }

        public void ExportWaveform(string[] paths)
        {
            document.ExportWaveform(paths);
        }
    }

    public class Wlan11acAPI
    {
        private readonly WaveformDocument document;

        public Wlan11acAPI(ModelNumber model = ModelNumber.N7617)
        {
            document = new WaveformDocument(model, "WaveformSetup", WaveformSetup, "Hardware", Hardware);
        }

        public Wlan11ac.Waveform11ac WaveformSetup { get; } = new Wlan11ac.Waveform11ac();
        public SignalGeneratorConfig Hardware { get; } = new SignalGeneratorConfig();

        public void SetWlan11acFunction(Mimo11acFunction function)
        {
            document.Function = function;
        }

        public void New()
        {
            document.New();
        }

        public void Generate()
        {
            document.Generate();
        }

        public void SaveSettingsFile(string path)
        {
            document.SaveSettingsFile(path);
        }

        public void ExportWaveform(string[] paths)
        {
            document.ExportWaveform(paths);
        }
    }

    public class MimoAPI
    {
        private readonly WaveformDocument document;

        public MimoAPI(ModelNumber model)
        {
            document = new WaveformDocument(model, "WaveformSetup", WaveformSetup);
        }

        public Waveform11n WaveformSetup { get; } = new Waveform11n();

        public void SetMimoFunction(MimoFunction function)
        {
            document.Function = function;
        }

        public void Generate()
        {
            document.Generate();
        }

        public void SaveSettingsFile(string path)
        {
            document.SaveSettingsFile(path);
        }

        public void ExportWaveform(string[] paths)
        {
            document.ExportWaveform(paths);
        }
    }

    public class LegacyAPI
    {
        private readonly WaveformDocument document;

        public LegacyAPI(ModelNumber model)
        {
            document = new WaveformDocument(model, "WaveformSetup", WaveformSetup, "Hardware", Hardware);
        }

        public WaveformLegacy WaveformSetup { get; } = new WaveformLegacy();
        public SignalGeneratorConfig Hardware { get; } = new SignalGeneratorConfig();

        public void New()
        {
            document.New();
        }

        public void Generate()
        {
            document.Generate();
        }

        public void SaveSettingsFile(string path)
        {
            document.SaveSettingsFile(path);
        }

        public void ExportWaveform(string[] paths)
        {
            document.ExportWaveform(paths);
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
