using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenleZaGT.Tests
{
	/// <summary>Settings folders for CfgManager, found through the registry key, and private fields.</summary>
	static class Env
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

		/// <summary>Writes SmartDoc.xml with the given startup part into a new folder and points the key at it.</summary>
		public static string Settings(string startup, string rest = "")
		{
			string dir = Path.Combine(Path.GetTempPath(), "zenleza-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "SmartDoc.xml"), "<cfg><startup>" + startup + "</startup>" + rest + "</cfg>");
			PointKeyAt(dir);
			return dir;
		}

		/// <summary>The settings that ship with the configuration project (the stand-in server, FirmaDemo, Kowalski).</summary>
		public static void ShippedSettings() { PointKeyAt(Path.Combine(Root, "001_ZenleZaGTConfiguration")); }

		static void PointKeyAt(string dir)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ZenleZa\ZenleZa GT\SmartDocs"))
				key.SetValue("Path", dir);
		}

		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}
	}
}
