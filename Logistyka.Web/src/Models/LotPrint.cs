/*
 * Draws a lot label through System.Drawing printing. CreatePrintDocument sets up a 75 x 135 mm
 * page with zero margins on the given printer or the device's first printer. A page handler calls
 * Init first to take the event's graphics, page size, text formats and fonts. PrintBarcodes then
 * draws the lot code at both ends of the label, sets _textBorder and rotates the graphics a
 * quarter turn. The text methods use that border and rotation. Dispose frees the two shared fonts,
 * and AddStackTrace turns a printing exception into an error with its top frame's location.
 */
using Lorvirix.Manufacture.Business;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Newtonsoft.Json;
using Worm;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;

namespace Logistyka.Web.Models;

internal class LotPrint :IDisposable
{
    /// <summary>
    /// Width of one module of the encoded data and also the pen width, so adjacent lines touch.
    /// </summary>
    private const float BarWidth = 1.3f;
    private Brush _color;
    private Rectangle _textBorder;
    private Graphics _graphics;
    private int _pageWidth;
    private int _pageHeight;
    private int _pageTop;
    private int _pageLeft;
    private StringFormat _textLeft;
    private StringFormat _textCenter;
    private StringFormat _textRight;
    private Font _fontBigBold;
    private SizeF _fontBigBoldSize;
    private Font _fontSmall;
    private SizeF _fontSmallSize;
    private StringFormat _textBottomCenter;

    #region Factory

    /// <summary>
    /// PaperSize and Margins take hundredths of an inch, hence the millimetre conversion.
    /// </summary>
    internal static PrintDocument CreatePrintDocument(string printer)
    {
        return new PrintDocument
        {
            PrinterSettings =
            {
                PrinterName = printer ?? DeviceConfig.Current.Printer1
            },
            DefaultPageSettings =
            {
                PaperSize = new PaperSize("Etykieta", PrintTools.MmToHInch(75), PrintTools.MmToHInch(135)),
                Margins = new Margins(PrintTools.MmToHInch(0), PrintTools.MmToHInch(0), PrintTools.MmToHInch(0), PrintTools.MmToHInch(0))
            },
        };
    }

    /// <summary>
    /// Only frame 0, where the exception was thrown, is reported; its file, line and column are
    /// empty or zero without debug symbols.
    /// </summary>
    internal static void AddStackTrace(Exception ex, Result result)
    {
        var st = new StackTrace(ex, true);
        var frame = st.GetFrame(0);
        var fileName = frame.GetFileName();
        var methodName = frame.GetMethod().Name;
        var fileLineNumber = frame.GetFileLineNumber();
        var fileColumnNumber = frame.GetFileColumnNumber();
        var frameData = $"{fileName}:{methodName}({fileLineNumber},{fileColumnNumber}) ";
        result.AddError("Wystąpił błąd podczas drukowania. " + frameData + ex.Message);
    }

    #endregion

    internal void PrintBarcodes(string lotShortcut)
    {
        // Margin kept clear at each end of the long side, 1.7% of it; a width of 531 gives 9.
        var invisibleWidth = (int)(_pageWidth * 0.017m);

        var auxRectangleTop = new Rectangle(_pageLeft, _pageTop, _pageWidth, _pageHeight);

        var barcodeWithText = new Barcode93(lotShortcut);

        // Centres the bars across the label's short side: 100 modules on a height of 295 give (295
        // − 130) / 2 = 82.5.
        var x = (auxRectangleTop.Height - (barcodeWithText.EncodedData.Length * BarWidth)) / 2;

        // The band starts a twentieth of _pageHeight below the top and is 26% of _pageHeight high;
        // the lot text sits at its bottom.
        var barcodeRectangleTop = new Rectangle(_pageLeft, auxRectangleTop.Top + (_pageHeight / 20),
            auxRectangleTop.Height, (int)(_pageHeight * 0.26m));

        var blackPen = new Pen(Color.Black, BarWidth);
        var whitePen = new Pen(Color.White, BarWidth);
        // Each '1' is a black line and any other character a white one; lines stop one small-font
        // height above the band bottom to leave room for the text.
        for (int i = 0; i < barcodeWithText.EncodedData.Length; i++)
        {
            _graphics.DrawLine(barcodeWithText.EncodedData[i] == '1' ? blackPen : whitePen,
                x + ((i + 1) * BarWidth), barcodeRectangleTop.Top,
                x + ((i + 1) * BarWidth), barcodeRectangleTop.Bottom - _fontSmallSize.Height);
        }
        _graphics.DrawString(lotShortcut, _fontSmall, _color, barcodeRectangleTop, _textBottomCenter);

        // The second band ends invisibleWidth before the far edge: 531 − 9 − 76 = 446 for its top.
        var barcodeRectangleBottom = new Rectangle(_pageLeft, auxRectangleTop.Width - invisibleWidth - (int)(_pageHeight * 0.26m), auxRectangleTop.Height, (int)(_pageHeight * 0.26m));
        for (int i = 0; i < barcodeWithText.EncodedData.Length; i++)
        {
            _graphics.DrawLine(barcodeWithText.EncodedData[i] == '1' ? blackPen : whitePen,
                x + ((i + 1) * BarWidth), barcodeRectangleBottom.Top,
                x + ((i + 1) * BarWidth), barcodeRectangleBottom.Bottom - _fontSmallSize.Height);
        }
        _graphics.DrawString(lotShortcut, _fontSmall, _color, barcodeRectangleBottom, _textBottomCenter);

        // Everything drawn after this is turned 270 degrees, with the origin shifted by _pageWidth
        // so that it stays on the page.
        _graphics.TranslateTransform(0, _pageWidth);
        _graphics.RotateTransform(270);

        // Text area inset by invisibleWidth at both ends: 531 − 18 = 513 wide.
        _textBorder = new Rectangle(_pageLeft + invisibleWidth, _pageTop, _pageWidth - (invisibleWidth * 2), _pageHeight);
    }

