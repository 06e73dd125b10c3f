namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Answer of a quick launch search. No caller reads a member yet, so it holds none.
    /// </summary>
    public class QuickLaunchQueryResult
    {
    }
}
