/*
 * Acts as the client end of a named pipe: it opens an asynchronous two-way stream and, after
 * connecting, passes itself to the reader-start callback supplied by the caller.
 */
using System;
using System.IO.Pipes;
using AlvaNex.Class;

namespace Dalvavio.Core.Pipes
{
	public class ClientPipe : BasicPipe
	{
		protected NamedPipeClientStream clientPipeStream;

		public ClientPipe(string serverName, string pipeName, Action<BasicPipe> asyncReaderStart)
		{
			Log.Debug($"ClientPipe.ClientPipe({pipeName})");
			this.asyncReaderStart = asyncReaderStart;
			clientPipeStream = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
			pipeStream = clientPipeStream;
		}

		public void Connect()
		{
			Log.Debug("ClientPipe.Connect()");
			// Waits at most 100 ms; a timeout throws, so the reader callback runs only after a
			// successful connect.
			clientPipeStream.Connect(100);
			asyncReaderStart(this);
		}
	}
}
