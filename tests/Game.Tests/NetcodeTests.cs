using Xunit;

public class NetcodeTests
{
    [Fact]
    public void Reassembly_JoinsFragmentsInIndexOrder_IgnoringRepeatsAndStrayIndexes()
    {
        var buffer = new ReassemblyBuffer(3, 2);
        buffer.AddFragment(2, new byte[] { 5, 6 });
        buffer.AddFragment(0, new byte[] { 1, 2 });
        buffer.AddFragment(0, new byte[] { 9, 9 });
        buffer.AddFragment(3, new byte[] { 9, 9 });
        Assert.False(buffer.IsComplete);
        buffer.AddFragment(1, new byte[] { 3, 4 });
        Assert.True(buffer.IsComplete);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, buffer.GetFullMessage());
    }
}
