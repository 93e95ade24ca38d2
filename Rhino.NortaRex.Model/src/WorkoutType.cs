/*
 * A workout type as an integer id with a name.
 */
namespace Rhino.NortaRex.Model
{
    public class WorkoutType
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
