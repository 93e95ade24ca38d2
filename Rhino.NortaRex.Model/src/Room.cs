namespace Rhino.NortaRex.Model
{
    /// <summary>
    /// A power room the coach owns, as the server lists it.
    /// </summary>
    public class Room : BaseEntity
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
