/*
 * Reads a score of the form points/total (percent%) by OCR and shows how many points and attempts
 * remain to reach a chosen percentage. The picture comes either from a screen region the user
 * selects, captured every three seconds by the timer, or from a fixed image passed to the
 * constructor. Read captures the picture, ReadScore saves it to a temporary PNG for the Windows
 * OCR classes, and Parse picks the first OCR line that holds a consistent score. Read stores the
 * result in score, and CheckWindow uses that field to report whether one read of an image
 * succeeded.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage;

sealed class Tracker : Form {
    // OCR may put spaces between the parts of the score, and other words around it.
    static readonly Regex Score = new Regex(@"(\d{1,9})\s*/\s*(\d{1,9})\s*\(\s*(\d{1,3})\s*%\s*\)");

    readonly Bitmap frame;
    readonly Timer timer = new Timer { Interval = 3000 };
    readonly NumericUpDown goal = new NumericUpDown { Minimum = 1, Maximum = 100, Value = 100 };
    readonly NumericUpDown perAttempt = new NumericUpDown { Minimum = 1, Maximum = 1000000, Value = 1 };
    readonly Label status = new Label { AutoSize = true, Text = "영역을 선택하세요." };
    Rectangle region;
    /// <summary>
    /// Holds points and total from the last read, or null when that read found no valid score.
    /// </summary>
    int[] score;

    /// <summary>
    /// Ceiling division, so a partial attempt counts as a whole one: 250 points at 100 per attempt
    /// gives (250 + 99) / 100 = 3, and 0 points gives 0.
    /// </summary>
    public static int Attempts(int points, int perAttempt) => (points + perAttempt - 1) / perAttempt;

    // The panel shows points*100/total rounded down, so the goal is reached at total*percent/100 rounded up.
    public static int GoalPoints(int total, int percent) => (int)(((long)total * percent + 99) / 100);

    // Rounded down, as the panel shows it.
    static long Percent(int points, int total) => (long)points * 100 / total;

    public static int[] Parse(string text) {
        Match match = Score.Match(text);
        if (!match.Success) return null;
        // Nine digits at most (999,999,999) always fit in an int, so these parses cannot overflow.
        int points = int.Parse(match.Groups[1].Value), total = int.Parse(match.Groups[2].Value);
        // The printed percent must match the recomputed one, which rejects misread digits.
        // "450/1000 (45%)" passes because 450*100/1000 = 45, while a misread "4500/1000 (45%)"
        // gives 450 and returns null. A total of zero is rejected before the division.
        if (total == 0 || Percent(points, total) != int.Parse(match.Groups[3].Value)) return null;
        return new[] { points, total };
    }

    public static async Task<int[]> ReadScore(Bitmap bitmap) {
        // The bitmap goes through a temporary PNG so that the storage and decoder classes can open
        // it. The finally block deletes the file whether OCR finds a score, finds none or throws.
        string path = Path.GetTempFileName();
        try {
            bitmap.Save(path, ImageFormat.Png);
            StorageFile file = await StorageFile.GetFileFromPathAsync(path);
            using (var stream = await file.OpenAsync(FileAccessMode.Read)) {
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
                using (SoftwareBitmap image = await decoder.GetSoftwareBitmapAsync()) {
                    OcrResult result = await OcrEngine.TryCreateFromUserProfileLanguages().RecognizeAsync(image);
                    // Lines are tried in order, and the first that parses wins.
                    foreach (var line in result.Lines) {
                        int[] found = Parse(line.Text);
                        if (found != null) return found;
                    }
                    return null;
                }
            }
        } finally { File.Delete(path); }
    }

    public static bool CheckWindow(string imagePath) {
        using (var frame = new Bitmap(imagePath))
        using (var tracker = new Tracker(frame)) {
            // One read runs once the form is shown, then closing the form ends Application.Run so
            // that score can be inspected.
            tracker.Shown += async (sender, e) => { await tracker.Read(); tracker.Close(); };
            Application.Run(tracker);
            return tracker.score != null;
        }
    }

    // A null frame reads the screen region that the user chooses; a picture is read instead of the screen.
    public Tracker(Bitmap frame) {
        this.frame = frame;
        Text = "숙련치";
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        var choose = new Button { Text = "영역 선택", AutoSize = true };
        choose.Click += (sender, e) => {
            using (var selector = new RegionSelector())
                if (selector.ShowDialog(this) == DialogResult.OK) { region = selector.Selection; timer.Start(); }
        };
        // Stopping the timer for the duration of the await keeps reads from overlapping when OCR
        // takes longer than the interval.
        timer.Tick += async (sender, e) => { timer.Stop(); await Read(); timer.Start(); };
        var panel = new FlowLayoutPanel { AutoSize = true, Padding = new Padding(8) };
        panel.Controls.AddRange(new Control[] {
            choose, new Label { Text = "목표 %", AutoSize = true }, goal,
            new Label { Text = "1회 점수", AutoSize = true }, perAttempt, status });
        panel.SetFlowBreak(perAttempt, true);
        Controls.Add(panel);
    }

    async Task Read() {
        // A supplied frame belongs to the caller and is not disposed here. Otherwise a bitmap the
        // size of the region is captured and disposed after OCR.
        Bitmap shot = frame ?? new Bitmap(region.Width, region.Height);
        try {
            if (frame == null)
                using (Graphics g = Graphics.FromImage(shot)) g.CopyFromScreen(region.Location, Point.Empty, region.Size);
            score = await ReadScore(shot);
        } finally { if (frame == null) shot.Dispose(); }
        if (score == null) { status.Text = "숙련치를 읽지 못했습니다."; return; }
        // With total 1000 and goal 45, target = 450. With 430 points, left = 20, and at 7 per
        // attempt that gives 3 attempts. Past the goal, left clamps to 0.
        int target = GoalPoints(score[1], (int)goal.Value), left = Math.Max(0, target - score[0]);
        status.Text = $"{score[0]}/{score[1]} ({Percent(score[0], score[1])}%)\n" +
            $"목표 {goal.Value}%: {target}점\n남은 점수: {left}점, 남은 횟수: {Attempts(left, (int)perAttempt.Value)}회";
    }
}
