namespace Alsatix.AccessibilityLab.Services;

/// Native shell failures arrive as ordinary text before the capsule begins. This parser accepts only
/// the complete raw header, and the complete header may span callbacks before fixed-size PCM blocks.
internal sealed class BroadcastShareStream
{
    private readonly byte[] _block;
    private int _filled;
    private int _matched;

    /// Eight-byte raw stream identity.
    internal static System.ReadOnlySpan<byte> Handshake => "RYVOSHR1"u8;

    internal BroadcastShareStream(int blockBytes)
    {
        if (blockBytes <= 0 || blockBytes % 4 != 0)
            throw new System.ArgumentOutOfRangeException(Text.cM);
        _block = new byte[blockBytes];
    }

    /// True once the complete handshake has been matched.
    internal bool Ready => _matched == Handshake.Length;

    internal bool Feed(System.ReadOnlySpan<byte> data,
        System.Action<byte[], int> deliver)
    {
        while (!Ready && data.Length > 0)
        {
            if (data[0] != Handshake[_matched]) return false;
            _matched++;
            data = data[1..];
        }

        while (data.Length > 0)
        {
            var taken = System.Math.Min(data.Length, _block.Length - _filled);
            data[..taken].CopyTo(_block.AsSpan(_filled));
            _filled += taken;
            data = data[taken..];
            if (_filled == _block.Length)
            {
                deliver(_block, _filled);
                _filled = 0;
            }
        }

        return true;
    }
}
