// Stand-in for the host data framework's session and its factory.
namespace Sage.Data.CRE
{
    /// <summary>
    /// The process's session. A data provider sets its company data folder connection.
    /// </summary>
    public class CRESession
    {
        public tsDbConnection CompanyDataFolderConnection { get; set; }
    }

    public static class CRESessionFactory
    {
        private static readonly CRESession _session = new CRESession();

        /// <summary>
        /// Returns the one session of the process.
        /// </summary>
        public static CRESession GetCRESession()
        {
            return _session;
        }
    }
}
