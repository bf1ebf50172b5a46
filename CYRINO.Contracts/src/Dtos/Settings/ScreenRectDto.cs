/*
 * A screen rectangle whose Right and Bottom are computed; for example, X 100 and Width 800 give
 * Right 900.
 */
namespace CYRINO.Contracts.Dtos.Settings;

public class ScreenRectDto
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Right => X + Width;
    public double Bottom => Y + Height;
}
