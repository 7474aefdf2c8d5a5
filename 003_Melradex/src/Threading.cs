using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex.Threading
{
	public class ManagedThread
	{
		public ManagedThread(int affinity) { }
		public void AddTask(ThreadTask task) { throw new NotImplementedException(); }
	}
	public class ThreadTask
	{
		public ThreadTask(ThreadTaskDelegate callback) { }
	}
	public delegate void ThreadTaskDelegate();
}
