// Stand-in for the DSkin skin library (not served by any registry here): each class is the plain
// Windows Forms control that it names, with only the members the program uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DSkin.Common
{
    public enum RoundStyle { None, All }
}

namespace DSkin.DirectUI
{
    /// <summary>A list entry shown by its Text.</summary>
    public class DuiLabel
    {
        public string Text { get; set; } = "";
        public override string ToString() { return Text; }
    }
}

namespace DSkin.Forms
{
    public class DSkinForm : Form { }
}

namespace DSkin.Controls
{
    /// <summary>The border colours of a control, drawn along its edges.</summary>
    public class Borders
    {
        private readonly Control owner;
        private Color left = Color.Transparent, top = Color.Transparent, right = Color.Transparent, bottom = Color.Transparent;
        public Borders(Control owner) { this.owner = owner; }
        public Color AllColor { set { left = top = right = bottom = value; owner.Invalidate(); } }
        public Color BottomColor { get { return bottom; } set { bottom = value; owner.Invalidate(); } }

        internal void Draw(Graphics g)
        {
            Rectangle r = owner.ClientRectangle;
            Line(g, left, r.Left, r.Top, r.Left, r.Bottom - 1);
            Line(g, top, r.Left, r.Top, r.Right - 1, r.Top);
            Line(g, right, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
            Line(g, bottom, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
        }

        private static void Line(Graphics g, Color c, int x1, int y1, int x2, int y2)
        {
            if (c.A == 0) return;
            using (Pen pen = new Pen(c)) g.DrawLine(pen, x1, y1, x2, y2);
        }
    }

    public class DSkinPanel : Panel
    {
        public DSkinPanel() { Borders = new Borders(this); }
        public Borders Borders { get; private set; }
        protected override void OnPaint(PaintEventArgs e) { base.OnPaint(e); Borders.Draw(e.Graphics); }
    }

    public class DSkinFlowLayoutPanel : FlowLayoutPanel
    {
        public DSkinFlowLayoutPanel() { Borders = new Borders(this); }
        public Borders Borders { get; private set; }
        protected override void OnPaint(PaintEventArgs e) { base.OnPaint(e); Borders.Draw(e.Graphics); }
    }

    public class DSkinLabel : Label { public DSkinLabel() { AutoSize = true; } }
    public class DSkinPictureBox : PictureBox { }
    public class DSkinButton : Button { }
    public class DSkinCheckBox : CheckBox { }
    public class DSkinTabControl : TabControl { }
    public class DSkinTabPage : TabPage { }
    public class DSkinListItemTemplate : Panel { }
    public class DSkinPen : System.ComponentModel.Component { }

    /// <summary>A text box that shows WaterText as a grey hint while it is empty.</summary>
    public class DSkinTextBox : TextBox
    {
        private readonly Label hint = new Label { ForeColor = Color.Gray, BackColor = Color.Transparent, AutoSize = false, Dock = DockStyle.Fill };

        public DSkinTextBox()
        {
            Borders = new Borders(this);
            hint.Click += (s, e) => Focus();
            Controls.Add(hint);
        }

        public Borders Borders { get; private set; }
        public string WaterText { get { return hint.Text; } set { hint.Text = value; } }

        protected override void OnTextChanged(EventArgs e)
        {
            hint.Visible = TextLength == 0;
            base.OnTextChanged(e);
        }
    }

    /// <summary>A list of DuiLabel entries shown by their Text.</summary>
    public class DSkinListBox : ListBox
    {
        public new DSkin.DirectUI.DuiLabel SelectedItem { get { return base.SelectedItem as DSkin.DirectUI.DuiLabel; } }
        public Type Template { get; set; }
    }

    public class DSkinContextMenuStrip : ContextMenuStrip
    {
        public Color Arrow { get; set; }
        public Color Back { get { return BackColor; } set { BackColor = value; } }
        public int BackRadius { get; set; }
        public Color Base { get; set; }
        public Color DropDownImageSeparator { get; set; }
        public Color Fore { get { return ForeColor; } set { ForeColor = value; } }
        public Color HoverFore { get; set; }
        public bool ItemAnamorphosis { get; set; }
        public Color ItemBorder { get; set; }
        public bool ItemBorderShow { get; set; }
        public Color ItemHover { get; set; }
        public Color ItemPressed { get; set; }
        public int ItemRadius { get; set; }
        public DSkin.Common.RoundStyle ItemRadiusStyle { get; set; }
        public Color ItemSplitter { get; set; }
        public DSkin.Common.RoundStyle RadiusStyle { get; set; }
        public bool SkinAllColor { get; set; }
        public bool TitleAnamorphosis { get; set; }
        public Color TitleColor { get; set; }
        public int TitleRadius { get; set; }
        public DSkin.Common.RoundStyle TitleRadiusStyle { get; set; }
    }
}
