// Stand-in for the Windows OCR API, which only Windows has: the members of Windows.Storage,
// Windows.Graphics.Imaging and Windows.Media.Ocr that Tracker.ReadScore calls. Recognition is handed
// to tesseract-ocr with its Korean data.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.Storage {
    public enum FileAccessMode { Read }

    public sealed class StorageFile {
        readonly string path;
        StorageFile(string path) { this.path = path; }
        public static Task<StorageFile> GetFileFromPathAsync(string path) => Task.FromResult(new StorageFile(path));
        /// <summary>
        /// The mode is ignored and the file is always opened read-only.
        /// </summary>
        public Task<Stream> OpenAsync(FileAccessMode mode) => Task.FromResult<Stream>(File.OpenRead(path));
    }
}

namespace Windows.Graphics.Imaging {
    public sealed class BitmapDecoder {
        readonly Stream stream;
        BitmapDecoder(Stream stream) { this.stream = stream; }
        public static Task<BitmapDecoder> CreateAsync(Stream stream) => Task.FromResult(new BitmapDecoder(stream));
        public Task<SoftwareBitmap> GetSoftwareBitmapAsync() => Task.FromResult(new SoftwareBitmap { Pixels = new Bitmap(stream) });
    }

    public sealed class SoftwareBitmap : IDisposable {
        internal Bitmap Pixels;
        public void Dispose() => Pixels.Dispose();
    }
}

namespace Windows.Media.Ocr {
    public sealed class OcrEngine {
        /// <summary>
        /// Always returns an engine here, unlike Windows, which returns null when no user profile
        /// language supports OCR.
        /// </summary>
        public static OcrEngine TryCreateFromUserProfileLanguages() => new OcrEngine();

        public async Task<OcrResult> RecognizeAsync(Graphics.Imaging.SoftwareBitmap bitmap) {
            var start = new ProcessStartInfo("tesseract", "stdin stdout -l kor+eng") {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using (var process = Process.Start(start)) {
                bitmap.Pixels.Save(process.StandardInput.BaseStream, ImageFormat.Png);
                process.StandardInput.Close();
                string text = await process.StandardOutput.ReadToEndAsync();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException("tesseract failed");
                return new OcrResult { Lines = text.Split('\n').Select(line => new OcrLine { Text = line }).ToArray() };
            }
        }
    }

    public sealed class OcrResult { public OcrLine[] Lines { get; internal set; } }

    public sealed class OcrLine { public string Text { get; internal set; } }
}
