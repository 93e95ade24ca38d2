/*
 * Carries a workout record, a ranking and two raw payloads, one text and one bytes, together.
 */
namespace Rhino.NortaRex.Model
{
    public class PvpData
    {
        public WorkoutRecord WorkoutRecord { get; set; }

        public WorkoutRecordRanking WorkoutRecordRanking { get; set; }

        //String类型
        public string Data { get; set; }

        //byte[]类型
        public byte[] ImgData { get; set; }

    }
}
