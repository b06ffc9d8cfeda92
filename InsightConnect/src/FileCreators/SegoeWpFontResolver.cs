using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;

namespace InsightConnect.FileCreators;

/// <summary>
/// Resolves the PDF font "segoe wp" to the first installed family of a list of similar sans-serif
/// fonts (Segoe on Windows, DejaVu or Liberation on Linux); other family names resolve as
/// installed.
/// </summary>
public class SegoeWpFontResolver : FontResolver
{
    private static readonly string[] _substitutes = ["Segoe WP", "Segoe UI", "DejaVu Sans", "Liberation Sans", "Arial"];

    public SegoeWpFontResolver()
    {
        NullIfFontNotFound = true;
    }

    public override FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        var familyNames = familyName.Equals("segoe wp", StringComparison.OrdinalIgnoreCase) ? _substitutes : [familyName];
        return familyNames.Select(name => base.ResolveTypeface(name, isBold, isItalic)).FirstOrDefault(info => info is not null);
    }
}
