/*
 * One course point: a time in seconds and an integer FTP percentage.
 */
namespace Rhino.NortaRex.Model
{
    public class CourseData
    {
        public int Seconds { get; set; }

        public int FtpPercent { get; set; }
    }
}
