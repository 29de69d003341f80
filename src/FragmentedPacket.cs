/*
 * Collects the byte fragments of one request until every index from 0 to TotalFragments-1 has
 * arrived, then joins them in index order. AddFragment stores each payload once, tracks the count
 * and summed length, and reports completion. ReconstructRawBytes uses those totals to size and
 * fill the result. LastUpdated is refreshed on every add, including rejected ones.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;

public class FragmentedPacket
{
    public byte[][] receivedFragments; // Holds the fragments of the packet
    public int RequestId { get; private set; }
    public byte TotalFragments { get; private set; }
    public int ReceivedFragmentsCount { get; private set; }
    public int CurrentTotalLength { get; private set; }
    public DateTime LastUpdated { get; private set;}

    public FragmentedPacket(int requestId, byte totalFragments)
    {
        this.RequestId = requestId;
        this.TotalFragments = totalFragments;
        this.receivedFragments = new byte[totalFragments][];
        this.ReceivedFragmentsCount = 0;
        this.CurrentTotalLength = 0;
        LastUpdated = DateTime.Now;
    }

    /// <summary>
    /// Returns true only when the count reaches TotalFragments; a duplicate keeps the first
    /// payload, leaves the count unchanged and still reports the current completion state.
    /// </summary>
    public bool AddFragment(byte index, byte[] payload)
    {
        LastUpdated = DateTime.Now;
        if (index >= this.TotalFragments || index < 0)
        {
            Debug.LogError($"Invalid fragment index {index} for request {this.RequestId}");
            return false;
        }
        
        

        if (receivedFragments[index] == null)
        {
            // Stores the caller's array reference without copying it.
            receivedFragments[index] = payload;
            ReceivedFragmentsCount++;
            CurrentTotalLength += payload.Length;
        }
        else
        {
            Debug.LogError($"Duplicate fragment index {index} for request {this.RequestId}");
            Debug.LogError("DUPLICATE ----------------------*************");
        }

        return ReceivedFragmentsCount == TotalFragments;
        
    }

    // Reconstruct the original message from all fragments
    public byte[] ReconstructRawBytes()
    {
        if (this.ReceivedFragmentsCount != this.TotalFragments)
        {
            Debug.LogError($"Cannot reconstruct packet {this.RequestId}, not all fragments received");
            return null;
        }

        // Sized from the running total, so fragments of 10, 10 and 4 bytes give a 24-byte message
        // filled at offsets 0, 10 and 20.
        byte[] fullMessage = new byte[this.CurrentTotalLength];
        int offset = 0;

        for (int i = 0; i < this.TotalFragments; i++)
        {
            if (receivedFragments[i] == null)
            {
                Debug.LogError($"Fragment index {i} for request {this.RequestId} is null");
                return null;
            }
            Buffer.BlockCopy(receivedFragments[i], 0, fullMessage, offset, receivedFragments[i].Length);
            offset += receivedFragments[i].Length;
        }

        return fullMessage;
    }
}
