/*
 * Accepts a picture only if it is 24 to 2,000,000 bytes long and starts with the expected two
 * bytes, and returns a fresh copy of it.
 */
namespace Alsatix.AccessibilityLab.Services;

/// <summary>Shared rules for chat pictures.</summary>
public static class SharedPhotoEncoding
{
    public static byte[] Normalize(byte[] data)
    {
        try
        {
            if (data.Length is > 2_000_000 or < 24 ||
                data[0] != 137 || data[1] != 80)
                throw new InvalidDataException();
            return [.. data];
        }
        finally
        {
            // Runs even when the check throws, so the caller's array is always zeroed and must not
            // be reused.
            Array.Clear(data);
        }
    }
}