    /// <summary>
    /// Must run in each page event before any drawing; bigFontSize is the size of the bold font in
    /// points.
    /// </summary>
    internal void Init(PrintPageEventArgs e, float bigFontSize)
    {
        _graphics = e.Graphics;
        _color = Brushes.Black;

        IntiPage(e);
        InitTextAlignement();
        InitFonts(bigFontSize);
    }

    private void InitFonts(float bigFontSize)
    {
        _fontBigBold = new Font("Calibri", bigFontSize, FontStyle.Bold);
        _fontBigBoldSize = GetSize(_fontBigBold);

        _fontSmall = new Font("Calibri", 10);
        _fontSmallSize = GetSize(_fontSmall);
    }

    /// <summary>
    /// The height of "A" serves as the line height for the text rectangles.
    /// </summary>
    private SizeF GetSize(Font font)
    {
        return _graphics.MeasureString("A", font);
    }

    private void IntiPage(PrintPageEventArgs e)
    {
        var area = e.PageSettings.PrintableArea;
        if (area.IsEmpty)
        {
            // Mono's printable area is always empty: the page bounds (hundredths of an inch) stand
            // for it. Its printer graphics place text in points whatever the page unit while lines
            // take the unit, so both are drawn in points scaled to hundredths of an inch.
            area = e.PageBounds;
            _graphics.PageUnit = GraphicsUnit.Point;
            _graphics.ScaleTransform(0.72f, 0.72f);
        }
        // Width and height are swapped because the label is laid out along its long side after the
        // rotation.
        _pageWidth = (int)area.Height;
        _pageHeight = (int)area.Width;
        // Margins come from the page settings, which CreatePrintDocument sets to zero.
        _pageTop = e.PageSettings.Margins.Top;
        _pageLeft = e.PageSettings.Margins.Left;
    }

    private void InitTextAlignement()
    {
        _textLeft = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
        _textCenter = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        // Unlike the other formats this one aligns to the top, not the vertical centre.
        _textRight = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Near };
        _textBottomCenter = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far };
    }

    public void PrintMaterial(Article material)
    {
        // The name box starts a quarter of _pageHeight below the border and is two bold lines
        // tall, so long names can wrap; the shortcut goes right under it.
        var mainArticleRectangle = new Rectangle(_textBorder.Left, _textBorder.Top + (_pageHeight / 4), _textBorder.Width, (int)_fontBigBoldSize.Height * 2);
        _graphics.DrawString(material.Name, _fontBigBold, _color, mainArticleRectangle, _textCenter);
        var mainArticleIndex = new Rectangle(_textBorder.Left, mainArticleRectangle.Bottom, _textBorder.Width, (int)_fontBigBoldSize.Height);
        _graphics.DrawString(material.Shortcut, _fontBigBold, _color, mainArticleIndex, _textCenter);
    }

    public void PrintFooter(Article material, DateTime? date)
    {
        // The footer uses its own 12-point font instead of the shared small one.
        var fontSmall = new Font("Calibri", 12);
        var fontSmallSize = GetSize(fontSmall);

        // The row lies a sixth of _pageHeight above the border bottom and is indented by a
        // sixteenth on each side; the shortcut goes left and the date right in the same box.
        var barcodeRectangleTop = new Rectangle((_pageHeight / 16) + _textBorder.Left,
            _textBorder.Bottom - (_pageHeight / 6),
            _textBorder.Width - (_pageHeight / 8),
            (int)fontSmallSize.Height);
        _graphics.DrawString(material.Shortcut, fontSmall, _color, barcodeRectangleTop, _textLeft);
        // A null date prints the default DateTime, 0001-01-01 00:00.
        _graphics.DrawString(date.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm"), fontSmall, _color, barcodeRectangleTop, _textRight);

    }

    public void PrintScrapMaterial(Article scrapMaterial)
    {
        // Spans the whole page width from _pageLeft rather than _textBorder; nothing is drawn for
        // a null article.
        var scrapMaterialRectangle = new Rectangle(_pageLeft, _textBorder.Top + (_pageHeight / 6), _pageWidth, (int)_fontBigBoldSize.Height);
        if (scrapMaterial != null)
        {
            _graphics.DrawString(scrapMaterial.Name, _fontBigBold, _color, scrapMaterialRectangle, _textCenter);
        }
    }

    public void PrintDims(double dim1, double dim2)
    {
        // The row sits at 40% of _pageHeight; the numbers use current-culture formatting, so 120.5
        // and 80 print as "120.5 x 80" or "120,5 x 80".
        var dimsRectangle = new Rectangle(_pageLeft, (int)(_pageHeight * 0.4), _pageWidth, (int)_fontBigBoldSize.Height);
        _graphics.DrawString(dim1 + " x " + dim2, _fontBigBold, _color, dimsRectangle, _textCenter);
    }

    /// <summary>
    /// Disposes the fonts; the graphics of the print event belong to the print controller, which
    /// ends the page on them (disposed here, Mono's controller crashes in cairo).
    /// </summary>
    public void Dispose()
    {
        _fontBigBold?.Dispose();
        _fontSmall?.Dispose();
    }
}
