/*
 * Dark-themed WinForms controls. FlatButton draws itself entirely: mouse, focus and state events
 * only set two flags and repaint, and OnPaint picks shape and colours from Kind, Enabled, hover
 * and down. Play buttons add a halo, a gradient, a top highlight and a split icon-and-caption
 * label drawn by DrawPlayText. The other four classes only set colours, fonts, borders and margins
 * from Theme in their constructors.
 */
namespace SVR07Launcher.Dock;

using System.Drawing.Drawing2D;

/// <summary>
/// Selects the OnPaint branch: Play gets an outset halo, a pill shape and the two-line label, while
/// Primary and Normal share one rounded path and differ only in colours and text colour.
/// </summary>
public enum BtnKind { Normal, Primary, Play }

/// <summary>Button with real hover/pressed states, dark-themed.</summary>
public class FlatButton : Button
{
    /// <summary>
    /// hover is set on enter and cleared on leave; down is set only by a left-button press and
    /// cleared on release or leave, so dragging off the button never leaves it drawn pressed.
    /// </summary>
    bool hover, down;
    public BtnKind Kind { get; set; }

    public FlatButton()
    {
        // With UserPaint and double buffering OnPaint alone draws the control, and ResizeRedraw
        // repaints it whole because every shape is derived from Width and Height.
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderSize = 0;
        UseVisualStyleBackColor = false;
        BackColor = Theme.Surface;
        ForeColor = Theme.Ink;
        Cursor = Cursors.Hand;
        Font = Theme.Semi;
    }

    protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { hover = down = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseDown(MouseEventArgs e) { if (e.Button == MouseButtons.Left) { down = true; Invalidate(); } base.OnMouseDown(e); }
    protected override void OnMouseUp(MouseEventArgs e) { down = false; Invalidate(); base.OnMouseUp(e); }
    /// <summary>
    /// Enabled and Text both feed the drawing, so a change to either needs a repaint.
    /// </summary>
    protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }
    protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // The area outside the rounded path keeps whatever this clear paints.
        g.Clear(Theme.BackOf(this));
        float outset = Kind == BtnKind.Play ? Theme.S(7) : 0;
        // The half-pixel offset and the 1.5 shrink keep the stroked border inside the client area;
        // with Width 100 and no outset the rectangle runs from x 0.5 to 99.
        var r = new RectangleF(outset + .5f, outset + .5f, Width - 2 * outset - 1.5f, Height - 2 * outset - 1.5f);
        // Half the height as radius makes the Play button's ends fully round.
        float rad = Kind == BtnKind.Play ? r.Height / 2 : Theme.S(7);
        bool on = Enabled;

        // Halo: translucent rings outset behind the button, brighter on hover, drawn inside the
        // button's own bounds so the layout around it never moves.
        if (Kind == BtnKind.Play && on)
            for (int k = 1; k <= 6; k++)
            {
                // Ring k grows by k sixths of the outset, with alpha (hover ? 30 : 18) minus 2k,
                // so without hover the rings run from alpha 16 down to 6; each ring is filled
                // whole, so the overlaps stack and the inner rings look brightest.
                float gr = outset * k / 6;
                using var halo = Theme.Round(RectangleF.Inflate(r, gr, gr), rad + gr);
                using var hb = new SolidBrush(Color.FromArgb((hover ? 30 : 18) - k * 2, Theme.Accent));
                g.FillPath(hb, halo);
            }

