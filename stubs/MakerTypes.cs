// Stand-in for the maker's data types, which no registry serves here: the map's legend, layer and
// graphics types, a colour, and the double precision geometry that the map's layers take.

namespace Solribex.Mapa.Mensagens.Mapas.Dados
{
    using Solribex.Mathematics.Model.Drawing;

    public enum LayerType
    {
        VECTOR,
        COLOR
    }

    public enum GraphicsType
    {
        Basico,
        Blindado,
        Pulverizador
    }

    /// <summary>
    /// The colour of the sensor values from StartRange to EndRange, both included.
    /// </summary>
    public class ColorRange(Color color, double startRange, double endRange)
    {
        public Color Color { get; } = color;
        public double StartRange { get; } = startRange;
        public double EndRange { get; } = endRange;
    }

    public class LegendWithPaint(IEnumerable<ColorRange> ranges)
    {
        private readonly List<ColorRange> ranges = new(ranges);

        public IEnumerable<ColorRange> GetRanges() => ranges;
    }
}

namespace Solribex.Mathematics.Model.Drawing
{
    /// <summary>
    /// Channels from 0 to 255.
    /// </summary>
    public record struct Color(byte Red, byte Green, byte Blue, byte Alpha);
}

namespace Solribex.Mathematics.Model.Geometry.DoublePrecision
{
    public record struct Point2D(double X, double Y);

    public class PolyLine2D(IEnumerable<Point2D> points)
    {
        public List<Point2D> Points { get; } = new(points);
    }

    public class Polygon2D(PolyLine2D polyLine2D)
    {
        public PolyLine2D PolyLine2D { get; } = polyLine2D;
    }
}
