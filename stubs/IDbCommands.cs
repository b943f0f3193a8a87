// Stand-in for the host data framework's IDbCommands interface.
namespace Sage.Data.AOF
{
    /// <summary>
    /// Supplies the command text that the data provider runs for a named data object.
    /// </summary>
    public interface IDbCommands
    {
        string Command(string commandName);
    }
}
