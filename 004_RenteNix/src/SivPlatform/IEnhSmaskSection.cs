/*
 * A contract for a named mask section, whose Compare reports margin and violations through ref
 * parameters.
 */
namespace SivPlatform
{
    interface IEnhSmaskSection
    {
        System.Collections.Generic.List<double> Mask();
        string Name();
        void Compare(System.Collections.Generic.List<double> amplitudes, ref double margin, ref int num_violations, ref double pct_violations);
    }
}
