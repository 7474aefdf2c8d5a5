using System.Collections.Concurrent;
using Melradex.Networking;
using Xunit;

public class StubsTests
{
	// No gamer signs in here, so the network service refuses every session and Networking.Utils reports
	// each refusal through its callback, leaving no session behind.
	[Fact]
	public void NetworkingUtilsReportsRefusedSessions()
	{
		BlockingCollection<Utils.NetworkResult> results = new BlockingCollection<Utils.NetworkResult>();
		Utils.Initialize(default, 4, 1, false, false, null, null, null, results.Add, () => { }, null);

		Assert.Equal(Utils.NetworkResult.StillWorking, Utils.CreateSession());
		Assert.True(results.TryTake(out Utils.NetworkResult created, 5000));
		Assert.Equal(Utils.NetworkResult.SessionCreateError, created);

		Assert.Equal(Utils.NetworkResult.StillWorking, Utils.JoinSession());
		Assert.True(results.TryTake(out Utils.NetworkResult found, 5000));
		Assert.Equal(Utils.NetworkResult.SessionFindError, found);

		Utils.JoinInvited();
		Assert.Equal(Utils.NetworkResult.SessionJoinError, results.Take());
		Assert.False(Utils.SessionOK);
		Assert.False(Utils.IsHost);
	}
}
