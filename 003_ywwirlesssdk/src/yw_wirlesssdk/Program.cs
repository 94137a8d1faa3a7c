/*
 * Entry point that runs FormMain's message loop until the form closes.
 */
using System;
using System.Windows.Forms;

namespace yw_wirlesssdk
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormMain());
        }
    }
}
