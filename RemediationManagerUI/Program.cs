using System;
using System.Windows.Forms;

namespace RemediationManagerUI
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new RemMgr());
        }
    }
}
