/*
 * Describes one named course interval from Start to End, with a starting target power percent, a
 * target cadence, hint text and two boolean flags.
 */
namespace Rhino.NortaRex.Model
{
    public class CourseIntervalData
    {
        public int Start { get; set; }

        public int End { get; set; }

        public string Name { get; set; }

        public bool IsFake { get; set; }

        public bool TestInterval { get; set; }

        public double StartTargetPowerPercent { get; set; }

        public int TargetCad { get; set; }

        public string Hint { get; set; }
    }
}
