// Stand-in for the Xbox 360 Thread.SetProcessorAffinity, which exists only in the Xbox .NET Compact
// Framework: the operating system places threads here, so pinning a thread to a hardware thread is
// left to it.
using System.Threading;

namespace Melradex
{
	public static class ProcessorAffinity
	{
		public static void SetProcessorAffinity(this Thread thread, int hardwareThread) { }
	}
}
