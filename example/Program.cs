using System;

using Sage.Data.CRE;

namespace Sage.CRE.PJMoveJobsData.Example
{
    /// <summary>
    /// Plays the host data framework's part: sets the session's company data folder connection
    /// to a SQLite file and asks a CommandProvider for the command text of each name.
    /// Usage: Example &lt;company data folder .db&gt; &lt;command name&gt;...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- <company data folder .db> <command name>...");
                return 1;
            }

            tsDbConnection connection = new tsDbConnection();
            connection.ConnectionString = string.Format("Data Source={0}", args[0]);
            CRESessionFactory.GetCRESession().CompanyDataFolderConnection = connection;
            CommandProvider.EraseCustomLogTableNamesDictionary();

            Sage.Data.AOF.IDbCommands commands = new CommandProvider();
            for (int i = 1; i < args.Length; i++)
            {
                string name = args[i];
                try
                {
                    string command = commands.Command(name);
                    Console.WriteLine("{0}: {1}", name, command.Length == 0 ? "unknown command name" : command);
                }
                catch (ApplicationException aex)
                {
                    Console.WriteLine("{0}: {1}", name, aex.Message);
                }
            }

            return 0;
        }
    }
}
