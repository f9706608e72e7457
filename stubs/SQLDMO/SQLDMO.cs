// Stand-in for SQL-DMO's server list (the SQLDMO COM library): ListAvailableSQLServers names this
// machine when a SQL server answers on the default port 1433, and no other.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace SQLDMO
{
	public class SQLServerClass
	{
		public Application Application { get; } = new Application();
	}

	public class Application
	{
		public NameList ListAvailableSQLServers()
		{
			NameList list = new NameList();
			try
			{
				using (TcpClient client = new TcpClient())
					if (client.ConnectAsync("localhost", 1433).Wait(1000))
						list.Names.Add(Environment.MachineName);
			}
			catch (Exception) {}
			return list;
		}
	}

	public class NameList
	{
		internal readonly List<string> Names = new List<string>();
		public int Count { get { return Names.Count; } }
		public object Item(int index) { return Names[index]; }
	}
}
