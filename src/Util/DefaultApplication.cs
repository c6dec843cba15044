using Microsoft.Win32;

namespace VpxClientCommon.Util
{
  /// <summary>
  /// A helper class that provides access to the default (but possibly overriden) application
  /// associated with a given file extension, as specified in the Windows registry.
  /// Extension overrides are very common and can be made by various applications,
  /// utilities, and the user operating system.
  /// </summary>
  /// <example>
  /// string extension = "htm";
  /// DefaultApplication.ApplicationCommandTupule defaultCommand = DefaultApplication.DefaultApplicationCommand(extension);
  /// // Install default policy if ie isn't the default application handling the extension
  /// bool useIEPolicy = defaultCommand != null && defaultCommand.ExecutablePath.ToLower().IndexOf("iexplore") >= 0;
  /// </example>
  public class DefaultApplication
  {
    /// <summary>
    /// Get the registry keys to the default application for a given extension.
    /// </summary>
    /// <param name="extension">The extension, usually three letters excluding a leading '.'.</param>
    /// <returns>The command and arguments that will be executed by the Windows shell.</returns>
    public static ApplicationCommandTupule DefaultApplicationCommand(string extension) 
    {
        // the HKEY to look up the extension in
        RegistryKey extensionRootKey = Registry.ClassesRoot.OpenSubKey(extension);
        // No registry entry for the extension means no default application, and null is returned.
        if ( extensionRootKey == null  ) 
          return null;
        
        // lookup a shell command to run in the default value
        object extensionClass = extensionRootKey.GetValue(null);
        // Without a default value the extension names no file-type class, so null is returned.
        if ( extensionClass == null )
          return null;
        string extensionShellCommand = extensionClass.ToString() + @"\shell\open\command";
        // The default value names a file-type class; its shell\open\command default value is the
        // command line.
        extensionRootKey = Registry.ClassesRoot.OpenSubKey(extensionShellCommand);
        if ( extensionRootKey == null  )
          return null;
        
        // The default value should look something like:
        // path to executable path without arguments 
        // "C:\Program Files\Internet Explorer\IEXPLORE.EXE" -extoff "%1" 
        // For example, arguments for Internet Explorer would look like:
        // C:\Program Files\Internet Explorer\IEXPLORE.EXE
        // 
        // Note that the location of the executable may need to be discovered, since 
        // it is often not located in the same location. In IE's case, the registry
        // has two locations for the executable:
        // ...\SOFTWARE\Microsoft\Internet Explorer
        // ...\SOFTWARE\Microsoft\IntranetExplorer
        // A missing default value reads as an empty command.
        string commandToExecute = System.Convert.ToString(extensionRootKey.GetValue(null));

        string executablePath = string.Empty;

        string arguments = string.Empty;

        // An empty command gives a result with empty path and arguments rather than null.
        if(commandToExecute.Length > 0)
        {
          if (commandToExecute[0] == '"')
          {
            // A quoted path keeps its quotes, e.g. "\"C:\a b\x.exe\" -y \"%1\"" gives path "\"C:\a
            // b\x.exe\"" and arguments "-y \"%1\"".
            int endString = commandToExecute.IndexOf('"', 1);
            executablePath = commandToExecute.Substring(0, endString + 1).Trim();
            arguments = commandToExecute.Substring(endString + 1, commandToExecute.Length - (endString + 1)).Trim();
          }
          else 
          {
            // An unquoted path ends at the first space, e.g. "x.exe %1" gives path "x.exe" and
            // arguments "%1".
            int endString = commandToExecute.IndexOf(" ");
            if (endString < 0)
              endString = commandToExecute.Length - 1;
            executablePath = commandToExecute.Substring(0, endString + 1).Trim();
            arguments = commandToExecute.Substring(endString + 1, commandToExecute.Length - (endString + 1)).Trim();
          }
        }
           
        return new ApplicationCommandTupule(executablePath, arguments);
    }

    /// <summary>
    /// Represents the commmand executed for a given extension
    /// </summary>
    public class ApplicationCommandTupule
    {
      /// <summary>
      /// Both values are set only by the constructor, so a tuple never changes after creation.
      /// </summary>
      private string _executablePath = string.Empty;
      private string _arguments = string.Empty;
      /// <summary>
      /// Instantiate a new tupule. Tupules are read-only.
      /// </summary>
      /// <param name="executablePath">The path to the EXE or shell command to launch.</param>
      /// <param name="arguments">Any commandline arguments to pass to the command.</param>
      public ApplicationCommandTupule(string executablePath, string arguments)
      {
        _executablePath = executablePath;
        _arguments = arguments;
      }
      /// <summary>
      /// The path and name of the executable to run.
      /// </summary>
      public string ExecutablePath { get { return _executablePath; } }
      
      /// <summary>
      /// Any commandline arguments to pass to the command.
      /// </summary>
      public string Arguments { get { return _arguments; } }
    }
  }
}
