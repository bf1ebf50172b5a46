/*
 * Draws small country flags straight onto an Avalonia drawing context, choosing a painting routine
 * by a case-insensitive two-letter code. Render looks the code up in a static table of lambdas,
 * wraps the control's local bounds in a FlagPainter, and runs the lambda inside a rounded clip
 * before stroking a faint border. Each lambda calls painter primitives whose positions are
 * fractions of the flag's width and height, while radii, thicknesses and bar sizes are fractions
 * of the height alone. Colour strings become brushes once and stay in a static cache shared by
 * every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CYRINO.App.Controls;

/// <summary>
/// Small vector country flags with no image assets: each flag is drawn from
/// stripes, bands, discs, stars and crosses. They are readable approximations
/// rather than exact flags. Codes without an entry return <see cref="CanDraw"/>
/// false and callers fall back to the text chip.
/// </summary>
public class CountryFlag : Control
{
    /// <summary>
    /// The flag code to draw, looked up in Painters; registered in the static constructor as
    /// affecting render, so setting it redraws the control.
    /// </summary>
    public static readonly StyledProperty<string?>
        CodeProperty = AvaloniaProperty.Register<CountryFlag, string?>(nameof(Code));

    /// <summary>
    /// One-pixel border pen in white at alpha 51 of 255, about 20% opacity, drawn over the finished
    /// flag so its edge stays visible on dark or light backgrounds.
    /// </summary>
    private static readonly IPen Edge =
        new ImmutablePen(new ImmutableSolidColorBrush(Color.FromArgb(51, 255, 255, 255)), 1);

    /// <summary>
    /// Static brush cache keyed by the exact colour string with the default ordinal comparer, so
    /// "#fff" and "#FFF" get separate entries. It is filled lazily by FlagPainter.Brush and shared
    /// across all controls.
    /// </summary>
    private static readonly Dictionary<string, IBrush> Brushes = new();

    // Maple leaf outline as offsets from the centre, in units of the drawing radius.
    private static readonly (double X, double Y)[] MapleLeaf =
    [
        (0, -1), (0.2, -0.6), (0.45, -0.7), (0.35, -0.15), (0.85, -0.45),
        (0.75, -0.2), (1, -0.1), (0.6, 0.3), (0.7, 0.45), (0.1, 0.4),
        (0.1, 0.8), (-0.1, 0.8), (-0.1, 0.4), (-0.7, 0.45), (-0.6, 0.3),
        (-1, -0.1), (-0.75, -0.2), (-0.85, -0.45), (-0.35, -0.15), (-0.45, -0.7),
        (-0.2, -0.6)
    ];

    /// <summary>
    /// Code-to-painting table. Lookups ignore case, so "us" and "US" find the same entry, and
    /// CanDraw uses the same comparer. Each lambda paints back to front: later calls cover earlier
    /// ones.
    /// </summary>
    private static readonly Dictionary<string, Action<FlagPainter>> Painters = new(StringComparer.OrdinalIgnoreCase)
    {
        // United States — seven stripes stand in for thirteen, with the canton
        // over the top four.
        ["US"] = p =>
        {
            // Seven equal stripes, each 1/7 of the height.
            p.HStripes("#B22234", "#FFFFFF", "#B22234", "#FFFFFF", "#B22234", "#FFFFFF", "#B22234");
            // The canton is 4/7 tall, exactly the top four stripes, and 0.42 of the width.
            p.Rect(0, 0, 0.42, 4.0 / 7.0, "#3C3B6E");
        },
        ["EU"] = p =>
        {
            p.Fill("#003399");
            // Stars are spaced 2π/12 apart, 30 degrees each. Sin drives x and minus cos drives y,
            // so star 0 sits at the top and the ring runs clockwise on screen.
            const int stars = 12;
            for (var i = 0; i < stars; i++)
            {
                // On the default 18×12 badge, 0.20 of the width and 0.30 of the height are both
                // 3.6 px, which gives a circular ring; each star disc has radius 0.055 × 12 ≈ 0.66
                // px.
                var angle = i * Math.PI / (stars / 2.0);
                // The ring is narrower across than down so it comes out round on
                // the wider-than-tall badge.
                p.Disc(0.5 + Math.Sin(angle) * 0.20, 0.5 - Math.Cos(angle) * 0.30, 0.055, "#FFCC00");
            }
        },
        ["GB"] = p => p.UnionJack(0, 0, 1, 1),
        ["JP"] = p =>
        {
            p.Fill("#FFFFFF");
            // The radius is a fraction of the height, so on 12 px it is 3.6 px whatever the width.
            p.Disc(0.5, 0.5, 0.3, "#BC002D");
        },
        ["CN"] = p =>
        {
            p.Fill("#EE1C25");
            // One large star in the upper hoist quarter, followed by four small ones to its right.
            p.Star(1.0 / 6.0, 0.25, 0.15, "#FFFF00");
            p.Star(1.0 / 3.0, 0.10, 0.05, "#FFFF00");
            p.Star(0.40, 0.20, 0.05, "#FFFF00");
            p.Star(0.40, 0.35, 0.05, "#FFFF00");
            p.Star(1.0 / 3.0, 0.45, 0.05, "#FFFF00");
        },
        ["DE"] = p => p.HStripes("#000000", "#DD0000", "#FFCE00"),
        ["FR"] = p => p.VStripes("#0055A4", "#FFFFFF", "#EF4135"),
        ["IT"] = p => p.VStripes("#009246", "#FFFFFF", "#CE2B37"),
        ["ES"] = p => p.HBands((1, "#AA151B"), (2, "#F1BF00"), (1, "#AA151B")),
        ["CA"] = p =>
        {
            // Bands 1:2:1 give 0.25, 0.5 and 0.25 of the width; on 18 px the centre band is 9 px.
            p.VBands((1, "#D52B1E"), (2, "#FFFFFF"), (1, "#D52B1E"));
            // The leaf offsets span ±1, scaled by 0.36 of the height: 4.32 px on a 12 px badge, so
            // the leaf is about 8.6 px wide and fits the 9 px centre band.
            p.Polygon("#D52B1E", MapleLeaf, 0.5, 0.5, 0.36);
        },
        ["AU"] = p =>
        {
            // The field is painted first; UnionJack then covers the top-left quarter with its own
            // clip.
            p.Fill("#012169");
            // Union Jack in the upper hoist quarter, seven-pointed stars on the field.
            p.UnionJack(0, 0, 0.5, 0.5);
            // A seven-pointed star uses an inner ratio of 0.5 rather than the five-point ratio.
            p.Star(1.0 / 4.0, 0.75, 0.13, "#FFFFFF", 7);
            p.Star(0.75, 0.84, 0.07, "#FFFFFF", 7);
            p.Star(0.63, 0.45, 0.07, "#FFFFFF", 7);
            p.Star(0.75, 0.17, 0.07, "#FFFFFF", 7);
            p.Star(0.87, 0.38, 0.07, "#FFFFFF", 7);
        },
        ["NZ"] = p =>
        {
            p.Fill("#012169");
            // Same quarter-size Union Jack as AU, with smaller five-pointed stars.
            p.UnionJack(0, 0, 0.5, 0.5);
            p.Star(0.75, 0.82, 0.08, "#C8102E");
            p.Star(0.64, 0.45, 0.07, "#C8102E");
            p.Star(0.75, 0.20, 0.07, "#C8102E");
            p.Star(0.86, 0.40, 0.07, "#C8102E");
        },
        ["CH"] = p =>
        {
            p.Fill("#DA291C");
            // CenteredBar sizes both sides in height units, so the two bars are equal: 0.62 × 12 =
            // 7.44 px long and 2.28 px thick on the default badge, crossing at the centre.
            p.CenteredBar(0.5, 0.5, 0.62, 0.19, "#FFFFFF");
            p.CenteredBar(0.5, 0.5, 0.19, 0.62, "#FFFFFF");
        },
        // Nordic crosses: the upright arm sits toward the hoist.
        ["SE"] = p => p.NordicCross("#006AA7", "#FECC02", 5.0 / 16.0, 7.0 / 16.0, 0.4, 0.6),
        ["NO"] = p =>
        {
            // NordicCross fills the field and draws the outer cross. Cross then lays a narrower
            // bar pair inside it, 2/22 and 2/16 wide against the outer 4/22 and 4/16.
            p.NordicCross("#BA0C2F", "#FFFFFF", 6.0 / 22.0, 10.0 / 22.0, 6.0 / 16.0, 10.0 / 16.0);
            // Cross draws no field, so the outer cross shows round this one as a border.
            p.Cross("#00205B", 7.0 / 22.0, 9.0 / 22.0, 7.0 / 16.0, 9.0 / 16.0);
        },
        ["DK"] = p => p.NordicCross("#C8102E", "#FFFFFF", 12.0 / 37.0, 16.0 / 37.0, 12.0 / 28.0, 16.0 / 28.0),
        ["FI"] = p => p.NordicCross("#FFFFFF", "#002F6C", 5.0 / 18.0, 8.0 / 18.0, 4.0 / 11.0, 7.0 / 11.0),
        ["IS"] = p =>
        {
            // Blue field with a white cross and a narrower red cross laid
            // inside it.
            p.NordicCross("#02529C", "#FFFFFF", 0.28, 0.44, 7.0 / 18.0, 11.0 / 18.0);
            // These bounds sit inside the white cross's 0.28–0.44 and 7/18–11/18, leaving a white
            // edge round the red.
            p.Cross("#DC1E35", 0.32, 0.40, 4.0 / 9.0, 5.0 / 9.0);
        },
        // Tricolours, listed from the hoist or from the top.
        ["IE"] = p => p.VStripes("#169B62", "#FFFFFF", "#FF883E"),
        ["NL"] = p => p.HStripes("#AE1C28", "#FFFFFF", "#21468B"),
        ["BE"] = p => p.VStripes("#000000", "#FDDA24", "#EF3340"),
        ["AT"] = p => p.HStripes("#C8102E", "#FFFFFF", "#C8102E"),
        ["PT"] = p =>
        {
            // A 2:3 split puts the boundary at 0.4 of the width, where the disc below is centred.
            p.VBands((2, "#006600"), (3, "#FF0000"));
            p.Disc(0.40, 0.50, 0.20, "#FFCC00");
        },
        ["GR"] = p =>
        {
            p.HStripes("#0D5EAF", "#FFFFFF", "#0D5EAF", "#FFFFFF", "#0D5EAF", "#FFFFFF", "#0D5EAF", "#FFFFFF", "#0D5EAF");
            // Nine equal stripes make each one 1/9 of the height. This canton is 5/9 tall and
            // covers the top five stripes.
            p.Rect(0, 0, 0.37037037037037035, 0.5555555555555556, "#0D5EAF");
            // Starts at 2/9 with height 1/9, exactly the third stripe, so the canton's horizontal
            // bar lines up with it.
            p.Rect(0, 0.2222222222222222, 0.37037037037037035, 0.1111111111111111, "#FFFFFF");
            p.Rect(0.14814814814814814, 0, 0.07407407407407407, 0.5555555555555556, "#FFFFFF");
        },
        ["PL"] = p => p.HStripes("#FFFFFF", "#DC143C"),
        ["CZ"] = p =>
        {
            p.HStripes("#FFFFFF", "#D7141A");
            // A triangle from both hoist corners to the centre point, drawn over the two stripes.
            p.Polygon("#11457E", (0, 0), (0.5, 0.5), (0, 1));
        },
        ["HU"] = p => p.HStripes("#CD2A3E", "#FFFFFF", "#436F4D"),
        ["RU"] = p => p.HStripes("#FFFFFF", "#0039A6", "#D52B1E"),
        ["UA"] = p => p.HStripes("#0057B7", "#FFD700"),
        ["TR"] = p =>
        {
            p.Fill("#E30A17");
            // The crescent is a disc partly covered by a slightly smaller field-coloured disc
            // shifted 0.04 toward the fly.
            p.Disc(0.36, 0.50, 0.25, "#FFFFFF");
            p.Disc(0.40, 0.50, 0.20, "#E30A17");
            // Rotation -90 moves the first point from straight up to straight left, toward the
            // crescent.
            p.Star(0.56, 0.50, 0.12, "#FFFFFF", 5, -90);
        },
        ["IN"] = p =>
        {
            p.HStripes("#FF9933", "#FFFFFF", "#138808");
            // The pen straddles the radius: the stroke runs from 0.1025 to 0.1375 of the height
            // from the centre.
            p.Ring(0.5, 0.5, 0.12, 0.035, "#000080");
            p.Disc(0.5, 0.5, 0.03, "#000080");
        },
        ["KR"] = p =>
        {
            p.Fill("#FFFFFF");
            // The top half of the taeguk takes the first colour and the bottom half the second.
            p.HalfDiscs(0.5, 0.5, 0.25, "#CD2E3A", "#0047A0");
            // Four short thick strokes near the corners, each aimed toward the centre.
            p.Line(0.2, 0.18, 0.3, 0.32, 0.1, "#000000");
            p.Line(0.8, 0.82, 0.7, 0.68, 0.1, "#000000");
            p.Line(0.8, 0.18, 0.7, 0.32, 0.1, "#000000");
            p.Line(0.2, 0.82, 0.3, 0.68, 0.1, "#000000");
        },
        ["HK"] = p =>
        {
            p.Fill("#DE2910");
            p.Star(0.5, 0.5, 0.3, "#FFFFFF");
        },
        ["SG"] = p =>
        {
            p.HStripes("#EF3340", "#FFFFFF");
            p.Disc(0.2, 0.25, 0.17, "#FFFFFF");
            // Another crescent: a field-coloured disc offset 0.045 of the width toward the fly
            // hides most of the first disc.
            p.Disc(0.245, 0.25, 0.16, "#EF3340");
            p.Star(0.33, 0.25, 0.06, "#FFFFFF");
        },
        ["TW"] = p =>
        {
            p.Fill("#FE0000");
            p.Rect(0, 0, 0.5, 0.5, "#000095");
            // Twelve points use the 0.5 inner ratio.
            p.Star(0.25, 0.25, 0.17, "#FFFFFF", 12);
        },
        // Thailand: five horizontal bands, red-white-blue-white-red.
        ["TH"] = p =>
        {
            // The 1,1,2,1,1 weights total 6, so the middle band is 1/3 of the height and the
            // others 1/6 each.
            p.HBands(
                (1, "#A51931"), (1, "#F4F5F8"), (2, "#2D2A4A"), (1, "#F4F5F8"), (1, "#A51931"));
        },
        ["ID"] = p => p.HStripes("#CE1126", "#FFFFFF"),
        ["ZA"] = p =>
        {
            p.HStripes("#E03C31", "#001489");
            // The green chevron is narrower than the white one (0.24 against 0.4 of the height)
            // and drawn over it, leaving a white border 0.08 thick on each side.
            p.Chevron(0.4, 0.4, "#FFFFFF");
            p.Chevron(0.4, 0.24, "#007749");
            // Triangles stacked from the hoist: the second is smaller, so the first shows as an
            // edge round it.
            p.Polygon("#FFB81C", (0, 0.12), (0.34, 0.5), (0, 0.88));
            p.Polygon("#000000", (0, 0.22), (0.26, 0.5), (0, 0.78));
        },
        ["BR"] = p =>
        {
            p.Fill("#009C3B");
            // A rhombus inset 0.08 from the sides and 0.1 from the top and bottom.
            p.Polygon("#FFDF00", (0.08, 0.5), (0.5, 0.1), (0.92, 0.5), (0.5, 0.9));
            p.Disc(0.5, 0.5, 0.22, "#002776");
        },
        ["MX"] = p =>
        {
            p.VStripes("#006847", "#FFFFFF", "#CE1126");
            p.Disc(0.5, 0.5, 0.1, "#8C5A2B");
        },
        ["AR"] = p =>
        {
            p.HStripes("#74ACDF", "#FFFFFF", "#74ACDF");
            p.Disc(0.5, 0.5, 0.1, "#F6B40E");
        },
        ["CL"] = p =>
        {
            p.HStripes("#FFFFFF", "#D52B1E");
            p.Rect(0, 0, 1.0 / 3.0, 0.5, "#0039A6");
            p.Star(1.0 / 6.0, 0.25, 0.13, "#FFFFFF");
        },
        ["CO"] = p => p.HBands((2, "#FCD116"), (1, "#003893"), (1, "#CE1126")),
        ["IL"] = p =>
        {
            p.Fill("#FFFFFF");
            p.Rect(0, 0.1, 1, 0.15, "#0038B8");
            p.Rect(0, 0.75, 1, 0.15, "#0038B8");
            // Stroked, not filled: two outlined triangles of radius 0.2 of the height with pen
            // thickness 0.05.
            p.StarOfDavid(0.5, 0.5, 0.2, 0.05, "#0038B8");
        },
        ["SA"] = p =>
        {
            p.Fill("#006C35");
            p.Rect(0.25, 0.3, 0.5, 0.14, "#FFFFFF");
            p.Rect(0.28, 0.62, 0.44, 0.05, "#FFFFFF");
        },
        ["AE"] = p =>
        {
            p.HStripes("#00732F", "#FFFFFF", "#000000");
            // A hoist band a quarter of the width, drawn over all three stripes.
            p.Rect(0, 0, 0.25, 1, "#FF0000");
        }
    };

    /// <summary>
    /// Runs once per type: marking Code as affecting render invalidates the visual on change, and
    /// the default size becomes 18×12, the ratio the fractional layouts above are tuned for.
    /// </summary>
    static CountryFlag()
    {
        AffectsRender<CountryFlag>(CodeProperty);
        WidthProperty.OverrideDefaultValue<CountryFlag>(18);
        HeightProperty.OverrideDefaultValue<CountryFlag>(12);
    }

    public string? Code
    {
        get => GetValue(CodeProperty);
        set => SetValue(CodeProperty, value);
    }

    /// <summary>True when this code has a vector drawing, else the caller should
    /// keep its own text rendering.</summary>
    public static bool CanDraw(string? code) => code is not null && Painters.ContainsKey(code);

    public override void Render(DrawingContext context)
    {
        // A null or unknown code draws nothing at all, border included.
        if (Code is null ||
            !Painters.TryGetValue(Code, out var paint))
            return;

        // Local coordinates from the origin, since the drawing context is already in this
        // control's space.
        var bounds = new Rect(Bounds.Size);
        // A zero-sized control skips drawing, so no painter sees a degenerate rectangle.
        if (bounds.Width <= 0 || bounds.Height <= 0)
            return;

        var rounded = new RoundedRect(bounds, 1.5);
        // The flag is drawn inside a rounded clip so nothing shows past the border.
        using (context.PushClip(rounded))
            paint(new FlagPainter(context, bounds));
        // Drawn after the clip is popped. Deflating by half the 1 px pen width keeps the whole
        // stroke inside the bounds.
        context.DrawRectangle(null, Edge, rounded.Deflate(0.5, 0.5));
    }

    /// <summary>
    /// Short-lived helper created per Render call; it holds the context and bounds and converts
    /// fractional flag coordinates into pixels.
    /// </summary>
    private sealed class FlagPainter
    {
        private readonly DrawingContext _context;
        private readonly Rect _bounds;

        public FlagPainter(DrawingContext context, Rect bounds)
        {
            _context = context;
            _bounds = bounds;
        }

        /// <summary>
        /// Maps fractions to pixels: on an 18×12 badge, At(0.5, 0.25) is (9, 3).
        /// </summary>
        private Point At(double x, double y) =>
            new(_bounds.X + x * _bounds.Width, _bounds.Y + y * _bounds.Height);

        /// <summary>
        /// Scales by height only, so radii, thicknesses and centred bars keep their shape on a
        /// non-square badge.
        /// </summary>
        private double Size(double fraction) => fraction * _bounds.Height;

        // Brushes are cached per colour string.
        private static IBrush Brush(string color)
        {
            // The first use of a colour string parses it and stores the brush; later uses return
            // the stored instance.
            if (!Brushes.TryGetValue(color, out var brush))
                Brushes[color] = brush = new ImmutableSolidColorBrush(Color.Parse(color));
            return brush;
        }

        public void Fill(string color) => _context.DrawRectangle(Brush(color), null, _bounds);

        public void Rect(double x, double y, double width, double height, string color) =>
            _context.DrawRectangle(Brush(color), null, new Rect(At(x, y), At(x + width, y + height)));

        /// <summary>
        /// Every stripe gets weight 1, so n colours give n equal stripes through HBands.
        /// </summary>
        public void HStripes(params string[] colors) => HBands(colors.Select(x => (1.0, x)).ToArray());

        public void VStripes(params string[] colors) => VBands(colors.Select(x => (1.0, x)).ToArray());

        public void HBands(params (double Fraction, string Color)[] bands)
        {
            // Weights are normalised by their sum: (1,2,1) totals 4 and gives bands at 0–0.25,
            // 0.25–0.75 and 0.75–1.
            var total = bands.Sum(x => x.Fraction);
            var y = 0.0;
            foreach (var (fraction, color) in bands)
            {
                Rect(0, y, 1, fraction / total, color);
                // The running offset places each band right below the previous one, so the bands
                // tile the full height.
                y += fraction / total;
            }
        }

        public void VBands(params (double Fraction, string Color)[] bands)
        {
            var total = bands.Sum(x => x.Fraction);
            var x = 0.0;
            foreach (var (fraction, color) in bands)
            {
                Rect(x, 0, fraction / total, 1, color);
                // Same normalisation as HBands, along the width.
                x += fraction / total;
            }
        }

        /// <summary>A band centred on a point, for the Swiss cross.</summary>
        public void CenteredBar(double x, double y, double width, double height, string color)
        {
            // Width and height are both in height units, around a centre given in normal
            // fractions.
            var centre = At(x, y);
            _context.DrawRectangle(Brush(color), null, new Rect(
                centre.X - Size(width) / 2, centre.Y - Size(height) / 2,
                Size(width), Size(height)));
        }

        public void Cross(string color, double x0, double x1, double y0, double y1)
        {
            // The vertical bar spans x0 to x1 at full height and the horizontal bar spans y0 to y1
            // at full width; the overlap is painted twice in one colour.
            Rect(x0, 0, x1 - x0, 1, color);
            Rect(0, y0, 1, y1 - y0, color);
        }

        /// <summary>A Nordic cross: background field with a cross of <paramref name="color"/>.</summary>
        public void NordicCross(string background, string color, double x0, double x1, double y0, double y1)
        {
            // Fills first so the cross lands on the field.
            Fill(background);
            Cross(color, x0, x1, y0, y1);
        }

        public void Disc(double x, double y, double radius, string color)
        {
            var centre = At(x, y);
            // Equal radii from Size make a true circle whatever the aspect ratio.
            _context.DrawEllipse(Brush(color), null, centre, Size(radius), Size(radius));
        }

        public void Ring(double x, double y, double radius, double thickness, string color)
        {
            var centre = At(x, y);
            // Stroke only, no fill, so whatever is inside the ring stays visible.
            _context.DrawEllipse(null, new Pen(Brush(color), Size(thickness)), centre, Size(radius), Size(radius));
        }

        /// <summary>South Korea's taeguk: two discs clipped to opposite halves.</summary>
        public void HalfDiscs(double x, double y, double radius, string top, string bottom)
        {
            // Each half-rectangle clip cuts a full disc to its half, giving two semicircles
            // without building arc geometry.
            var centre = At(x, y);
            var r = Size(radius);
            using (_context.PushClip(new Rect(centre.X - r, centre.Y - r, 2 * r, r)))
                _context.DrawEllipse(Brush(top), null, centre, r, r);
            using (_context.PushClip(new Rect(centre.X - r, centre.Y, 2 * r, r)))
                _context.DrawEllipse(Brush(bottom), null, centre, r, r);
        }

        public void Line(double x0, double y0, double x1, double y1, double thickness, string color) =>
            _context.DrawLine(new Pen(Brush(color), Size(thickness)), At(x0, y0), At(x1, y1));

        /// <summary>
        /// Points start straight up (angle -90 degrees plus rotation) and alternate outer and inner
        /// radii every 180/points degrees, so a five-pointed star has ten vertices 36 degrees
        /// apart.
        /// </summary>
        public void Star(double x, double y, double radius, string color, int points = 5, double rotation = 0)
        {
            var centre = At(x, y);
            var outer = Size(radius);
            // Five-pointed stars use the classic 0.382 inner ratio; stars with
            // any other number of points use 0.5.
            var inner = outer * (points == 5 ? 0.382 : 0.5);
            var geometry = new StreamGeometry();
            using (var g = geometry.Open())
            {
                for (var i = 0; i < points * 2; i++)
                {
                    var angle = (rotation - 90 + i * 180.0 / points) * Math.PI / 180.0;
                    var r = i % 2 == 0 ? outer : inner;
                    var pt = new Point(centre.X + Math.Cos(angle) * r, centre.Y + Math.Sin(angle) * r);
                    // The first vertex opens a filled figure and the rest join it; EndFigure(true)
                    // closes back to the start.
                    if (i == 0) g.BeginFigure(pt, true);
                    else g.LineTo(pt, true);
                }
                g.EndFigure(true);
            }
            _context.DrawGeometry(Brush(color), null, geometry);
        }

        /// <summary>Hexagram as two rotated triangle outlines, stroked rather
        /// than filled.</summary>
        public void StarOfDavid(double x, double y, double radius, double thickness, string color)
        {
            var centre = At(x, y);
            var r = Size(radius);
            var pen = new Pen(Brush(color), Size(thickness));
            // -90 gives an upward-pointing triangle and 90 a downward one; together they form the
            // hexagram.
            foreach (var rotation in new[] { -90.0, 90.0 })
            {
                var geometry = new StreamGeometry();
                using (var g = geometry.Open())
                {
                    for (var i = 0; i < 3; i++)
                    {
                        // Vertices 120 degrees apart on a circle of radius r.
                        var angle = (rotation + i * 120) * Math.PI / 180.0;
                        var pt = new Point(centre.X + Math.Cos(angle) * r, centre.Y + Math.Sin(angle) * r);
                        // Opened unfilled, so only the pen outline is drawn.
                        if (i == 0) g.BeginFigure(pt, false);
                        else g.LineTo(pt, true);
                    }
                    g.EndFigure(true);
                }
                _context.DrawGeometry(null, pen, geometry);
            }
        }

        /// <summary>
        /// Absolute fractional points, mapped with At, so the shape stretches with the badge's
        /// aspect ratio.
        /// </summary>
        public void Polygon(string color, params (double X, double Y)[] points) =>
            DrawPolygon(color, points.Select(p => At(p.X, p.Y)));

        // Points are offsets from a centre, scaled by `radius`.
        public void Polygon(string color,
            IEnumerable<(double X, double Y)> shape, double x, double y, double radius)
        {
            var center = At(x, y);
            var r = Size(radius);
            // Both axes scale by the height-based radius, so the outline keeps its own proportions
            // rather than stretching.
            DrawPolygon(color, shape.Select(p => new Point(center.X + p.X * r, center.Y + p.Y * r)));
        }

        /// <summary>A sideways Y: two arms from beyond the hoist corners meet at
        /// <paramref name="x"/>, and one arm runs on past the fly, all stroked in one colour.</summary>
        public void Chevron(double x, double thickness, string color)
        {
            // The stroke width is a fraction of the height, like the other thicknesses.
            var pen = new Pen(Brush(color), Size(thickness));
            var center = At(x, 0.5);
            var geometry = new StreamGeometry();
            using (var g = geometry.Open())
            {
                // The arm ends lie left of the hoist and above and below the flag; Render's
                // rounded clip trims everything past the edges.
                g.BeginFigure(At(-x * 0.5, -0.25), false);
                g.LineTo(center, true);
                g.LineTo(At(-x * 0.5, 1.25), true);
                g.EndFigure(false);
                g.BeginFigure(center, false);
                // The stem runs from the meeting point to 1.1 of the width so its end cap is
                // clipped off past the fly.
                g.LineTo(At(1.1, 0.5), true);
                g.EndFigure(false);
            }
            _context.DrawGeometry(null, pen, geometry);
        }

        public void UnionJack(double x, double y, double width, double height)
        {
            // The target rectangle inside the flag, for example the top-left quarter for AU and
            // NZ.
            var bounds = new Rect(At(x, y), At(x + width, y + height));
            var size = bounds.Height;
            // The clip lasts until the method returns, so the diagonals drawn corner to corner are
            // cut at this rectangle's edges.
            using var clip = _context.PushClip(bounds);
            _context.DrawRectangle(Brush("#012169"), null, bounds);
            // Both pen widths and all cross sizes come from the sub-rectangle's height: on a 9×6
            // quarter the white diagonal is 1.2 px and the red 0.42 px.
            var saltire = new Pen(Brush("#FFFFFF"), size * 0.2);
            var red = new Pen(Brush("#C8102E"), size * 0.07);
            // White is drawn first and red over it, so the white shows as a border along each red
            // diagonal.
            foreach (var pen in new[] { saltire, red })
            {
                _context.DrawLine(pen, bounds.TopLeft, bounds.BottomRight);
                _context.DrawLine(pen, bounds.BottomLeft, bounds.TopRight);
            }
            var c = bounds.Center;
            // Upright cross bars come last and cover the diagonals: white 1/3 of the height wide,
            // red 1/5, both centred. On a 6 px quarter that is 2 px and 1.2 px.
            _context.DrawRectangle(Brush("#FFFFFF"), null,
                new Rect(bounds.X, c.Y - size / 6, bounds.Width, size / 3));
            _context.DrawRectangle(Brush("#FFFFFF"), null,
                new Rect(c.X - size / 6, bounds.Y, size / 3, size));
            _context.DrawRectangle(Brush("#C8102E"), null,
                new Rect(bounds.X, c.Y - size / 10, bounds.Width, size / 5));
            _context.DrawRectangle(Brush("#C8102E"), null,
                new Rect(c.X - size / 10, bounds.Y, size / 5, size));
        }

        private void DrawPolygon(string color, IEnumerable<Point> points)
        {
            var geometry = new StreamGeometry();
            using (var g = geometry.Open())
            {
                var first = true;
                foreach (var pt in points)
                {
                    // The first point opens a filled figure and every later point adds an edge;
                    // EndFigure(true) closes the outline back to the start.
                    if (first) g.BeginFigure(pt, true);
                    else g.LineTo(pt, true);
                    first = false;
                }
                g.EndFigure(true);
            }
            _context.DrawGeometry(Brush(color), null, geometry);
        }
    }
}
