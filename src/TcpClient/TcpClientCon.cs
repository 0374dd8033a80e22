/*
 * Defines two internal enums: TcpCmd for command kinds, EventStat for event statuses.
 */
using System;

namespace TcpClient {

	#region Enum Class

	internal enum TcpCmd {
		CMD,
		STOR,
		APPE,
		RETR, 
		TRFN,
		TEST,
		NONE,
		ERR
	};

	internal enum EventStat {
		Receive,
		Send,
		Connect,
		Disconnect,
		Error,
		None
	};

	#endregion
} 

/* End of File */
