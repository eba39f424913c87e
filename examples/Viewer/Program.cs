// A form hosting the viewer control with its toolbar; opens the PDF named on the command line.
using System;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        Form form = new Form { Text = "PDF Viewer", Width = 1000, Height = 760 };
        PdfViewer viewer = new PdfViewer { Dock = DockStyle.Fill };
        PdfToolStrip toolStrip = new PdfToolStrip { Dock = DockStyle.Top };
        // The Fill viewer is added before the Top strip; docking runs in reverse order of adding,
        // so the strip takes the top edge and the viewer fills the rest.
        form.Controls.Add(viewer);
        form.Controls.Add(toolStrip);
        toolStrip.AssociateToPdfViewer(viewer);
        toolStrip.ToolStrip.Items.Add("About", null, (s, e) => viewer.ShowAboutBox());
        viewer.FileOpenFailed += (s, e) => Console.Error.WriteLine("Open failed: " + e.Exception.Message);
        if (args.Length > 0)
            form.Shown += (s, e) => viewer.Open(args[0]);
        Application.Run(form);
    }
}
