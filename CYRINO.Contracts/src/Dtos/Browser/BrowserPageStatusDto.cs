using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Browser;

// Read-only poll of the shared Site web view: where it is, whether it is installed and its
// focus (the strongest tier true among its pages), and the element-picking ones among it.
public class BrowserPageStatusDto
{
    /// <summary>
    /// Null when the web view has no page loaded.
    /// </summary>
    public string? Href { get; set; }
    public bool Installed { get; set; }
    public string? Selector { get; set; }
    /// <summary>
    /// The strongest focus tier that holds true across the view's pages.
    /// </summary>
    public BrowserFocusState State { get; set; }
    public bool Picking { get; set; }
    /// <summary>
    /// The element picked most recently, read together with Picking.
    /// </summary>
    public string? Picked { get; set; }
}
