/*
 * Audio format constants the import task applies to transcoded tracks.
 */
namespace Stop_Motion_Studio.FrameEditor.Audio;

internal class CAAudioConfiguration
{
    public const int SampleRate = 44100;
    public const int BitsPerSample = 16;
    public const int Channels = 2;
}
