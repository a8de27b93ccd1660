// Plain stand-in (stubs/SignalStudio) for the Agilent.SignalStudio waveform-generation API: the setup
// objects hold what is set; no waveform is synthesised. Shared parts: Complex, the setup lists and
// the settings document behind the API objects.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Agilent.SignalStudio
{
    public struct Complex
    {
        public Complex(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        public double Real { get; }
        public double Imaginary { get; }

        public override string ToString()
        {
            return Real.ToString("R", CultureInfo.InvariantCulture) + (Imaginary < 0 ? "-" : "+")
                + Math.Abs(Imaginary).ToString("R", CultureInfo.InvariantCulture) + "j";
        }
    }

    /// <summary>A list of setup objects; reading an index past the end adds default setups up to it.</summary>
    public class SetupCollection<T> : Collection<T> where T : new()
    {
        public SetupCollection(int count)
        {
            for (int i = 0; i < count; i++)
                Add(new T());
        }

        public new T this[int index]
        {
            get
            {
                while (Count <= index)
                    Add(new T());
                return base[index];
            }
        }
    }

    /// <summary>
    /// The settings document behind each API object: its model, function and setup parts. Generate()
    /// keeps a copy of the settings text, ExportWaveform() writes that copy, SaveSettingsFile() the
    /// current one, as "Name=Value" lines.
    /// </summary>
    public abstract class WaveformDocument
    {
        private readonly N7617.ModelNumber model;
        private string generated;

        protected WaveformDocument(N7617.ModelNumber model)
        {
            this.model = model;
        }

        /// <summary>Pairs of part name and setup object.</summary>
        protected abstract object[] Parts { get; }

        protected object Function { get; set; }

        public void New()
        {
            for (int i = 1; i < Parts.Length; i += 2)
                Reset(Parts[i]);
            generated = null;
        }

        public void Generate()
        {
            generated = Text();
        }

        public void SaveSettingsFile(string path)
        {
            Save(path, Text());
        }

        /// <summary>Writes one file per path: the settings the waveform was generated from and its output number.</summary>
        public void ExportWaveform(string[] paths)
        {
            if (generated == null)
                throw new InvalidOperationException("No waveform has been generated: call Generate() before ExportWaveform().");
            for (int i = 0; i < paths.Length; i++)
                Save(paths[i], generated + "Output=" + (i + 1) + "/" + paths.Length + Environment.NewLine);
        }

        private string Text()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Model=" + model);
            if (Function != null)
                text.AppendLine("Function=" + Function);
            for (int i = 0; i < Parts.Length; i += 2)
                Describe((string)Parts[i] + ".", Parts[i + 1], text);
            return text.ToString();
        }

        private static void Save(string path, string text)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// Gives every setting of the setup the value of a new setup of its type. Child setups and
        /// lists (read-only properties) keep their identity, so references taken before a reset
        /// still reach the live setup; lists go back to their initial length.
        /// </summary>
        private static void Reset(object setup)
        {
            object fresh = Activator.CreateInstance(setup.GetType());
            foreach (FieldInfo field in setup.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = field.GetValue(setup);
                if (field.IsInitOnly && value is IList list)
                {
                    IList freshList = (IList)field.GetValue(fresh);
                    while (list.Count > freshList.Count)
                        list.RemoveAt(list.Count - 1);
                    for (int i = 0; i < list.Count; i++)
                        Reset(list[i]);
                    for (int i = list.Count; i < freshList.Count; i++)
                        list.Add(freshList[i]);
                }
                else if (field.IsInitOnly && value != null && !(value is ValueType))
                    Reset(value);
                else
                    field.SetValue(setup, field.GetValue(fresh));
            }
        }

        private static void Describe(string prefix, object setup, StringBuilder text)
        {
            foreach (PropertyInfo property in setup.GetType().GetProperties())
            {
                if (property.GetIndexParameters().Length > 0)
                    continue;
                object value = property.GetValue(setup, null);
                string name = prefix + property.Name;
                if (value == null || value is string || value is ValueType || value is N7617.DataRate || value is N7617.ComplexMatrix)
                    text.AppendLine(name + "=" + Convert.ToString(value, CultureInfo.InvariantCulture));
                else if (value is IList list)
                    for (int i = 0; i < list.Count; i++)
                        Describe(name + "[" + i + "].", list[i], text);
                else
                    Describe(name + ".", value, text);
            }
        }
    }
}
