using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenleZaGT.Tests
{
	/// <summary>Settings folders for CfgManager, found through the registry key, and private fields.</summary>
	static class Env
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

		/// <summary>Writes SmartDoc.xml (startup part, every error log at errors.xml beside it, the rest) into a new folder and points the key at it.</summary>
		public static string Settings(string startup, string rest = "")
		{
			string dir = Path.Combine(Path.GetTempPath(), "zenleza-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string log = "<errorlog>" + Path.Combine(dir, "errors.xml") + "</errorlog>";
			File.WriteAllText(Path.Combine(dir, "SmartDoc.xml"), "<cfg><startup>" + startup + "</startup>" + log + "<smartletter>" + log
				+ "</smartletter><smartestimate>" + log + "</smartestimate><smartoffer>" + log + "</smartoffer>" + rest + "</cfg>");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ZenleZa\ZenleZa GT\SmartDocs"))
				key.SetValue("Path", dir);
			return dir;
		}

		/// <summary>Settings for the SQL Server stand-in and a GT login.</summary>
		public static string Server(string login = @"Kowalski\tajne", string database = "FirmaDemo")
		{
			return Settings(@"<sql_server>localhost</sql_server><sql_login encrypted=""0"">sa\Serwer2026</sql_login>"
				+ "<database>" + database + @"</database><login encrypted=""0"">" + login + "</login>");
		}

		/// <summary>Runs act on the first shown form of type T, from a timer that the modal loop showing it runs.</summary>
		public static void WhenShown<T>(Action<T> act) where T : Form
		{
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (form == null)
					return;
				timer.Dispose();
				act(form);
			};
			timer.Start();
		}

		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}
	}
}
