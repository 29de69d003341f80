using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class NetcodeTests
{
    [Fact]
    public void Match_ConnectsAndStarts_SpawningThePlayerAndItsTower()
    {
        using var game = new Harness();
        game.StartMatch();
        string shown = game.Show();
        Assert.Contains("player 1 TeamA (-20.0, 0.0, 0.0) health 150", shown);
        Assert.Contains("tower 1 Cheif TeamA", shown);
        Assert.Contains("text clientIdText: 1", shown);
        Assert.Contains("text categoryText: Cheif", shown);
        Assert.Contains("client 1 udp: SendPing", game.ServerLog);
        Assert.Contains("client 1 tcp: Ready", game.ServerLog);

        float sun = GameObject.Find("Directional Light").transform.eulerAngles.x;
        game.Host.RunFor(1);
        // After one second the light's x angle has fallen by at least 0.1 from its starting value
        // and is still not below 49.
        Assert.InRange(GameObject.Find("Directional Light").transform.eulerAngles.x, 49f, sun - 0.1f);
        // A second in, past the first latency check and any tick it still lags, the timer counts from the server's tick.
        Assert.Matches("text gameOverTimer: Game Over in: 09:5\\d", game.Show());
    }

    [Fact]
    public void Latency_IsCheckedEverySecond_ShowingThePing_AndTheTickFollowsTheServer()
    {
        using var game = new Harness();
        game.StartMatch();
        game.UntilShown(" ms");
        Assert.Matches("text pingText \\((green|yellow|red)\\): \\d+ ms", game.Show());
        Assert.Contains("client 1 udp: LatencyCheck", game.ServerLog);
        // A slow frame loses ticks until the next check puts them right.
        game.Until(() => System.Math.Abs(PingController.Instance.CurrentTick - game.MatchServer.ServerTick) <= 15, 3);
    }

    [Fact]
    public void ADatagramSealedWithAnotherKey_IsDropped_AndTheSessionGoesOn()
    {
        using var game = new Harness();
        game.StartMatch();
        // The receiving UdpClient is a private field, so it is read by reflection to find the
        // local port to send to.
        var socket = Harness.Field<UdpClient>(ClientBehaviour.Instance, "UdpReceiverClient");
        byte[] datagram = new byte[1047];
        datagram[0] = 1;
        datagram[5] = 1;
        byte[] nonce = new byte[12];
        System.Array.Copy(datagram, nonce, 7);
        nonce[7] = 1;
        // The datagram is sealed with a key of 32 'k' characters, which is not the session's key,
        // so the game's tag check must fail.
        new AesGcmHelper(Encoding.UTF8.GetBytes(new string('k', 32))).Encrypt(new byte[1024], nonce, datagram, 0, 7, datagram, 7);
        using (var sender = new UdpClient())
            sender.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)socket.Client.LocalEndPoint).Port));
        game.Until(() => game.Log.Contains("GCM auth failed"));

        // A proper UDP push that arrives afterwards still reaches the UI, showing that the session
        // survived.
        game.Push("1 PlayerSpirit {\"clientId\":1,\"spirit\":70} --udp");
        game.UntilShown("text spiritText: 70");
    }

    [Fact]
    public void Reassembly_JoinsFragmentsInIndexOrder_IgnoringRepeatsAndStrayIndexes()
    {
        var buffer = new ReassemblyBuffer(3, 2);
        buffer.AddFragment(2, new byte[] { 5, 6 });
        buffer.AddFragment(0, new byte[] { 1, 2 });
        // A repeat of index 0 with different bytes is dropped, so the first copy is kept.
        buffer.AddFragment(0, new byte[] { 9, 9 });
        // Index 3 lies past the last index of a three-fragment buffer and is dropped.
        buffer.AddFragment(3, new byte[] { 9, 9 });
        Assert.False(buffer.IsComplete);
        buffer.AddFragment(1, new byte[] { 3, 4 });
        Assert.True(buffer.IsComplete);
        // The fragments are joined in index order 0, 1, 2 whatever their arrival order, giving the
        // bytes 1 to 6.
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, buffer.GetFullMessage());
    }
}
