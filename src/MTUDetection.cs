using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public class MTUDetection
{
    public int EstimatedMTU { get; private set; } = -1;
    private readonly IPEndPoint serverEndpoint;
    private readonly UdpClient udpClient;

    public MTUDetection(UdpClient udpClient, IPEndPoint serverEndpoint)
    {
        this.udpClient = udpClient;
        this.serverEndpoint = serverEndpoint;
    }

    /// <summary>
    /// Binary search for the largest datagram size in [initialMTU, maxMTU). Only a local
    /// SocketException marks a size as too large, and no reply is awaited. The call blocks:
    /// 576..500000 takes about 19 probes, roughly 1.9 s at 100 ms each.
    /// </summary>
    public int DetectMTUAsync(int initialMTU = 576, int maxMTU = 500000, int delayMs = 100)
    {
        int low = initialMTU;
        int high = maxMTU;

        // If initialMTU >= maxMTU nothing is sent and the result is maxMTU - 1.
        while (low < high)
        {
            int mtu = (low + high) / 2;
            byte[] payload = new byte[mtu];
            for (int i = 0; i < mtu; i++) payload[i] = 0xFF;

            bool success = true;
            try
            {
                udpClient.Send(payload, payload.Length, serverEndpoint);
            }
            catch (SocketException ex)
            {
                // Too large, likely dropped due to fragmentation failure
                Console.WriteLine($"SocketException at {mtu}: {ex.Message}");
                success = false;
            }

            // This blocks the calling thread for delayMs on every probe.
            Task.Delay(delayMs).Wait(); // Give time for any ICMP response

            if (success)
            {
                low = mtu + 1;
            }
            else
            {
                high = mtu;
            }
        }

        // high is the smallest size that failed (or was never tried), so the largest that worked is one less.
        EstimatedMTU = high - 1;
        Console.WriteLine("Estimated MTU: " + EstimatedMTU);
        return EstimatedMTU;
    }
}
