/*
 * Describes one display as an immutable record of its id, origin, size, scale and primary flag,
 * with a text name built from its geometry.
 */
namespace Daldevel.Launcher.Sessions
{
    public class SessionDisplay
    {
        public uint DisplayId { get; }

        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }

        public string Name { get; }
        public bool IsPrimary { get; }
        public float Scale { get; }

        public SessionDisplay(uint displayId, int x, int y, int width, int height, float scale = 1.0f, bool primary = true)
        {
            this.DisplayId = displayId;
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
            this.Scale = scale;
            this.IsPrimary = primary;
            // For x 1920, y 0 and a size of 1280 by 1024 the name is "+1920+0 1280x1024"; a
            // negative x of -1280 gives "+-1280".
            this.Name = $"+{x}+{y} {width}x{height}";
        }
    }
}
