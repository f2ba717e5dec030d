namespace SVR07Launcher;

/// <summary>
/// The window's side navigation: one item a page, the selected page filling the rest.
/// </summary>
internal class NavHost : Panel
{
    private readonly Panel side = new() { Dock = DockStyle.Left, BackColor = Theme.Side, Padding = new Padding(0, Theme.S(16), 0, 0) };
    private readonly Panel content = new() { Dock = DockStyle.Fill, BackColor = Theme.Bg };
    private readonly List<(Item item, Control view)> pages = new();
    private int selected = -1;

    public event EventHandler? SelectedIndexChanged;

    public NavHost()
    {
        Dock = DockStyle.Fill;
        side.Width = Theme.S(190);
        Controls.Add(content);
        Controls.Add(side);
    }

    /// <summary>A page that scrolls gets a scroll bar when its content is taller than the window.</summary>
    public void Add(string title, string glyph, Control view, bool scrolls)
    {
        if (scrolls && view is ScrollableControl s) s.AutoScroll = true;
        view.Dock = DockStyle.Fill;
        view.Visible = pages.Count == 0;
        var item = new Item(this, pages.Count, title, glyph);
        pages.Add((item, view));
        content.Controls.Add(view);
        side.Controls.Add(item);
        item.BringToFront();
        if (selected < 0) selected = 0;
    }

    /// <summary>Setting it shows that page and raises SelectedIndexChanged, even when it is already shown.</summary>
    public int SelectedIndex
    {
        get => selected;
        set
        {
            selected = value;
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].view.Visible = i == value;
                pages[i].item.Invalidate();
            }
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Moves by step, wrapping around at both ends.</summary>
    public void Next(int step) => SelectedIndex = ((selected + step) % pages.Count + pages.Count) % pages.Count;

    private sealed class Item : Control
    {
        private readonly NavHost host;
        private readonly int index;
        private readonly string glyph;
        private bool hover;

        public Item(NavHost host, int index, string title, string glyph)
        {
            this.host = host; this.index = index; this.glyph = glyph;
            Text = title;
            Dock = DockStyle.Top;
            Height = Theme.S(46);
            Cursor = Cursors.Hand;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        protected override void OnClick(EventArgs e) { host.SelectedIndex = index; base.OnClick(e); }
        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            bool on = host.selected == index;
            g.Clear(on ? Theme.Surface : hover ? Theme.Mix(Theme.Side, Theme.Surface, .5f) : Theme.Side);
            if (on)
                using (var b = new SolidBrush(Theme.Accent))
                    g.FillRectangle(b, 0, Theme.S(8), Theme.S(4), Height - Theme.S(16));
            var col = on ? Theme.Ink : Theme.Muted;
            var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
            TextRenderer.DrawText(g, glyph, Theme.Icon(13f), new Rectangle(Theme.S(20), 0, Theme.S(28), Height), on ? Theme.Accent : col, flags);
            TextRenderer.DrawText(g, Text, Theme.Semi, new Rectangle(Theme.S(56), 0, Width - Theme.S(60), Height), col, flags);
        }
    }
}
