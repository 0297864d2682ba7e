using System;
using System.Linq;

namespace Agilent.SS.Host.Compact.Rpc
{
	/// <summary>
	/// Every bool method reports success; callers should check it before using out values.
	/// </summary>
	interface IRpcTransport : IDisposable
	{
		//
		// Client. Each method returns 'true' if successful, and 'false' if failed
		//

		// Requests a connection to the server. Returns immediately. 'true' mean we wish to connect.
		bool ClientOpen();

		// Closes connection
		bool ClientClose();


		//
		// Server. Each method returns 'true' if successful, and 'false' if failed
		//

		// True if we have client connection. returns immediately.
		bool ServerAccept();

		// Always ok to call this
		bool ServerClose();

		// call to determine what maximum buffer size is
		int GetOptimalBufferSize();

		// returns a value uniquely identifying our clien connection.
		int GetConnectionId();

		//
		// Read/Write (used by client or server)
		//

		// Write 'bufCount' array elements from 'buf'; number written placed in 'bytesWritten'.
		bool Write( byte[] buf, int bufCount, out int bytesWritten );

		// Write 'bufCount' Array elements from 'buf'; starting at bufOffset; number written placed in 'bytesWritten'.
		bool Write( Array buf, int bufOffset, int bufCount, out int bytesWritten );

		// Read 'numToRead' array elements into 'buf'; starting at bufOffset; number read placed into 'bytesRead'.
		bool Read( byte[] buf, int bufOffset, int numToRead, out int bytesRead );

		// Read 'numToRead' Array elements into 'buf'; starting at bufOffset; number read placed into 'bytesRead'.
		bool Read( Array buf, int bufOffset, int numToRead, out int bytesRead );

		// F:lush Tx Port
		bool Flush();

		// Abort waiting Read or Write operation
		bool Abort();
	}
}
