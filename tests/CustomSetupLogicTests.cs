/*
 * Tests CustomSetupLogic with xUnit, building each installer with the two parameters a host would
 * pass. The Commit tests write or delete the .Addin file under the roaming application data
 * folder, then check either the rewritten Assembly path or the error raised. The Install test
 * creates a registry key under HKEY_CLASSES_ROOT so that the FxCop check passes, then removes that
 * key.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace CustomSetupLogic.Tests
{
	public class CustomSetupLogicTests
	{
		private const string AddinName = "CustomSetupLogicTest.AddIn";

		// Set up the installer as its host does.
		private CustomSetupLogic createInstaller()
		{
			CustomSetupLogic installer = new CustomSetupLogic();
			installer.Context = new InstallContext();
			installer.Context.Parameters["addinAssemblyFilename"] = "MyAddin.dll";
			installer.Context.Parameters["addinControlFilename"] = AddinName;
			return installer;
		}

		private string addinFile()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				@"Microsoft\MSEnvShared\Addins\" + AddinName);
		}

		[Fact]
		public void CommitRewritesAssemblyThenSetsAcl()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(addinFile()));
			File.WriteAllText(addinFile(), "<Extensibility xmlns=\"http://schemas.microsoft.com/AutomationExtensibility\">" +
				"<Addin><Assembly>old.dll</Assembly></Addin></Extensibility>");
			try
			{
				// Mono has no file ACLs, so setACLOnConfigFile is reached and throws.
				Assert.Throws<PlatformNotSupportedException>(() => createInstaller().Commit(new Hashtable()));
				XmlDocument doc = new XmlDocument();
				doc.Load(addinFile());
				// The expected value is the given file name joined to the directory of the
				// CustomSetupLogic assembly, not the bare name passed in.
				string sExpected = Path.Combine(Path.GetDirectoryName(typeof(CustomSetupLogic).Assembly.Location), "MyAddin.dll");
				Assert.Equal(sExpected, doc.DocumentElement["Addin"]["Assembly"].InnerText);
			}
			finally
			{
				File.Delete(addinFile());
			}
		}

		[Fact]
		public void CommitAbortsWithoutReadableAddinFile()
		{
			File.Delete(addinFile());
			// Assert.Throws<Exception> matches only the exact Exception type, not a subclass, so
			// Commit must raise a plain Exception.
			Exception e = Assert.Throws<Exception>(() => createInstaller().Commit(new Hashtable()));
			Assert.StartsWith(".Addin file was not found at ", e.Message);

			Directory.CreateDirectory(Path.GetDirectoryName(addinFile()));
			// An unclosed root element is malformed XML, so loading fails and the resulting
			// XmlException must be kept as the inner exception.
			File.WriteAllText(addinFile(), "<Extensibility>");
			try
			{
				e = Assert.Throws<Exception>(() => createInstaller().Commit(new Hashtable()));
				Assert.IsType<XmlException>(e.InnerException);
			}
			finally
			{
				File.Delete(addinFile());
			}
		}

		[Fact]
		public void InstallNeedsFxCop()
		{
			Exception e = Assert.Throws<Exception>(() => createInstaller().Install(new Hashtable()));
			Assert.StartsWith("Please Install FxCop Version 1.35", e.Message);

			// Only the key's existence is needed; with it present, Install must complete without
			// throwing.
			Registry.ClassesRoot.CreateSubKey(@"FxCopProject\shell\Open\command").Close();
			try
			{
				createInstaller().Install(new Hashtable());
			}
			finally
			{
				Registry.ClassesRoot.DeleteSubKeyTree("FxCopProject");
			}
		}
	}
}
