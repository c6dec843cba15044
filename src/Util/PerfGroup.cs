/*
 * Groups named integer sample series, each with its own unit and unit label, under one group name
 * and one shared set of sample times. Lines are kept in an untyped list and read back through an
 * indexer or as the whole list.
 */
namespace VpxClientCommon.Util
{
    using System.Collections;
    using Vmomi;
    using VmomiSupport;

    public class PerfGroup
    {
        public struct Line {
            public string Name;
            public PerformanceManager.IntSeries Series;
            public string Unit;
            public string UnitLabel;
        }

        private string mGroup = null;
        private ArrayList mLines;
        private PerformanceManager.SampleInfoArray mTimes;

        /// <summary>
        /// Stores the group name and makes an empty line list; the unit arguments are not stored,
        /// and Times stays null.
        /// </summary>
        public PerfGroup(string group, string unit, string unitLabel)
        {
            mGroup = group;
            mLines = new ArrayList();
        }

        /// <summary>
        /// Builds a group holding one line and the sample times; only this constructor sets Times.
        /// </summary>
        public PerfGroup(string group, string unit, string unitLabel, string name,
            PerformanceManager.IntSeries series, PerformanceManager.SampleInfoArray time)
        {
            PerfGroup.Line line = new PerfGroup.Line();
            line.Name = name;
            line.Series = series;
            line.Unit = unit;
            line.UnitLabel = unitLabel;

            mTimes = time;
            mGroup = group;
            mLines = new ArrayList();
            mLines.Add(line);
        }

        /// <summary>
        /// Appends a line without checking its series against Times or other lines; duplicate names
        /// are kept.
        /// </summary>
        public void Add(PerformanceManager.IntSeries e, string name, string unit, string unitLabel)
        {
            PerfGroup.Line line = new PerfGroup.Line();
            line.Name = name;
            line.Series = e;
            line.Unit = unit;
            line.UnitLabel = unitLabel;
            
            mLines.Add(line);
        }

        public PerfGroup.Line this[int index]
        {
            get
            {
                // Lines are structs, so this returns a copy; changing its fields does not change
                // the stored line. An index out of range makes ArrayList throw.
                return (Line)mLines[index];
            }
        }

        public PerformanceManager.SampleInfoArray Times
        {
            get
            {
                return mTimes;
            }
        }

        /// <summary>
        /// Returns the internal list itself, so callers that add or remove items change this group.
        /// </summary>
        public ArrayList GetAllLines()
        {
            return mLines;
        }

        public string GroupName
        {
            get
            {
                return mGroup;
            }
            set
            {
                mGroup = value;
            }
        }
    }
}
