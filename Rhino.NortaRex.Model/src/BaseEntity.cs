/*
 * Empty abstract base shared by the entity classes; it adds no members of its own.
 */
namespace Rhino.NortaRex.Model
{
	public abstract class BaseEntity
	{
	}
}
