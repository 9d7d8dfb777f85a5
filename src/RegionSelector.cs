/*
 * Freezes the whole virtual desktop into a bitmap and shows it in a borderless topmost form
 * spanning every monitor, where the user drags out a rectangle over the still image. Mouse down
 * sets the anchor and captures the mouse, moves rebuild the rectangle and repaint, and mouse up
 * finishes it. A large enough drag stores Selection in screen coordinates and closes with OK,
 * while Esc closes with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class RegionSelector : Form
{
    private readonly Bitmap snapshot;
    private Point anchor;
    private Rectangle area;
    private bool dragging;

    public Rectangle Selection { get; private set; }

    public RegionSelector()
    {
        Rectangle screen = SystemInformation.VirtualScreen;
        snapshot = new Bitmap(screen.Width, screen.Height);
        // The capture runs before the form is shown, so the overlay is not in the snapshot.
        using (Graphics g = Graphics.FromImage(snapshot)) g.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.Manual;
        Bounds = screen;
        TopMost = true;
        ShowInTaskbar = false;
        Cursor = Cursors.Cross;
        DoubleBuffered = true;
        KeyPreview = true;
        KeyDown += (sender, e) => { if (e.KeyCode == Keys.Escape) DialogResult = DialogResult.Cancel; };
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.DrawImageUnscaled(snapshot, 0, 0);
        using (SolidBrush shade = new SolidBrush(Color.FromArgb(75, 0, 0, 0))) e.Graphics.FillRectangle(shade, ClientRectangle);
        if (area.Width > 1 && area.Height > 1)
        {
            // Redraws the selected part unshaded from the snapshot so it stands out.
            e.Graphics.DrawImage(snapshot, area, area, GraphicsUnit.Pixel);
            using (Pen pen = new Pen(Color.LawnGreen, 2)) e.Graphics.DrawRectangle(pen, area);
        }
        Rectangle hint = new Rectangle(16, 16, Math.Min(640, Width - 32), 44);
        e.Graphics.FillRectangle(Brushes.Black, hint);
        TextRenderer.DrawText(e.Graphics, "‘숙련치’ 제목과 숫자가 보이게 넉넉히 드래그하세요.   Esc 취소", Font, hint, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        dragging = true;
        anchor = e.Location;
        Capture = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (!dragging) return;
        // Clamps the cursor into the client area and orders the corners, so dragging up or left
        // still gives a positive size. For example, anchor (100,80) and cursor (40,120) give 40,80
        // to 100,120.
        int right = Math.Max(0, Math.Min(ClientSize.Width - 1, e.X));
        int bottom = Math.Max(0, Math.Min(ClientSize.Height - 1, e.Y));
        area = Rectangle.FromLTRB(Math.Min(anchor.X, right), Math.Min(anchor.Y, bottom), Math.Max(anchor.X, right), Math.Max(anchor.Y, bottom));
        Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (!dragging || e.Button != MouseButtons.Left) return;
        OnMouseMove(e);
        dragging = false; Capture = false;
        // A drag under 24 by 9 leaves the form open for another try.
        if (area.Width < 24 || area.Height < 9) return;
        Selection = new Rectangle(PointToScreen(area.Location), area.Size);
        DialogResult = DialogResult.OK;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) snapshot.Dispose();
        base.Dispose(disposing);
    }
}
