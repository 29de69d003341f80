/*
 * Splits a message into MTU-sized packets, each with a 13-byte header holding a 4-byte truncated
 * HMAC-SHA256 of its payload. ParseFragment reads such packets back and rejects those whose tag
 * does not match. The header layout written by CreateFragments and read by ParseFragment must stay
 * in step. Payloads are consecutive slices of the message, so joining them by index restores it.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public class MessageFragmenter
{
    /// <summary>
    /// Header layout: client id (1), channel id (1), request id (3), fragment count (2), index (1),
    /// action (1), checksum (4).
    /// </summary>
    private const int HEADER_SIZE = 13;
    /// <summary>
    /// Sender and receiver must hold the same key bytes, or every fragment fails the check.
    /// </summary>
    private byte[] hashKey = Encoding.UTF8.GetBytes("<HMAC_KEY>");

    /// <summary>
    /// Keeps only the first 4 bytes of the 32-byte HMAC, which is what the header has room for.
    /// </summary>
    private byte[] CalculateChecksum(byte[] data, byte[] key)
    {
        using (var hmac = new HMACSHA256(key))
        {
            byte[] hash = hmac.ComputeHash(data);
            byte[] result = new byte[4];
            Array.Copy(hash, 0, result, 0, 4);
            return result;
        }
    }

    public byte[][] CreateFragments(byte[] fullMessageBytes, byte clientId, byte channelId, int requestId, byte action, int mtu)
    {
        int maxPayloadSize = mtu - HEADER_SIZE;

        if (maxPayloadSize <= 0)
        {
            Debug.LogError("Max payload size is <= 0");
            return null;
        }

        // Ceiling division: a 2500-byte message with mtu 1000 has 987-byte payloads, giving 3
        // fragments of 987, 987 and 526 bytes. An empty message gives zero fragments and an empty
        // array.
        int totalFragments = (int)Math.Ceiling((double)fullMessageBytes.Length / maxPayloadSize);
        // Capped because the fragment index is written as one byte and the loop counter is a byte.
        if (totalFragments > 255)
        {
            Debug.LogError($"Message too large, fragments ({totalFragments}) exceed 255. Increase MTU or reduce payload.");
            return null;
        }

        byte[][] result = new byte[totalFragments][];

        for (byte i = 0; i < totalFragments; i++)
        {
            int offset = i * maxPayloadSize;
            int payloadLength = Math.Min(maxPayloadSize, fullMessageBytes.Length - offset);
            byte[] payload = new byte[payloadLength];
            Buffer.BlockCopy(fullMessageBytes, offset, payload, 0, payloadLength);

            byte[] checksum = CalculateChecksum(payload, hashKey);
            byte[] packet = new byte[HEADER_SIZE + payloadLength];

            packet[0] = clientId;
            packet[1] = channelId;
            // Writes only the first three bytes BitConverter produces, the low bytes on a
            // little-endian machine, so ids above 16777215 lose their top byte.
            Buffer.BlockCopy(BitConverter.GetBytes(requestId), 0, packet, 2, 3);
            // Written as two bytes though the count never exceeds 255 here.
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)totalFragments), 0, packet, 5, 2);
            packet[7] = i;
            packet[8] = action;
            Buffer.BlockCopy(checksum, 0, packet, 9, 4);
            Buffer.BlockCopy(payload, 0, packet, HEADER_SIZE, payloadLength);

            result[i] = packet;
        }

        return result;
    }

    /// <summary>
    /// Returns false for null input, input shorter than the header, or a tag mismatch. The out
    /// values are filled before the check, so they are only meaningful when it returns true.
    /// </summary>
    public bool ParseFragment(byte[] rawFragmentBytes, out byte parsedClientId, out byte parsedChannelId, out int parsedRequestId, out int parsedTotalFragments, out byte parsedFragmentIndex, out byte parsedMessageAction, out ushort parsedChecksum, out byte[] parsedPayload)
    {
        parsedClientId = 0;
        parsedChannelId = 0;
        parsedRequestId = 0;
        parsedTotalFragments = 0;
        parsedFragmentIndex = 0;
        parsedMessageAction = 0;
        parsedChecksum = 0;
        parsedPayload = null;

        if (rawFragmentBytes == null || rawFragmentBytes.Length < HEADER_SIZE)
        {
            Debug.LogError("Fragment size is <= 0");
            return false;
        }

        parsedClientId = rawFragmentBytes[0];
        parsedChannelId = rawFragmentBytes[1];

        // The 3-byte id goes into a zeroed 4-byte buffer so its top byte reads as 0, reversing the
        // write in CreateFragments.
        byte[] temp = new byte[4];
        Buffer.BlockCopy(rawFragmentBytes, 2, temp, 0, 3);
        parsedRequestId = BitConverter.ToInt32(temp, 0);

        byte[] temp3 = new byte[2];
        Buffer.BlockCopy(rawFragmentBytes, 5, temp3, 0, 2);
        parsedTotalFragments = BitConverter.ToUInt16(temp3, 0);

        parsedFragmentIndex = rawFragmentBytes[7];
        parsedMessageAction = rawFragmentBytes[8];

        byte[] receivedChecksum = new byte[4];
        Buffer.BlockCopy(rawFragmentBytes, 9, receivedChecksum, 0, 4);

        int payloadLength = rawFragmentBytes.Length - HEADER_SIZE;
        parsedPayload = new byte[payloadLength];
        Buffer.BlockCopy(rawFragmentBytes, HEADER_SIZE, parsedPayload, 0, payloadLength);

        byte[] calculatedChecksum = CalculateChecksum(parsedPayload, hashKey);

        // Compares the 4-byte tags in constant time.
        if (!CryptographicOperations.FixedTimeEquals(calculatedChecksum, receivedChecksum))
        {
            Debug.LogError($"Checksum mismatch: calculated {calculatedChecksum}, received {receivedChecksum}");
            return false;
        }

        return true;
    }
}
