/*
 * Names the two kinds of mouse event: a single click and a double click.
 */
namespace ElneTor.Entities
{
    public enum EnumMouseEventType
    {
        Click,
        DoubleClick
    }
}
