/*
 * Wraps the ffprobe and ffmpeg command-line tools behind a C-style API over a natively allocated
 * struct. OpenFile reads the duration in microseconds and keeps the path as UTF-8 in co-task
 * memory. ExtractFrame decodes one frame, scaled to fit a square box, as an RGBA PAM image and
 * copies its pixels into a co-task buffer that the getters expose. CloseFile frees both buffers
 * but keeps seekFlags, so flags outlive reopening.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace IcarosExtractEngine;

public unsafe struct Libav {
    public nint path, frame;
    public long duration;
    public int width, height, length, seekFlags;
}

public static unsafe class LibavNative {
    /// <summary>
    /// Zeroed memory lets the first OpenFile call CloseFile without freeing anything, since
    /// FreeCoTaskMem ignores zero.
    /// </summary>
    public static Libav* @new() => (Libav*)NativeMemory.AllocZeroed((nuint)sizeof(Libav));
    public static void delete(Libav* libav) {
        if (libav != null) CloseFile(libav);
        NativeMemory.Free(libav);
    }
    public static int OpenFile(Libav* libav, string path) {
        CloseFile(libav);
        var seconds = Run("ffprobe", $"-v quiet -show_entries format=duration -of csv=p=0 \"{path}\"");
        // Empty output means ffprobe printed no duration, for example for a missing file.
        if (seconds == "") return -1;
        // Seconds to six places: without the point, microseconds.
        libav->duration = long.Parse(seconds.Replace(".", ""));
        libav->path = Marshal.StringToCoTaskMemUTF8(path);
        return 0;
    }
    public static int ExtractFrame(Libav* libav, long timestamp, int maxThumbSize) {
        // Bit 4 of seekFlags becomes the 0 or 1 passed to -seek2any, e.g. flags 4 gives 1.
        var pam = Run("ffmpeg", $"-v quiet -seek2any {(libav->seekFlags & 4) / 4} -ss {timestamp}us -i \"{Marshal.PtrToStringUTF8(libav->path)}\" -frames:v 1 -vf scale={maxThumbSize}:{maxThumbSize}:force_original_aspect_ratio=decrease -pix_fmt rgba -c:v pam -f image2pipe -");
        if (pam == "") return -1;
        // A PAM header such as "P7\nWIDTH 32\nHEIGHT 24" splits into tokens whose third and fifth
        // entries are width and height.
        var header = pam.Split('\n', ' ');
        libav->width = int.Parse(header[2]);
        libav->height = int.Parse(header[4]);
        libav->length = libav->width * libav->height * 4;
        Marshal.FreeCoTaskMem(libav->frame);
        libav->frame = Marshal.AllocCoTaskMem(libav->length);
        // Latin1 maps each byte to one char, so the pixels are the last length chars, skipping the
        // header.
        Marshal.Copy(Encoding.Latin1.GetBytes(pam), pam.Length - libav->length, libav->frame, libav->length);
        return 0;
    }
    public static int ExtractFrame(Libav* libav, int offset, int maxThumbSize) =>
        ExtractFrame(libav, libav->duration / 100 * offset, maxThumbSize);
    public static void CloseFile(Libav* libav) {
        Marshal.FreeCoTaskMem(libav->path);
        Marshal.FreeCoTaskMem(libav->frame);
        *libav = new Libav { seekFlags = libav->seekFlags };
    }
    public static long GetDuration(Libav* libav) => libav->duration;
    public static int GetWidth(Libav* libav) => libav->width;
    public static int GetHeight(Libav* libav) => libav->height;
    public static int GetFrameDataLength(Libav* libav) => libav->length;
    public static byte* GetFrameData(Libav* libav) => (byte*)libav->frame;
    public static void SetSeekFlags(Libav* libav, int flags) => libav->seekFlags = flags;
    static string Run(string program, string arguments) => Process.Start(new ProcessStartInfo(program, arguments)
        { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.Latin1 }).StandardOutput.ReadToEnd();
}
