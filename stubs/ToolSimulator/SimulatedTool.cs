// Stands in for the torque tool: what the simulated tool of every family shares.
using InsightConnect.Common.Extensions;

namespace ToolSimulator;

/// <summary>
/// A simulated tool: cuts the bytes the app writes into requests and answers each one from the tool's own store.
/// </summary>
internal abstract class SimulatedTool
{
    private readonly List<byte> _received = [];
    private DateTime _lastReceived;

    /// <summary>
    /// The tool's clock, as the app last set it.
    /// </summary>
    protected DateTime Now => DateTime.Now + ClockOffset;

    protected TimeSpan ClockOffset { get; set; }

    public IReadOnlyList<byte[]> Receive(byte[] chunk)
    {
        // What is left of a request after the line went quiet is dropped.
        if (DateTime.UtcNow - _lastReceived > TimeSpan.FromMilliseconds(500))
            _received.Clear();
        _lastReceived = DateTime.UtcNow;
        _received.AddRange(chunk);

        List<byte[]> replies = [];
        for (int length; _received.Count > 0 && (length = GetRequestLength(_received)) != 0;)
        {
            if (length < 0)
            {
                _received.RemoveAt(0);
                continue;
            }

            var request = _received.Take(length).ToArray();
            _received.RemoveRange(0, length);
            if (Answer(request) is { } reply)
                replies.Add(reply);
        }
        return replies;
    }

    /// <summary>
    /// The cycle result the tool sends after a tightening; it is also kept in the tool's cycle log.
    /// </summary>
    public abstract byte[] PushEor(bool isPass);

    /// <summary>
    /// False where the family keeps no such flag.
    /// </summary>
    public abstract bool SetControllerPaired(bool isPaired);

    /// <summary>
    /// Null turns the passcode off. False where the family keeps no passcode.
    /// </summary>
    public abstract bool SetPasscode(string? passcode);

    /// <summary>
    /// Length of the request at the start of <paramref name="received"/>: 0 while it is incomplete, -1 when no
    /// request starts there.
    /// </summary>
    protected abstract int GetRequestLength(List<byte> received);

    /// <summary>
    /// The reply, or null for a request the tool does not answer.
    /// </summary>
    protected abstract byte[]? Answer(byte[] request);

    /// <summary>
    /// Checks a flash image (firmware or certificate) written to the tool: it must be complete and its bytes must add up
    /// to the checksum the app gave. Returns whether it passed and, for a firmware image (the marker 8 at byte 27), the version it brings
    /// (bytes 36 to 39).
    /// </summary>
    protected static (bool IsValid, Version? Version) CheckImage(byte[] image, ushort checksum, int pageCount, bool isComplete = true)
    {
        var isValid = isComplete && (ushort)image.Sum(b => b) == checksum;
        Console.WriteLine($"image: {pageCount} pages, checksum {(isValid ? "valid" : "invalid")}");
        var isFirmware = isValid && image.Length >= 40 && image.GetValue<uint>(27, 4) == 8;
        return (isValid, isFirmware ? image.GetValue<Version>(36, 4) : null);
    }
}
