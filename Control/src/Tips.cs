using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;

namespace Control
{
    /// <summary>
    /// 下载完成的提示窗口: 任务名称, 文件, 用时和平均速度
    /// </summary>
    public class Tips : Form
    {
        public string FilePath = "";
        public List<double> SpeedList = new List<double>();
        /// <summary>用时(秒)</summary>
        public int Time = 0;
        public string _Name = "";

        private readonly Label Info = new Label { Dock = DockStyle.Fill, Padding = new Padding(10) };

        public Tips()
        {
            Text = Language.GetMsg("下载完成");
            Size = new Size(360, 160);
            StartPosition = FormStartPosition.Manual;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width - 10, area.Bottom - Height - 10);
            TopMost = true;
            ShowInTaskbar = false;
            Controls.Add(Info);
        }

        protected override void OnLoad(EventArgs e)
        {
            Info.Text = string.Format("{0}\n{1}\n用时: {2}\n平均速度: {3}/S", _Name, FilePath, TimeSpan.FromSeconds(Time), NewC.FormatSize(SpeedList.Count > 0 ? SpeedList.Average() : 0));
            base.OnLoad(e);
        }
    }
}
