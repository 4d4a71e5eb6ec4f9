// Stand-in for the QRCoder.Xaml package (not served here): only the members CalriTia uses.
using System.Windows;
using System.Windows.Media;

namespace QRCoder.Xaml;

/// <summary>Draws a QR code's module matrix as a vector image.</summary>
public class XamlQRCode
{
    private readonly QRCodeData _data;

    public XamlQRCode(QRCodeData data)
    {
        _data = data;
    }

    /// <summary>
    /// Returns an image of the dark modules as black squares of <paramref name="pixelsPerModule"/>
    /// on a white background covering the whole matrix (quiet zone included as QRCoder gives it).
    /// </summary>
    public DrawingImage GetGraphic(int pixelsPerModule)
    {
        var matrix = _data.ModuleMatrix;
        int size = matrix.Count;
        double side = size * pixelsPerModule;

        var dark = new GeometryGroup { FillRule = FillRule.Nonzero };
        for (int y = 0; y < size; y++)
        {
            var row = matrix[y];
            for (int x = 0; x < row.Length; x++)
            {
                if (row[x])
                    dark.Children.Add(new RectangleGeometry(
                        new Rect(x * pixelsPerModule, y * pixelsPerModule, pixelsPerModule, pixelsPerModule)));
            }
        }

        var drawing = new DrawingGroup();
        drawing.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, side, side))));
        drawing.Children.Add(new GeometryDrawing(Brushes.Black, null, dark));

        var image = new DrawingImage(drawing);
        image.Freeze();
        return image;
    }
}
