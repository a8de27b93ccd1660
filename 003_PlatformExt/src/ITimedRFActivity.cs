/*
 * Models a timed RF activity with settable timing and power values, property-change notification,
 * and nested sub-activities of the same type.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Platform.Ext
{
    public interface ITimedRFActivity : INotifyPropertyChanged
    {
        int Number { get; set; }
        double AbsoluteOffset { get; set; }
        double DelayBefore { get; set; }
        double DelayAfter { get; set; }
        double Duration { get; set; }
        double Power { get; set; }
        /// <summary>
        /// Exposes only a getter, so callers can enumerate children but not replace the collection.
        /// </summary>
        IEnumerable<ITimedRFActivity> SubActivities { get; }
    }
}
