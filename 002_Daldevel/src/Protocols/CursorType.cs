/*
 * Cursor shapes: a block, an underline or a vertical line.
 */
namespace Daldevel.Protocols
{
	public enum CursorType
	{
		Block,
		Underline,
		VerticalLine
	}
}
