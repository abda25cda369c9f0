using System;
using System.IO.Pipes;
using AlvaNex.Class;

namespace Dalvavio.Core.Pipes
{
	public class ServerPipe : BasicPipe
	{
		protected NamedPipeServerStream serverPipeStream;

		protected string PipeName { get; set; }

		public event EventHandler<EventArgs> Connected;

		public ServerPipe(string pipeName, Action<BasicPipe> asyncReaderStart)
		{
			this.asyncReaderStart = asyncReaderStart;
			PipeName = pipeName;
			// The system may create as many instances as it allows, and message mode keeps each
			// write as one unit for the reader.
			serverPipeStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
			pipeStream = serverPipeStream;
			serverPipeStream.BeginWaitForConnection(PipeConnected, null);
		}

		protected void PipeConnected(IAsyncResult ar)
		{
			// EndWaitForConnection throws if the wait failed or the stream was closed; this
			// callback runs on the thread pool, so the wait just ends and neither Connected nor
			// the reader runs.
			try
			{
				serverPipeStream.EndWaitForConnection(ar);
			}
			catch
			{
				return;
			}
			this.Connected?.Invoke(this, new EventArgs());
			asyncReaderStart(this);
		}
	}
}
