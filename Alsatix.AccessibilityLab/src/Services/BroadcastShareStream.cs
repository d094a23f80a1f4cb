/*
 * Parses a byte stream that may be split at any point: first a fixed handshake, then frames made
 * of a kind byte, a four-byte length and a body. Handshake progress, header bytes, remaining body,
 * a partial event and a partial audio block all persist between ReadChunk calls, so one instance
 * must receive its chunks in order. Audio bodies are regrouped into fixed-size blocks for deliver,
 * and event bodies are gathered whole and decoded as UTF-8. Command writes frames in the same
 * layout.
 */
using System.Text;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// The host's command stream, reassembled from the chunks in which it arrives.
/// </summary>
internal sealed class BroadcastShareStream
{
    internal const byte Audio = (byte)'A';
    internal const byte Event = (byte)'E';
    internal const byte Ticket = (byte)'T';
    internal const byte Cleaned = (byte)'P';
    internal const byte Stop = (byte)'X';
    /// <summary>
    /// Five bytes: the kind byte, then the body length as a uint.
    /// </summary>
    private const int HeaderBytes = 1 + sizeof(uint);

    /// <summary>
    /// The largest command accepted. A larger frame is rejected rather than taken into an unbounded buffer.
    /// </summary>
    private const int MaxFrameBytes = 1024 * 1024;
    internal static ReadOnlySpan<byte> Handshake => "RYVOSHR2"u8;

    private readonly byte[] _block;
    private int _filled;
    /// <summary>
    /// Counts handshake bytes matched so far, so a handshake split over several chunks still
    /// completes.
    /// </summary>
    private int _matched;
    /// <summary>The header of the command being read, partly here before the bytes that describe it.</summary>
    private readonly byte[] _header = new byte[HeaderBytes];
    private int _headerFilled;
    /// <summary>
    /// Body bytes still expected for the current frame.
    /// </summary>
    private int _remaining;
    private byte[]? _event;
    private int _eventFilled;

    internal BroadcastShareStream(int blockBytes)
    {
        // Rejects zero, negative and non-multiple-of-four sizes before any block is allocated.
        if (blockBytes <= 0 || blockBytes % 4 != 0) throw new ArgumentOutOfRangeException(afa.dav.Bo());
        _block = new byte[blockBytes];
    }

    /// <summary>Whether the sender has sent the expected handshake.</summary>
    internal bool Ready => _matched == Handshake.Length;

    /// <summary>
    /// Reassembles from whatever chunks arrive. After the handshake each command is its kind, a length,
    /// and that many bytes: audio goes to <paramref name="deliver"/> in audio-device blocks, and the
    /// player's named event to <paramref name="onEvent"/>.
    /// </summary>
    internal bool ReadChunk(ReadOnlySpan<byte> chunk, Action<byte[], int> deliver,
        Action<string>? onEvent = null)
    {
        while (!Ready && chunk.Length > 0)
        {
            // A single wrong byte returns false without resetting _matched; "RYV" followed by
            // "OSHR2" in the next call still completes the handshake.
            if (chunk[0] != Handshake[_matched]) return false;
            _matched++;
            chunk = chunk[1..];
        }

        while (chunk.Length > 0)
        {
            if (_headerFilled < HeaderBytes)
            {
                var copy = Math.Min(chunk.Length, HeaderBytes - _headerFilled);
                chunk[..copy].CopyTo(_header.AsSpan(_headerFilled));
                _headerFilled += copy;
                chunk = chunk[copy..];
                // The header is split across chunks: with 3 of 5 bytes here, the loop waits for
                // the remaining 2 in the next call.
                if (_headerFilled < HeaderBytes) break;
                var length = BitConverter.ToUInt32(_header, 1);
                // Rejects the frame before allocating, so a length above 1 MiB never reaches the
                // event buffer.
                if (length > MaxFrameBytes) return false;
                _remaining = (int)length;
                if (_header[0] == Event) { _event = new byte[_remaining]; _eventFilled = 0; }
                // An empty frame finishes at once, so an empty event reaches onEvent as an empty
                // string.
                if (_remaining == 0) { Finish(onEvent); continue; }
            }

            var take = Math.Min(chunk.Length, _remaining);
            var part = chunk[..take];
            // Bodies of the other kinds, and of unknown kinds, are consumed and dropped here;
            // Finish then only resets the header.
            if (_header[0] == Audio) Add(part, deliver);
            else if (_header[0] == Event && _event is not null)
            {
                part.CopyTo(_event.AsSpan(_eventFilled));
                _eventFilled += take;
            }
            _remaining -= take;
            chunk = chunk[take..];
            // Finish clears _headerFilled, so the next byte is read as the kind of a new frame.
            if (_remaining == 0) Finish(onEvent);
        }
        return true;
    }

    private void Finish(Action<string>? onEvent)
    {
        if (_header[0] == Event && _event is not null && onEvent is not null)
            onEvent(Encoding.UTF8.GetString(_event, 0, _eventFilled));
        _event = null;
        _headerFilled = 0;
    }

    /// <summary>
    /// Fills the block and calls deliver only when it is full, carrying a partial block across
    /// frames. With 4096-byte blocks, two 3000-byte frames deliver one block and leave 1904 bytes
    /// waiting.
    /// </summary>
    private void Add(ReadOnlySpan<byte> samples, Action<byte[], int> deliver)
    {
        while (samples.Length > 0)
        {
            var copy = Math.Min(samples.Length, _block.Length - _filled);
            samples[..copy].CopyTo(_block.AsSpan(_filled));
            _filled += copy;
            samples = samples[copy..];
            if (_filled != _block.Length) continue;
            // deliver receives the shared _block, which the next samples overwrite, so it must
            // copy anything it keeps past the call.
            deliver(_block, _filled);
            _filled = 0;
        }
    }

    /// <summary>A kind, a length, and the bytes.</summary>
    internal static byte[] Command(byte kind, ReadOnlySpan<byte> body)
    {
        var command = new byte[HeaderBytes + body.Length];
        command[0] = kind;
        // Written through BitConverter, the same byte order that ReadChunk reads with ToUInt32.
        BitConverter.TryWriteBytes(command.AsSpan(1, sizeof(uint)), (uint)body.Length);
        body.CopyTo(command.AsSpan(HeaderBytes));
        return command;
    }
}
