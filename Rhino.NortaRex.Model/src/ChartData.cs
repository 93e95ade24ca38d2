/*
 * Holds one chart point as a string key paired with a numeric value.
 */
namespace Rhino.NortaRex.Model
{
    public class ChartData
    {
        public string Key { get; set; }

        public double Value { get; set; }
    }
}
