using Avalonia;
using Avalonia.Media;
using Launcher.Core.Api;

namespace Launcher.App;

/// <summary>
/// Pushes runtime theme tokens <i>into the existing resource keys</i>
/// (<c>Brush.Bg</c>, <c>Brush.Primary</c>, …), so every <c>DynamicResource</c> in the app
/// picks up a per-brand colour/skin without touching a single X:Name. Values that are missing
/// or invalid leave the existing defaults in place.
/// Also carries colour parsing and per-theme Token lookup helpers.
/// </summary>
public static class BrandTheme
{
    /// <summary>Parses "#rrggbb"/"#aarrggbb" to a colour, falling back when missing/invalid.</summary>
    public static Color Parse(string? hex, Color fallback)
        => hex is not null && Color.TryParse(hex, out var c) ? c : fallback;

    /// <summary>A colour carrying the given alpha (for the translucent tints).</summary>
    public static Color WithAlpha(Color c, byte a) => Color.FromArgb(a, c.R, c.G, c.B);

    /// <summary>Resolves an existing brush/colour resource back to its raw <see cref="Color"/>
    /// (e.g. "Primary", "Glow") so spinner accents / shadowTint can follow the active theme.</summary>
    public static Color Token(string key) {
        // Only solid-colour brushes resolve here; a missing key, or a key holding a bare Color
        // (such as the SystemAccent* keys set below), returns Gray.
        if (Application.Current?.Resources.TryGetResource(key, null, out var v) == true
            && v is ISolidColorBrush b) return b.Color;
        return Colors.Gray;
    }

    public static void Apply(Branding b)
    {
        // Must run after the Application exists, since the resources are read from
        // Application.Current.
        var r = Application.Current!.Resources;
        var t = b.Theme;
        // (key, hex, optional alpha override).
        void Brush(string key, string? hex, byte? alpha = null)
        {
            // An absent or unparsable value writes nothing, so the default resource stays in
            // place.
            if (hex is null || !Color.TryParse(hex, out var c)) return;
            r[key] = new SolidColorBrush(alpha is { } a ? WithAlpha(c, a) : c);
        }
        Brush("Bg", t.Background);
        // The alpha override replaces any alpha given in an "#aarrggbb" value; 0xB3 is 179/255,
        // about 0.70.
        Brush("Scrim",   t.Background,      0xB3);  // Bg @ .70
        Brush("Fg",      t.Foreground);
        Brush("CardBg",  t.Card);
        Brush("MutedBg", t.Muted);
        // The ?? fallback applies only when the value is null; an invalid Surface is skipped
        // instead of falling back to Muted.
        Brush("Surface", t.Surface ?? t.Muted);
        Brush("MutedFg", t.MutedForeground);
        Brush("Line",       t.Border, 0x1A);  // hairline @ .10
        Brush("LineStrong", t.Border, 0x33);  // @ .20
        Brush("Primary",   t.Primary);
        Brush("PrimarySoft", t.Primary, 0x26); // @ .15
        Brush("PrimaryFg", t.PrimaryForeground);
        Brush("Accent",   t.Accent);
        Brush("Gold",      t.Gold ?? t.Accent);
        Brush("GoldFg",    t.GoldForeground ?? t.PrimaryForeground);
        Brush("Glow",      t.Glow ?? t.Primary);
        Brush("Success", t.Success);
        Brush("Warning", t.Warning);
        Brush("Danger",  t.Danger);
        Brush("DangerSoft", t.Danger, 0x26);
        Brush("ModeMinigame", t.Modes?.Minigame);
        Brush("ModeModded",   t.Modes?.Modded);
        Brush("ModeEvent",    t.Modes?.Event);

        // Rounded-corner scale; small ⇒ flat, big ⇒ soft. Tile +2 / Lg +6 offsets.
        var radius = ParseRadius(t.Radius);
        // With the default 12 this gives 12, 14 and 18; "0.5rem" gives 8, 10 and 14.
        r["Radius"]     = new CornerRadius(radius);
        r["RadiusTile"] = new CornerRadius(radius + 2);
        r["RadiusLg"]   = new CornerRadius(radius + 6);

        // Fluent checkbox / toggle FILL keys — the ControlTheme setters bind TO these
        // SystemAccent* keys, so flipping them re-tints every CheckBox/Switch app-wide reactively
        // (+ restyles the dark-accent & light-accent hover/press variants to the same token).
        if (Color.TryParse(t.Primary, out var p)) {
            // These keys take a Color, not a brush, so Token() cannot read them back.
            foreach (var k in new[] { "SystemAccentColor","SystemAccentColorDark1","SystemAccentColorDark2","SystemAccentColorDark3",
                                      "SystemAccentColorLight1","SystemAccentColorLight2","SystemAccentColorLight3" })
                r[k] = p;
            // Without a PrimaryForeground, glyphs and knobs are drawn black.
            var pfg = new SolidColorBrush(Parse(t.PrimaryForeground, Colors.Black));
            r["CheckBoxCheckGlyphForegroundChecked"]        = pfg;
            r["CheckBoxCheckGlyphForegroundCheckedPointerOver"] = pfg;
            r["CheckBoxCheckGlyphForegroundCheckedPressed"] = pfg;
            r["ToggleSwitchKnobFillOn"]                     = pfg;
            r["ToggleSwitchKnobFillOnPointerOver"]           = pfg;
            r["ToggleSwitchKnobFillOnPressed"]               = pfg;
        }
    }

    /// <summary>"0px" / "9px" / "0.5rem" → double (rem×16, px plain); anything else → 12.</summary>
    public static double ParseRadius(string v) {
        // Invariant culture, so "0,5rem" is rejected and falls through to 12.
        if (v.EndsWith("rem") && double.TryParse(v[..^3], System.Globalization.NumberStyles.Float,
              System.Globalization.CultureInfo.InvariantCulture, out var rem)) return rem * 16;
        if (v.EndsWith("px")  && double.TryParse(v[..^2], System.Globalization.NumberStyles.Float,
              System.Globalization.CultureInfo.InvariantCulture, out var px))  return px;
        return 12;
    }
}
