/*
 * Common base type for widget views, adding nothing to View.
 */
namespace Rhino.NortaRex.Views.Widgets
{
    public class Widget : View
    {
    }
}
