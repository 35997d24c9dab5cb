/*
 * Fills a .docx template in memory and renders a filled document to a plain PDF. Fill copies the
 * template bytes into a MemoryStream and replaces placeholders through Replace. It then rewinds
 * the stream so ToPdf or a download can read it from the start. ToPdf walks the top-level
 * paragraphs and tables in order and draws each as one line of cells, adding a new page when the
 * cursor nears the bottom. Replace works inside single Text elements, so a placeholder must sit
 * within one text run to be replaced.
 */
using System.Collections;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace RenneVik.Service;

/// <summary>
/// Word templates filled with a model: each collection property repeats the table rows holding
/// {{Name.Field}} once per item, each other property replaces {{Name}}. The filled document also
/// renders to PDF, paragraph by paragraph and row by row.
/// </summary>
internal static class DocumentTemplate
{
    /// <summary>
    /// Guards the one-time, process-wide assignment of the font resolver; the first fontFile given
    /// stays in effect for every later call.
    /// </summary>
    private static readonly object FontGate = new();

    public static MemoryStream Fill(string templatePath, object model)
    {
        var stream = new MemoryStream();
        // Editing a copy leaves the template file unchanged; disposing the document saves the
        // edits into this stream.
        stream.Write(System.IO.File.ReadAllBytes(templatePath));
        using (var document = WordprocessingDocument.Open(stream, true))
        {
            var body = document.MainDocumentPart!.Document.Body!;
            foreach (var property in model.GetType().GetProperties())
            {
                var value = property.GetValue(model);
                if (value is IEnumerable items and not string)
                {
                    // Matching rows are collected with ToList first because the loop inserts and
                    // removes rows. Each matching row is cloned once per item, the copy is placed
                    // before the row, and then the row itself is removed. Two items turn one
                    // template row into two filled rows, and an empty collection removes the row.
                    foreach (var row in body.Descendants<TableRow>().Where(r => r.InnerText.Contains($"{{{{{property.Name}.")).ToList())
                    {
                        foreach (var item in items)
                        {
                            var copy = (TableRow)row.CloneNode(true);
                            // A field the item does not have resolves to null and becomes empty
                            // text.
                            Replace(copy, $@"\{{\{{{property.Name}\.(\w+)\}}\}}", field => item.GetType().GetProperty(field)?.GetValue(item));
                            row.InsertBeforeSelf(copy);
                        }
                        row.Remove();
                    }
                }
                else
                {
                    // For a property named Title the escaped pattern matches {{Title}}.
                    Replace(body, $@"\{{\{{{property.Name}\}}\}}", _ => value);
                }
            }
        }
        stream.Position = 0;
        return stream;
    }

    /// <summary>The document's paragraphs and table rows on A4 landscape pages, in the given TrueType font.</summary>
    public static MemoryStream ToPdf(Stream docx, string fontFile)
    {
        lock (FontGate)
        {
            GlobalFontSettings.FontResolver ??= new FileFontResolver(fontFile);
        }
        using var word = WordprocessingDocument.Open(docx, false);
        var pdf = new PdfDocument();
        var font = new XFont("cbp", 8);
        PdfPage page = null;
        XGraphics graphics = null;
        double y = 0;
        using var measure = XGraphics.CreateMeasureContext(new XSize(1, 1), XGraphicsUnit.Point, XPageDirection.Downwards);
        void Line(IReadOnlyList<string> cells, IReadOnlyList<double> widths)
        {
            // A new page starts before the first line and whenever y passes a point 40 points
            // above the bottom edge. Lines are 16 points apart, starting 40 points from the top.
            if (graphics == null || y > page.Height.Point - 40)
            {
                graphics?.Dispose();
                page = pdf.AddPage();
                page.Orientation = PdfSharp.PageOrientation.Landscape;
                graphics = XGraphics.FromPdfPage(page);
                y = 40;
            }
            var x = 30.0;
            for (var i = 0; i < cells.Count; i++)
            {
                // Each cell gets its share of the width left after 30-point margins on each side;
                // with widths 30 and 90 and 700 points of usable width, the cells get 175 and 525.
                var width = (page.Width.Point - 60) * widths[i] / widths.Sum();
                graphics.DrawString(cells[i], font, XBrushes.Black, new XRect(x, y, width - 4, 14), XStringFormats.TopLeft);
                x += width;
            }
            y += 16;
        }
        foreach (var element in word.MainDocumentPart!.Document.Body!.ChildElements)
        {
            // Empty paragraphs are skipped, so they take up no vertical space.
            if (element is Paragraph paragraph && paragraph.InnerText.Length > 0) Line([paragraph.InnerText], [1]);
            if (element is Table table)
            {
                // each column as wide as its widest text in this table, so that all its rows keep the same columns
                var rows = table.Elements<TableRow>().Select(row => row.Elements<TableCell>().Select(c => c.InnerText).ToList()).ToList();
                // The column count is the longest row's cell count, or 0 for a table with no rows.
                // Each width is the widest text in that column plus 4 points.
                var widths = Enumerable.Range(0, rows.Select(r => r.Count).DefaultIfEmpty().Max())
                    .Select(i => rows.Where(r => i < r.Count).Max(r => measure.MeasureString(r[i], font).Width) + 4).ToList();
                foreach (var cells in rows) Line(cells, widths);
            }
        }
        graphics?.Dispose();
        var stream = new MemoryStream();
        pdf.Save(stream, false);
        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// Null becomes empty text, a DateTime is formatted as yyyy-MM-dd HH:mm, and any other value
    /// uses ToString. A pattern without a capture group passes null to the value function.
    /// </summary>
    private static void Replace(DocumentFormat.OpenXml.OpenXmlElement element, string pattern, Func<string, object> value)
    {
        foreach (var text in element.Descendants<Text>())
            text.Text = Regex.Replace(text.Text, pattern, m => value(m.Groups.Count > 1 ? m.Groups[1].Value : null) switch
            {
                null => "",
                DateTime d => d.ToString("yyyy-MM-dd HH:mm"),
                var v => v.ToString(),
            });
    }

    /// <summary>
    /// Every family name, with or without bold or italic, resolves to the one face "cbp", whose
    /// bytes are read from the file each time they are requested.
    /// </summary>
    private sealed class FileFontResolver(string file) : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new("cbp");
        public byte[] GetFont(string faceName) => System.IO.File.ReadAllBytes(file);
    }
}
