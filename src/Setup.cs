/*
 * Installs a program for the current user. It copies two embedded resources into a per-user folder
 * under local application data, copies its own executable there as well, and creates a desktop
 * shortcut to the installed program. The argument --quiet suppresses every dialog. The exit code
 * is 0 for success or cancel, and 1 when an exception stops the install. InstallResource writes
 * each resource to a temporary file first and only then moves it into place.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

internal static class Setup {
    private const string Product = "vinted矩阵工作台";

    [STAThread]
    private static int Main(string[] args) {
        // Silent mode needs exactly one argument equal to "--quiet"; any other argument list keeps
        // the dialogs.
        bool silent = args.Length == 1 && args[0] == "--quiet";
        string appDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MatrixWorkspace",
            "App"
        );

        // Cancelling the prompt also returns 0, so callers cannot tell a cancel from a success by
        // exit code.
        if (!silent && MessageBox.Show(
            "安装到当前 Windows 用户，并创建桌面快捷方式？",
            "vinted矩阵工作台安装",
            MessageBoxButtons.OKCancel,
            MessageBoxIcon.Question
        ) != DialogResult.OK) return 0;

        try {
            Directory.CreateDirectory(appDir);
            string exe = Path.Combine(appDir, "MatrixWorkspace.exe");
            InstallResource("MatrixWorkspace.exe", exe);
            InstallResource("index.html", Path.Combine(appDir, "index.html"));

            string installerPath = Assembly.GetExecutingAssembly().Location;
            string setupExe = Path.Combine(appDir, "MatrixWorkspace-Setup.exe");
            // The copy is skipped when the installer already runs from the install folder, such as
            // when the copied setup is run again, because that would copy the file onto itself.
            if (!string.Equals(installerPath, setupExe, StringComparison.OrdinalIgnoreCase)) {
                File.Copy(installerPath, setupExe, true);
            }

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string shortcut = Path.Combine(desktop, Product + ".lnk");
            // The shell's COM object is reached through dynamic. The true flag makes an unknown
            // ProgID throw, which the catch turns into exit code 1.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
            dynamic link = shell.CreateShortcut(shortcut);
            link.TargetPath = exe;
            link.WorkingDirectory = appDir;
            link.Description = "打开" + Product;
            link.Save();

            string oldShortcut = Path.Combine(desktop, "矩阵工作台.lnk");
            if (File.Exists(oldShortcut)) {
                // A failed delete of the old shortcut is swallowed so it cannot fail an otherwise
                // finished install.
                try { File.Delete(oldShortcut); } catch {}
            }

            if (!silent) MessageBox.Show("安装完成。双击桌面上的「" + Product + "」即可打开。", Product);
            return 0;
        } catch (Exception ex) {
            if (!silent) MessageBox.Show(ex.Message, "vinted矩阵工作台安装失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    private static void InstallResource(string resource, string destination) {
        // The GUID suffix gives a unique name beside the target, so FileMode.CreateNew does not
        // collide and the later Replace or Move stays on the same volume.
        string temporary = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource)) {
                if (stream == null) throw new InvalidDataException("安装包缺少 " + resource);
                using (var output = File.Open(temporary, FileMode.CreateNew)) stream.CopyTo(output);
            }
            // File.Replace overwrites an existing file without keeping a backup (null); File.Move
            // is used when no file exists yet.
            if (File.Exists(destination)) File.Replace(temporary, destination, null);
            else File.Move(temporary, destination);
        } finally {
            // This also runs after a successful swap, when the temporary file is already gone.
            // After a failure, it removes a partial copy.
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }
}
