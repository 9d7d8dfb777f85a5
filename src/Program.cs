/*
 * Chooses a mode from the command-line arguments: a self-test of Tracker's arithmetic and parsing,
 * reading a score from an image file into an output file, a window check, or by default the
 * Tracker form. Each non-interactive mode reports its result through the exit code (1 test failed,
 * 2 no match, 3 exception, 4 window check failed).
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

static class Program {
    [DllImport("user32.dll")] static extern bool SetProcessDPIAware();

    [STAThread]
    static void Main(string[] args) {
        SetProcessDPIAware();
        if (args.Length == 1 && args[0] == "--check") {
            // The expected values fit rounding up a division (13207 / 5 = 2641.4 gives 2642) and a
            // percentage (25% of 17500 = 4375).
            if (Tracker.Attempts(13207, 5) != 2642 || Tracker.Attempts(1, 3) != 1 ||
                Tracker.GoalPoints(17500, 25) != 4375 || Tracker.Parse("4293/17500(24%)")[0] != 4293 ||
                Tracker.Parse("4293/17500(90%)") != null) Environment.ExitCode = 1;
            return;
        }
        if (args.Length == 3 && args[0] == "--read-image") {
            try {
                using (var bitmap = new Bitmap(args[1])) {
                    // Blocking with GetResult lets any exception from the task reach the catch
                    // below unwrapped.
                    int[] score = Tracker.ReadScore(bitmap).GetAwaiter().GetResult();
                    File.WriteAllText(args[2], score == null ? "NO MATCH" : string.Join("/", score));
                    if (score == null) Environment.ExitCode = 2;
                }
            } catch (Exception ex) { File.WriteAllText(args[2], ex.ToString()); Environment.ExitCode = 3; }
            return;
        }
        Application.EnableVisualStyles();
        // This must run before any window is created, so it comes before the window check and the
        // form.
        Application.SetCompatibleTextRenderingDefault(false);
        if (args.Length == 2 && args[0] == "--check-window") {
            Environment.ExitCode = Tracker.CheckWindow(args[1]) ? 0 : 4;
            return;
        }
        Application.Run(new Tracker(null));
    }
}
