using System;
using System.Windows.Forms;

namespace QuavaZa
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Home());
        }
    }
}
