using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using AlvaNex.Class;

namespace Dalvavio.Core.Pipes
{
	/// <summary>
	/// Common part of the client and the server pipe. A string travels as its UTF-8 length in four
	/// bytes followed by its UTF-8 bytes, the same in both directions.
	/// </summary>
	public abstract class BasicPipe
	{
		protected PipeStream pipeStream;
		protected Action<BasicPipe> asyncReaderStart;

		private readonly object writeLock = new object();

		public event EventHandler<PipeEventArgs> DataReceived;
		public event EventHandler<EventArgs> PipeClosed;

		public bool IsConnected => pipeStream != null && pipeStream.IsConnected;

		/// <summary>
		/// Reads strings until the other side closes the pipe or the stream is closed here, then
		/// raises PipeClosed once. Handlers run on a pool thread, not on the caller's.
		/// </summary>
		public async void StartStringReaderAsync()
		{
			try
			{
				var length = new byte[4];
				while (await ReadExactAsync(length).ConfigureAwait(false))
				{
					var data = new byte[BitConverter.ToInt32(length, 0)];
					if (!await ReadExactAsync(data).ConfigureAwait(false))
						break;
					DataReceived?.Invoke(this, new PipeEventArgs(Encoding.UTF8.GetString(data)));
				}
			}
			catch (Exception e)
			{
				// A closed or broken stream ends the reader like a clean close does.
				Log.Debug($"BasicPipe reader stopped: {e.Message}");
			}
			PipeClosed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// False when the pipe ends before the buffer is full.
		/// </summary>
		private async Task<bool> ReadExactAsync(byte[] buffer)
		{
			int offset = 0;
			while (offset < buffer.Length)
			{
				int read = await pipeStream.ReadAsync(buffer, offset, buffer.Length - offset).ConfigureAwait(false);
				if (read == 0)
					return false;
				offset += read;
			}
			return true;
		}

		/// <summary>
		/// Length and text go out in one write, so in message mode a string is one message. The
		/// lock keeps strings written from several threads whole.
		/// </summary>
		public void WriteString(string str)
		{
			var data = Encoding.UTF8.GetBytes(str);
			var message = new byte[data.Length + 4];
			BitConverter.GetBytes(data.Length).CopyTo(message, 0);
			data.CopyTo(message, 4);
			lock (writeLock)
			{
				pipeStream.Write(message, 0, message.Length);
				pipeStream.Flush();
			}
		}

		/// <summary>
		/// Lets the other side read what was written, then closes the pipe.
		/// </summary>
		public void Close()
		{
			if (IsConnected)
				pipeStream.WaitForPipeDrain();
			pipeStream.Close();
		}

		/// <summary>
		/// Closes the pipe at once, for a pipe whose other side is already gone.
		/// </summary>
		public void Destroy()
		{
			pipeStream.Dispose();
		}
	}
}
