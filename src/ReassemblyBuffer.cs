using System;

/// <summary>
/// Collects the decrypted blocks of one UDP message until every index has arrived.
/// </summary>
public class ReassemblyBuffer
{
    private readonly byte[][] blocks;
    private readonly int blockSize;
    private int received;

    public ReassemblyBuffer(int totalPackets, int blockSize)
    {
        blocks = new byte[totalPackets][];
        this.blockSize = blockSize;
    }

    public bool IsComplete => received == blocks.Length;

    /// <summary>
    /// A repeated or out-of-range index is ignored.
    /// </summary>
    public void AddFragment(int index, byte[] block)
    {
        if (index < 0 || index >= blocks.Length || blocks[index] != null) return;
        blocks[index] = block;
        received++;
    }

    /// <summary>
    /// The blocks joined in index order.
    /// </summary>
    public byte[] GetFullMessage()
    {
        byte[] message = new byte[blocks.Length * blockSize];
        for (int i = 0; i < blocks.Length; i++)
            Buffer.BlockCopy(blocks[i], 0, message, i * blockSize, Math.Min(blocks[i].Length, blockSize));
        return message;
    }
}
