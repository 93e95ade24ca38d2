/*
 * Same shape as CourseData, but FtpPercent is a float, so fractional percentages survive.
 */
namespace Rhino.NortaRex.Model
{
    public class CourseDataVerbose
    {
        public int Seconds { get; set; }

        public float FtpPercent { get; set; }
    }
}
