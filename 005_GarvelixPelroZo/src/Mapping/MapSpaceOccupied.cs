using System;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    // Represents spaced occupied by a label in normal coordinates - plus used sets of them to find a label free space
    /// <summary>
    /// Class that represents a screen space occupied by some, thing such as polyline, labels etc.
    /// So we can tell if they overlap
    /// </summary>
    class MapSpaceOccupied
    {
        public Rectangle Rectangle;
        public Point[] Polygon;

        public MapSpaceOccupied(Point[] polygon, Rectangle rectangle)
        {
            this.Polygon = polygon;
            this.Rectangle = rectangle;
        }

        public MapSpaceOccupied(Rectangle rectangle)
        {
            this.Rectangle = rectangle;
            this.Polygon = null;
        }

        /// <summary>
        /// Rectangle.Round may overflow for huge or non-finite values; the rethrow puts the
        /// rectangle's values in the message.
        /// </summary>
        public MapSpaceOccupied(RectangleF rectangle)
        {
            try
            {
                // Round converts to closest int
                this.Rectangle = Rectangle.Round(rectangle);
            }catch(OverflowException ex)
            {
                // Try and determine what it was
                throw new Exception(rectangle.ToString(), ex);
            }
            this.Polygon = null;
        }
    } // MapSpaceOccupied
}
