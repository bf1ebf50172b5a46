namespace CYRINO.Contracts.Helpers;

public static class TutorialLayoutHelpers
{
    /// <summary>
    /// The gap kept between the balloon and the target it
    /// describes, and between the balloon and the window's
    /// edges — so the balloon never sits flush against the
    /// control it is explaining or against the chrome.
    /// </summary>
    public const double Gap = 12;

    /// <summary>
    /// Place a balloon of the given size so it floats beside
    /// its target control without covering it: below the
    /// target when there's room, above if not, and beside it
    /// (right then left) as a third choice, confined to the
    /// visible area. With no target it centres itself. Pure
    /// arithmetic over DIP sizes, so it is testable without a
    /// visual tree.
    /// </summary>
    public static (double Left, double Top) PlaceCallout(
        double? targetX,
        double targetY,
        double targetWidth,
        double targetHeight,
        double width,
        double height,
        double areaWidth,
        double areaHeight)
    {
        // Flooring at Gap keeps min no greater than max for Math.Clamp, which throws otherwise,
        // when the balloon is wider than the area. Example: area 800×600 and balloon 300×200 give
        // maxLeft 488, maxTop 388, centred at (250, 200).
        var maxLeft = Math.Max(Gap, areaWidth - width - Gap);
        var maxTop = Math.Max(Gap, areaHeight - height - Gap);
        var centred = (Left: Math.Clamp((areaWidth - width) / 2, Gap, maxLeft),
                       Top: Math.Clamp((areaHeight - height) / 2, Gap, maxTop));

        if (targetX is not { } x)
            return centred;

        // Aligned with the target's left edge, kept on-screen.
        var left = Math.Clamp(x, Gap, maxLeft);
        // Even for a target above the area's top, the balloon never goes above Gap.
        var belowY = Math.Max(targetY + targetHeight + Gap, Gap);

        // Below wins only when a full Gap also fits under the balloon.
        if (belowY + height + Gap <= areaHeight)
            return (left, belowY);

        var aboveY = targetY - Gap - height;

        if (aboveY >= Gap)
            return (left, aboveY);

        // No room above or below: sit beside the target,
        // vertically aligned with it.
        var sideY = Math.Clamp(targetY, Gap, maxTop);
        // The right side must leave Gap to the area's right edge as well.
        var rightX = x + targetWidth + Gap;

        if (rightX + width + Gap <= areaWidth)
            return (rightX, sideY);

        var leftX = x - Gap - width;

        if (leftX >= Gap)
            return (leftX, sideY);

        // No free side either — float it inside the target's
        // corner so it stays visible.
        return (Math.Clamp(x + targetWidth - width - Gap, Gap, maxLeft),
            Math.Clamp(targetY + targetHeight - height - Gap, Gap, maxTop));
    }
}
