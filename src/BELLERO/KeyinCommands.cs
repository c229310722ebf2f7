namespace BELLERO
{
    /// <summary>
    /// Handlers of the key-ins declared in commands.xml; the host passes the rest of the typed line.
    /// </summary>
    internal static class KeyinCommands
    {
    }
}
