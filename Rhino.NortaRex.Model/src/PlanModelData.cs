/*
 * A Plan with its category name attached; it inherits every Plan column and attribute.
 */
namespace Rhino.NortaRex.Model
{
    public class PlanModelData : Plan
    {
        public string CategoryName { get; set; }
    }
}
