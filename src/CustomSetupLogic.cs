using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Security.Permissions;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Security.Principal;

namespace CustomSetupLogic
{
	/// <summary>
	/// Summary description for CustomSetupLogic.
	/// </summary>
	[RunInstaller(true)]
	public class CustomSetupLogic : Installer
	{
		private const string ExtNameSpace = "http://schemas.microsoft.com/AutomationExtensibility";
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		public CustomSetupLogic()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}
		public override void Install(IDictionary savedState)
		{
			// Throwing here aborts installation, so base.Install and the later Commit run only
			// when the check passes.
			if(isFxCopInstalled())
			{
				base.Install (savedState);
			}
			else
			{
				throw new Exception("Please Install FxCop Version 1.35 from http://www.gotdotnet.com/Team/FxCop/");
			}
			
		}

		public override void Commit(IDictionary savedState)
		{
			// These come from the custom action's parameters; a missing one is null, and
			// Path.Combine then throws ArgumentNullException.
			string sAddinAssemblyName = Context.Parameters["addinAssemblyFilename"];
			string sAddinName = Context.Parameters["addinControlFilename"];
			
			// This code updates the path specified in the .addin XML file
			string addinAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				@"Microsoft\MSEnvShared\Addins");
			// The add-in assembly is assumed to sit in the same folder as this installer assembly.
			string addinSource = Path.Combine(Path.GetDirectoryName(
				Assembly.GetExecutingAssembly().Location), sAddinAssemblyName);
			string addinFile = Path.Combine(addinAppData, sAddinName);

			// If the .addin xml doesn't exist, stop here
			if (!File.Exists(addinFile))
				throw new Exception( 
					string.Format(".Addin file was not found at {0}. Aborting.", addinFile));
			try
			{
				// Load the .addin file
				XmlDocument doc = new XmlDocument();
				doc.Load(addinFile);

				// Define the namespace strings
				XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
				// XPath 1.0 matches namespaced elements only through a prefix, so the paths below
				// bind "def" to the extensibility namespace.
				nsm.AddNamespace("def", ExtNameSpace);

				// Update the assembly path
				XmlNode assemblyNode = doc.SelectSingleNode(
					"/def:Extensibility/def:Addin/def:Assembly", nsm);
				// With no Assembly element the document is still saved back, just with no path
				// changed.
				if(assemblyNode != null)
					assemblyNode.InnerText = addinSource;
					
				// Save the changes overwriting the original file
				doc.Save(addinFile);
			}
			catch(Exception e)
			{
				throw new Exception(
					string.Format(".Addin file at {0} could not be updated. Aborting.", addinFile), e);
			}

			// This is the same folder used above to build addinSource.
			string sDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			setACLOnConfigFile(sDirName);

			//Now call to base installer.
			base.Commit (savedState);
		}
		private void setACLOnConfigFile(string installationDir)
		{
			// Give the Users group modify rights on the add-in assembly's .config file
			string sConfigFile = Path.Combine(installationDir, Context.Parameters["addinAssemblyFilename"] + ".config");
			FileSecurity security = File.GetAccessControl(sConfigFile);
			security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
				FileSystemRights.Modify, AccessControlType.Allow));
			File.SetAccessControl(sConfigFile, security);
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall (savedState);
		}
		public override void Rollback(IDictionary savedState)
		{
			base.Rollback (savedState);	
		}
			
		#region check for VSTE and FxCop
		/// <summary>
		/// Check the registry for VSTE installation.
		/// </summary>
		private bool isVSTeamEditionInstalled()
		{
			// OpenSubKey returns null when the key is absent, which leads to false.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0");

			if(key != null)
			{
				// Plain concatenation relies on InstallDir ending with a backslash.
				string sDirName = key.GetValue("InstallDir").ToString();

				//We have visual studio 2005 installed.  Now check that it is VSTE, by looking for  this two files
				//C:\Program Files\Microsoft Visual Studio 8\PrivateAssemblies

				string teamClient = sDirName + @"PrivateAssemblies\Microsoft.TeamFoundation.Client.dll";
				string teamWorkItem = sDirName + @"PrivateAssemblies\Microsoft.TeamFoundation.WorkItemTracking.Client.dll";

				if(File.Exists(teamClient) && File.Exists(teamWorkItem))
					return true;
			}
			
			return false;
		}
		
		private bool isFxCopInstalled()
		{
			// FxCop's setup registers its project files with the command line of FxCop.exe.
			return Registry.ClassesRoot.OpenSubKey(@"FxCopProject\shell\Open\command") != null;
		}
		#endregion

				#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}


		#endregion
	}
}
