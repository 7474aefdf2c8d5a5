using Melradex.Racing;

namespace Racing3
{
	public class Racing3 : RacingGame
	{
		public Racing3() : base(null) { }
	}
}
