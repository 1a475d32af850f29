/// <summary>
/// Where ShellCommand looks for a command.
/// </summary>
internal enum CommandKind
{
    CurrentAssemblyLocation = 0,
    CurrentWorkingDirectory = 1,
}
