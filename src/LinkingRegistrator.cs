/*
 * Keeps a static stack of ViewFrameLinker objects and exposes the top one as CurrentLinker. A
 * StackRegistration pushes its linker when it is constructed and pops it on Dispose, so
 * registrations are meant to be scoped with using and released in reverse order.
 */
using AndroidX.Fragment.App;
using System;
using System.Collections.Generic;
using static SolmeTix.Extended.Android.LinkingRegistrator;

namespace SolmeTix.Extended.Android
{
	public static class LinkingRegistrator
	{
		private static readonly Stack<ViewFrameLinker> _linkerStack = new Stack<ViewFrameLinker>();

		public static ViewFrameLinker CurrentLinker { get; private set; }

		public class StackRegistration : IDisposable
		{
			public StackRegistration(ViewFrameLinker linker)
			{
				PushLinker(linker);
			}

			~StackRegistration() => Dispose(false);

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Only an explicit Dispose pops the linker; the finalizer path does nothing. Disposing
			/// the same registration twice pops twice.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if(disposing)
				{
					PopLinker();
				}
			}
		}

		#region Private Methods

		private static void PushLinker(ViewFrameLinker linker)
		{
			_linkerStack.Push(linker);
			CurrentLinker = linker;
		}

		private static void PopLinker()
		{
			_linkerStack.Pop();

			if(_linkerStack.Count == 0)
			{
				CurrentLinker = null;
				return;
			}

			CurrentLinker = _linkerStack.Peek();
		}

		#endregion
	}
}