        using GraphicsPath path = Theme.Round(r, rad);
        if (Kind == BtnKind.Play)
        {
            // c1 and c2 are the left and right ends of a horizontal gradient; when pressed the
            // right end is mixed with black at .25.
            Color c1 = !on ? Theme.Surface2 : down ? Theme.PrimaryDown : hover ? Theme.PrimaryHot : Theme.Primary;
            Color c2 = !on ? Theme.Surface2 : down ? Theme.Mix(Theme.PrimaryDown, Color.Black, .25f) : hover ? Theme.Primary : Theme.PrimaryDown;
            using (var lb = new LinearGradientBrush(r, c1, c2, LinearGradientMode.Horizontal))
                g.FillPath(lb, path);

            // Highlight: white along the top half, fading to nothing downwards.
            if (on)
                using (var hb = new LinearGradientBrush(r, Color.FromArgb(60, Color.White), Color.FromArgb(0, Color.White), LinearGradientMode.Vertical))
                using (var top = Theme.Round(new RectangleF(r.X, r.Y, r.Width, r.Height * .5f), rad))
                    g.FillPath(hb, top);

            // The Play button marks focus with a solid white outline on its own path rather than
            // the dotted inset ring used below.
            if (Focused && ShowFocusCues)
            {
                using var f = new Pen(Color.FromArgb(200, Color.White), Theme.S(1.5f));
                g.DrawPath(f, path);
            }
            DrawPlayText(g, r, on);
        }
        else
        {
            Color fillc, border;
            if (Kind == BtnKind.Primary)
            {
                fillc = !on ? Theme.Surface : down ? Theme.PrimaryDown : hover ? Theme.PrimaryHot : Theme.Primary;
                border = !on ? Theme.Line : fillc;
            }
            else
            {
                // A disabled Normal button is mixed halfway towards Bg, and a pressed one mixes in
                // a quarter of Primary.
                fillc = !on ? Theme.Mix(Theme.Surface, Theme.Bg, .5f) : down ? Theme.Mix(Theme.Surface2, Theme.Primary, .25f) : hover ? Theme.Surface2 : Theme.Surface;
                border = !on ? Theme.Mix(Theme.Line, Theme.Bg, .4f) : (hover || down) ? Theme.Accent : Theme.Line;
            }
            using (var sb = new SolidBrush(fillc)) g.FillPath(sb, path);
            using (var bp = new Pen(border, Theme.S(1)))
            {
                g.DrawPath(bp, path);
            }
            // The dotted ring is inset by S(2.5) with its radius cut by S(2) so it sits inside the
            // border, and it is drawn only for enabled buttons.
            if ((Focused && ShowFocusCues) && on)
            {
                using var f = Theme.Round(RectangleF.Inflate(r, -Theme.S(2.5f), -Theme.S(2.5f)), rad - Theme.S(2));
                using var p = new Pen(Color.FromArgb(170, Theme.Ink), Theme.S(1)) { DashStyle = DashStyle.Dot };
                g.DrawPath(p, f);
            }
            var col = !on ? Theme.Faint : Kind == BtnKind.Primary ? Color.White : ForeColor;
            // Text stays on one line, centred both ways, and is cut with an ellipsis when it is
            // wider than the rectangle.
            TextRenderer.DrawText(g, Text, Font, Rectangle.Round(r), col,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.HidePrefix);
        }
    }

    /// <summary>Icon + uppercase label + small caption, measured as one block and centred;
    /// the gap scales with DPI together with icon and text.</summary>
    void DrawPlayText(Graphics g, RectangleF r, bool on)
    {
        string label = Text, caption = "";
        // A text such as "Play (native)" gives open 4, label "Play" and caption "native"; without
        // " (" after the first character and a closing ")" the whole text becomes the label and
        // there is no caption.
        int open = Text.IndexOf(" (", StringComparison.Ordinal);
        if (open > 0 && Text.EndsWith(')'))
        {
            label = Text[..open];
            caption = Text[(open + 2)..^1];
        }
        label = label.ToUpperInvariant();

        var tone = on ? Color.White : Theme.Faint;

        var f = Theme.Heavy(17f);
        var small = Theme.Font(8.5f, true);
        var ico = Theme.Icon(15f);
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        // GenericTypographic measures without the default padding, so the sizes used for centring
        // match the glyphs drawn with the same format.
        using var sf = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = StringFormatFlags.NoWrap };
        var ts = g.MeasureString(label, f, PointF.Empty, sf);
        var ics = g.MeasureString("\uE768", ico, PointF.Empty, sf);
        var cs = caption.Length > 0 ? g.MeasureString(caption.ToUpperInvariant(), small, PointF.Empty, sf) : SizeF.Empty;

        float gap = Theme.S(10);
        // The block is the icon, the gap and the wider of label and caption; its height adds 0.9
        // of the caption height below the label.
        float totalW = ics.Width + gap + Math.Max(ts.Width, cs.Width);
        float totalH = ts.Height + (caption.Length > 0 ? cs.Height * .9f : 0);
        float x0 = r.X + (r.Width - totalW) / 2, y0 = r.Y + (r.Height - totalH) / 2;

        using var b = new SolidBrush(tone);
        // The icon is centred on the whole button height, separately from the label block.
        g.DrawString("\uE768", ico, b, x0, r.Y + (r.Height - ics.Height) / 2, sf);

        float tx = x0 + ics.Width + gap;
        g.DrawString(label, f, b, tx, y0, sf);
        // The caption starts at 0.92 of the label height and one S unit to the right of the label.
        if (caption.Length > 0)
            using (var cb = new SolidBrush(on ? Color.FromArgb(225, Color.White) : Theme.Faint))
                g.DrawString(caption.ToUpperInvariant(), small, cb, tx + Theme.S(1), y0 + ts.Height * .92f, sf);
    }
}

public class DarkList : ListBox
{
    public DarkList()
    {
        BackColor = Theme.Surface;
        ForeColor = Theme.Ink;
        BorderStyle = BorderStyle.FixedSingle;
        // Turning off IntegralHeight keeps the exact height set by callers instead of snapping to
        // whole rows.
        IntegralHeight = false;
        Font = Theme.Body;
        Margin = new Padding(0, 0, 0, Theme.S(8));
    }
}

public class DarkCombo : ComboBox
{
    public DarkCombo()
    {
        // DropDownList makes the combo non-editable, so only its items can be chosen.
        DropDownStyle = ComboBoxStyle.DropDownList;
        FlatStyle = FlatStyle.Flat;
        BackColor = Theme.Surface;
        ForeColor = Theme.Ink;
        Font = Theme.Body;
        Margin = new Padding(0, Theme.S(6), Theme.S(8), 0);
    }
}

/// <summary>Secondary text: muted, on whatever is behind it.</summary>
public class DimLabel : Label
{
    public DimLabel()
    {
        ForeColor = Theme.Muted;
        BackColor = Color.Transparent;
        Font = Theme.Body;
    }
}

/// <summary>Progress bar in the accent colour; its Marquee style animates.</summary>
public class AccentBar : ProgressBar
{
    public AccentBar()
    {
        ForeColor = Theme.Accent;
        BackColor = Theme.Surface;
        Margin = new Padding(0, Theme.S(6), 0, Theme.S(6));
    }
}
