/*
 * Checks the shared theme: colour overrides set in the settings editor are saved to hub-theme.json
 * and used by the next frame's window style. It also checks the precedence of override over
 * palette over default, the effect of turning the theme off, and that an unreadable file falls
 * back to the defaults.
 */
using BelnoNex.UI;

namespace InventoryCleaner.Tests;

public class ThemeTests
{
    /// <summary>
    /// The text in braces after the window title lists the style colours in force for that frame.
    /// </summary>
    private const string DefaultStyle = "== InventoryCleaner {WindowBg=101216F7 FrameBg=22272EFF CheckMark=40C4AAFF";

    [Fact]
    public void TheEditorWritesOverridesThatTheNextFrameDrawsWith()
    {
        using var s = new Session();
        s.Run("/inventorycleaner", "frame", "click ##Settings", "frame 2", "click Colours (8)", "frame 2");

        s.Run("set Window background 102030FF", "frame");
        // Setting a colour writes it to the theme file at once, and the frame after that draws
        // with it.
        Assert.Contains("\"Color\": \"102030FF\"", s.ThemeFile);
        Assert.Contains("== InventoryCleaner {WindowBg=102030FF", s.Run("frame"));

        s.Run("click Reset", "frame");
        // Reset removes that colour's override from the file instead of writing back the default
        // value.
        Assert.DoesNotContain("HubWindowBg", s.ThemeFile);
        Assert.Contains(DefaultStyle, s.Run("frame"));

        s.Run("set Accent FF0000FF", "frame", "click Reset all", "frame");
        // Reset all leaves an empty overrides object in the file.
        Assert.Contains("\"StyleOverrides\": {}", s.ThemeFile);

        s.Run("click Use the ElveTec theme", "frame");
        Assert.Contains("\"Enabled\": false", s.ThemeFile);
        // With the theme turned off, the window title is printed with no style colours after it.
        Assert.Contains("== InventoryCleaner\n", s.Run("frame"));
    }

    [Fact]
    public void AnOverrideBeatsThePaletteWhichBeatsTheDefault()
    {
        // The theme file is written before the plug-in loads, so it is read at start-up.
        using var s = new Session(beforeLoad: folder => File.WriteAllText(Path.Combine(folder, "hub-theme.json"), """
            { "Palette": { "Ground": "FF0000FF", "accent": "0000FFFF" }, "StyleOverrides": { "HubAccent": { "Color": "00FF00FF" } } }
            """));
        // The window background comes from the palette's Ground, while the check mark takes the
        // HubAccent override's green instead of the palette's blue accent.
        Assert.Contains("== InventoryCleaner {WindowBg=FF0000FF FrameBg=22272EFF CheckMark=00FF00FF", s.Run("/inventorycleaner", "frame"));
        Assert.Equal(new(1f, 0f, 0f, 1f), HubColors.Get("HubGround"));
        Assert.Equal(new(0f, 1f, 0f, 1f), HubStyle.Accent);

        Plugin.HubTheme.Current.Enabled = false;
        // Once the theme is turned off, lookups return each colour's own default again.
        Assert.Equal(HubStyle.Colors[0].Default, HubColors.Get("HubWindowBg"));
    }

    [Fact]
    public void AnUnreadableThemeFileGivesTheDefaults()
    {
        // A theme file that is not valid JSON leaves the window drawing with the default colours.
        using var s = new Session(beforeLoad: folder => File.WriteAllText(Path.Combine(folder, "hub-theme.json"), "{ not json"));
        Assert.Contains(DefaultStyle, s.Run("/inventorycleaner", "frame"));
    }
}
