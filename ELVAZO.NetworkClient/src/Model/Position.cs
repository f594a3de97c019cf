/*
 * Holds a screen's left and top offsets and its width and height as integers, set by the
 * constructor and changeable later through the public setters.
 */
namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Lage und Grösse eines Bildschirms.
    /// </summary>
    public class Position
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public Position(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }
    }
}
