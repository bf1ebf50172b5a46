namespace CYRINO.Contracts.Dtos.E2e;

// What the automation endpoint reports about one control; positions and sizes are screen pixels.
public class E2eControlDto
{
    public bool Found { get; set; }
    public bool Visible { get; set; }
    public bool Enabled { get; set; }
    public bool? IsChecked { get; set; }
    public int Count { get; set; }
    public string? Text { get; set; }
    public string? Type { get; set; }
    public string? Window { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int? WindowX { get; set; }
    public int? WindowY { get; set; }
}
