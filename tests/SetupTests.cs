/*
 * Each test installs into its own temporary home, then compares the installed files byte for byte
 * with the installer's embedded executable, the built page and the installer itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

// Each test runs the built installer as a user does, silently, in a fresh home. The shortcut step
// needs Windows' WScript.Shell, so under Mono the exit code is 1 and no test asserts it.
public class SetupTests : IDisposable {
    private static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;
    private static readonly string Installer = Path.Combine(Built, "MatrixWorkspace-Setup.exe");
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh GUID-named home, and
    /// Dispose deletes it recursively.
    /// </summary>
    private readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    private string App => Path.Combine(home, ".local", "share", "MatrixWorkspace", "App");

    public void Dispose() => Directory.Delete(home, true);

    private void Install(string installer) {
        var start = new ProcessStartInfo(installer, "--quiet") { UseShellExecute = false };
        start.EnvironmentVariables["HOME"] = home;
        // With XDG_DATA_HOME gone, the data directory these tests expect depends on HOME alone.
        start.EnvironmentVariables.Remove("XDG_DATA_HOME");
        // The exit code is not read, since under Mono it is 1.
        using (Process process = Process.Start(start)) process.WaitForExit();
    }

    [Fact]
    public void SilentInstallWritesBothPayloadsAndItsOwnCopy() {
        Install(Installer);
        var workbench = new MemoryStream();
        // The installer is loaded as an assembly only to read its embedded workbench executable.
        Assembly.LoadFrom(Installer).GetManifestResourceStream("MatrixWorkspace.exe").CopyTo(workbench);
        Assert.Equal(workbench.ToArray(), File.ReadAllBytes(Path.Combine(App, "MatrixWorkspace.exe")));
        Assert.Equal(File.ReadAllBytes(Path.Combine(Built, "index.html")), File.ReadAllBytes(Path.Combine(App, "index.html")));
        Assert.Equal(File.ReadAllBytes(Installer), File.ReadAllBytes(Path.Combine(App, "MatrixWorkspace-Setup.exe")));
        // No temporary files may be left behind.
        Assert.Empty(Directory.GetFiles(App, "*.tmp"));
    }

    [Fact]
    public void InstalledCopyRestoresAlteredPageAndSkipsItsSelfCopy() {
        Install(Installer);
        string page = Path.Combine(App, "index.html");
        string setup = Path.Combine(App, "MatrixWorkspace-Setup.exe");
        File.WriteAllText(page, "altered");
        byte[] before = File.ReadAllBytes(setup);
        // The second install runs from the installed copy of the installer, so that copy is its
        // own source.
        Install(setup);
        Assert.Equal(File.ReadAllBytes(Path.Combine(Built, "index.html")), File.ReadAllBytes(page));
        Assert.Equal(before, File.ReadAllBytes(setup));
        Assert.Empty(Directory.GetFiles(App, "*.tmp"));
    }
}
