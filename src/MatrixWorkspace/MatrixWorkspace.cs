/*
 * Shows the index.html beside the executable in a browser control that fills the window, and runs
 * until the window closes.
 */
using System;
using System.IO;
using System.Windows.Forms;

internal static class MatrixWorkspace {
    private const string Product = "vinted矩阵工作台";

    /// <summary>
    /// WebBrowser wraps a COM control, which needs a single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main() {
        var form = new Form { Text = Product };
        var browser = new WebBrowser { Dock = DockStyle.Fill };
        form.Controls.Add(browser);
        browser.Navigate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "index.html"));
        Application.Run(form);
    }
}
