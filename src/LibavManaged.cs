/*
 * Wraps one native libav handle and forwards every public call to LibavNative with that handle;
 * GetFrameData copies the native frame buffer into a managed array, and Dispose frees the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace IcarosExtractEngine {
    public unsafe class LibavManaged : IDisposable {
        /// <summary>
        /// The handle is allocated during field initialization, so each instance owns one from
        /// construction.
        /// </summary>
        unsafe Libav* libav = LibavNative.@new();
        unsafe void DeleteLibav() {
            LibavNative.delete(libav);
        }
        public int OpenFile(string path) {
            return LibavNative.OpenFile(libav, path);
        }
        public int ExtractFrame(long timestamp, int maxThumbSize) {
            return LibavNative.ExtractFrame(libav, timestamp, maxThumbSize);
        }
        /// <summary>
        /// C# overload resolution picks this int version for an int argument, so ExtractFrame(5,
        /// 256) lands here while ExtractFrame(5L, 256) takes the long timestamp version.
        /// </summary>
        public int ExtractFrame(int offset, int maxThumbSize) {
            return LibavNative.ExtractFrame(libav, offset, maxThumbSize);
        }
        public void CloseFile() {
            LibavNative.CloseFile(libav);
        }
        public long GetDuration() {
            return LibavNative.GetDuration(libav);
        }
        public int GetWidth() {
            return LibavNative.GetWidth(libav);
        }
        public int GetHeight() {
            return LibavNative.GetHeight(libav);
        }
        public int GetFrameDataLength() {
            return LibavNative.GetFrameDataLength(libav);
        }
        public byte[] GetFrameData() {
            // The array is sized from the native length, and the copy asks for that length again.
            var data = new byte[LibavNative.GetFrameDataLength(libav)];
            Marshal.Copy(new IntPtr(LibavNative.GetFrameData(libav)), data, 0, LibavNative.GetFrameDataLength(libav));
            return data;
        }
        public void SetSeekFlags(int flags) {
            LibavNative.SetSeekFlags(libav, flags);
        }
        protected virtual void Dispose(bool disposing) {
            // The native handle is released only on the explicit Dispose path.
            if (disposing) {
                LibavNative.delete(libav);
                libav = null;
            }
        }
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
