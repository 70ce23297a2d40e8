using System;
using System.Collections.Generic;
using System.Text;

namespace ControlCenter.Helper.Communication.Usb;

/// <summary>
/// Parses HTTP-style request lines sent over USB / interrupt IN notification reports.
/// </summary>
/// <remarks>
/// The payload reuses the HTTP message shape already modeled by
/// <see cref="Endpoint{T}"/>, for example:
/// <code>PUT /obvoto/lights/settings {"brightness":23,"temperature":3010}</code>
/// </remarks>
public static class UsbNotificationParser
{
    /// <summary>
    /// Joins the packets into one UTF-8 string and parses it as "METHOD /obvoto/path body"; null or
    /// empty input returns false.
    /// </summary>
    public static bool TryParse(IReadOnlyList<UsbPacket> packets, out string relativePath, out string body)
    {
        relativePath = string.Empty;
        body = string.Empty;

        if (packets == null || packets.Count == 0)
        {
            return false;
        }

        // Leading whitespace is not trimmed on this path, so a payload starting with a space fails
        // the method check.
        return TryParseCommand(GetCombinedPayloadString(packets).AsSpan(), out _, out relativePath, out body);
    }

    public static bool TryParse(string payload, out string relativePath, out string body)
    {
        relativePath = string.Empty;
        body = string.Empty;

        if (string.IsNullOrWhiteSpace(payload))
        {
            return false;
        }

        // Leading whitespace is trimmed so padded text still finds the method at index 0.
        return TryParseCommand(payload.AsSpan().TrimStart(), out _, out relativePath, out body);
    }

    public static bool TryGetRelativePath(string payload, out string relativePath)
    {
        relativePath = string.Empty;

        if (string.IsNullOrWhiteSpace(payload))
        {
            return false;
        }

        return TryParseCommand(payload.AsSpan().TrimStart(), out _, out relativePath, out _);
    }

    /// <summary>
    /// Accepts only GET, PUT or POST followed by a path starting with "/obvoto/"
    /// (case-insensitive); any other shape returns false with all outputs empty.
    /// </summary>
    private static bool TryParseCommand(ReadOnlySpan<char> payload, out string method, out string relativePath, out string body)
    {
        method = string.Empty;
        relativePath = string.Empty;
        body = string.Empty;

        if (payload.IsEmpty)
        {
            return false;
        }

        int methodTerminatorIndex = payload.IndexOf(' ');
        // Zero means the payload starts with a space and -1 means there is no space, so either way
        // no method can be split off.
        if (methodTerminatorIndex <= 0)
        {
            return false;
        }

        ReadOnlySpan<char> parsedMethod = payload[..methodTerminatorIndex];
        if (!MatchesAsciiIgnoreCase(parsedMethod, "GET") &&
            !MatchesAsciiIgnoreCase(parsedMethod, "PUT") &&
            !MatchesAsciiIgnoreCase(parsedMethod, "POST"))
        {
            return false;
        }

        // Extra spaces between method and path are skipped, so "PUT   /obvoto/x" still parses.
        ReadOnlySpan<char> remaining = payload[(methodTerminatorIndex + 1)..].TrimStart();
        if (remaining.IsEmpty)
        {
            return false;
        }

        int relativePathTerminatorIndex = remaining.IndexOf(' ');
        ReadOnlySpan<char> parsedRelativePath;
        ReadOnlySpan<char> parsedBody;

        // A request with no body, such as "GET /obvoto/lights", ends up with an empty body.
        if (relativePathTerminatorIndex < 0)
        {
            parsedRelativePath = remaining.TrimEnd();
            parsedBody = default;
        }
        else
        {
            parsedRelativePath = remaining[..relativePathTerminatorIndex].TrimEnd();
            // The body is everything after the first space following the path, so a JSON body may
            // itself contain spaces.
            parsedBody = remaining[(relativePathTerminatorIndex + 1)..].Trim();
        }

        if (!StartsWithAsciiIgnoreCase(parsedRelativePath, "/obvoto/"))
        {
            return false;
        }

        method = parsedMethod.ToString();
        relativePath = parsedRelativePath.ToString();
        body = parsedBody.ToString();
        return true;
    }

    private static string GetCombinedPayloadString(IReadOnlyList<UsbPacket> packets)
    {
        // Single-packet payloads can be decoded directly, otherwise we combine the
        // packets in list order to recover the original HTTP-style request line.
        if (packets.Count == 1)
        {
            // Shortcut that avoids copying; it gives the same result as the joining path below.
            return packets[0].GetStringPayload();
        }

        int totalPayloadLength = 0;
        foreach (UsbPacket packet in packets)
        {
            totalPayloadLength += packet.GetPayload().Length;
        }

        byte[] payloadBytes = new byte[totalPayloadLength];
        int offset = 0;
        foreach (UsbPacket packet in packets)
        {
            ReadOnlySpan<byte> packetPayload = packet.GetPayload();
            packetPayload.CopyTo(new Span<byte>(payloadBytes, offset, packetPayload.Length));
            offset += packetPayload.Length;
        }

        return Encoding.UTF8.GetString(payloadBytes);
    }

    /// <summary>
    /// Compares the full length with invariant upper-casing, so "get" matches "GET" but "GETX" does
    /// not.
    /// </summary>
    private static bool MatchesAsciiIgnoreCase(ReadOnlySpan<char> value, string expected)
    {
        if (value.Length != expected.Length)
        {
            return false;
        }

        for (int index = 0; index < value.Length; index++)
        {
            if (char.ToUpperInvariant(value[index]) != char.ToUpperInvariant(expected[index]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Prefix-only comparison; a value exactly equal to the prefix, such as "/obvoto/", still
    /// passes.
    /// </summary>
    private static bool StartsWithAsciiIgnoreCase(ReadOnlySpan<char> value, string expectedPrefix)
    {
        if (value.Length < expectedPrefix.Length)
        {
            return false;
        }

        for (int index = 0; index < expectedPrefix.Length; index++)
        {
            if (char.ToUpperInvariant(value[index]) != char.ToUpperInvariant(expectedPrefix[index]))
            {
                return false;
            }
        }

        return true;
    }
}
