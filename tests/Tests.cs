#:project ../src
using IcarosExtractEngine;
int passed = 0, failed = 0;
void Check(bool ok) => _ = ok ? passed++ : failed++;
using var libav = new LibavManaged();
// Byte 2 is the blue channel of the first RGBA pixel.
bool Blue() => libav.GetFrameData()[2] > 200;
Check(libav.OpenFile("tests/clip.mp4") == 0 && libav.GetDuration() == 2000000);
Check(libav.ExtractFrame(1700000L, 32) == 0 && libav.GetWidth() == 32 && libav.GetHeight() == 24 && Blue());
// 90% of the 2000000 µs clip; 16x12 keeps the 32x24 aspect.
Check(libav.ExtractFrame(90, 16) == 0 && libav.GetFrameDataLength() == 16 * 12 * 4 && Blue());
libav.SetSeekFlags(4);
Check(libav.ExtractFrame(1700000L, 32) == 0 && !Blue());
libav.CloseFile();
Check(libav.ExtractFrame(1700000L, 32) < 0 && libav.OpenFile("tests/none.mp4") < 0);
Console.WriteLine($"{passed} passed, {failed} failed");
return failed;
