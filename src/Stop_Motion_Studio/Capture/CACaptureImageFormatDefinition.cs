/*
 * Names six image file formats as an enum nested in an otherwise empty class.
 */
#nullable disable
namespace Stop_Motion_Studio.Capture
{
  public class CACaptureImageFormatDefinition
  {
    public enum CACaptureImageFormat
    {
      JPEG,
      HEIC,
      PNG,
      TIFF,
      RAW,
      AppleProRAW,
    }
  }
}
