/*
 * Starts the Windows Forms message loop on the main form.
 */
using System;
using System.Windows.Forms;

namespace FenreBex
{
    static class Program
    {
        [MTAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
