using System;
using System.Windows.Forms;

namespace FiscalBatchApplication
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      // Runs the message loop on this thread; the process ends when this form closes.
      Application.Run(new frmApplication());
    }
  }
}
