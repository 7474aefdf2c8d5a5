using System.Collections.Concurrent;
using Melradex.Networking;
using Xunit;

public class StubsTests
{
	// The signed-in gamer on controller one hosts a session of its own; DisposeSession ends it, and no
	// other machine's session is found.
	[Fact]
	public void NetworkingUtilsHostsAndFindsNone()
	{
		BlockingCollection<Utils.NetworkResult> results = new BlockingCollection<Utils.NetworkResult>();
		Utils.Initialize(default, 4, 1, false, false, null, null, null, results.Add, () => { }, null);

		Assert.Equal(Utils.NetworkResult.StillWorking, Utils.CreateSession());
		Assert.True(results.TryTake(out Utils.NetworkResult created, 5000));
		Assert.Equal(Utils.NetworkResult.CreatedOK, created);
		Assert.True(Utils.SessionOK);
		Assert.True(Utils.IsHost);
		Utils.DisposeSession();
		Assert.False(Utils.SessionOK);

		Assert.Equal(Utils.NetworkResult.StillWorking, Utils.JoinSession());
		Assert.True(results.TryTake(out Utils.NetworkResult found, 5000));
		Assert.Equal(Utils.NetworkResult.NoSession, found);
	}
}
