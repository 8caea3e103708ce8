/*
 * Runs CustomSetupLogic from the command line, where "/u" selects uninstall and each "/name=value"
 * becomes a context parameter. Install is followed by Commit, or by Rollback and a rethrow if it
 * fails; any exception prints its message and exits 1, otherwise 0.
 */
using System;
using System.Collections;
using System.Configuration.Install;

namespace InstallHost
{
	/// <summary>
	/// Example host: does what InstallUtil or a setup's custom action does for CustomSetupLogic.
	/// </summary>
	class InstallHost
	{
		static int Main(string[] args)
		{
			CustomSetupLogic.CustomSetupLogic installer = new CustomSetupLogic.CustomSetupLogic();
			installer.Context = new InstallContext();
			bool bUninstall = false;
			foreach(string sArg in args)
			{
				// For "/addinAssemblyFilename=MyAddin.dll", nEquals is 22, giving the key
				// "addinAssemblyFilename" and the value "MyAddin.dll"; "/=x" has nEquals 0 and is
				// skipped.
				int nEquals = sArg.IndexOf('=');
				if(sArg == "/u")
					bUninstall = true;
				else if(sArg.StartsWith("/") && nEquals > 0)
					installer.Context.Parameters[sArg.Substring(1, nEquals - 1)] = sArg.Substring(nEquals + 1);
			}
			IDictionary savedState = new Hashtable();
			try
			{
				if(bUninstall)
					installer.Uninstall(savedState);
				else
				{
					try
					{
						installer.Install(savedState);
					}
					catch(Exception)
					{
						installer.Rollback(savedState);
						throw;
					}
					installer.Commit(savedState);
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}
			return 0;
		}
	}
}
