namespace JaltaTec.DalveRa.AB.Logix.Net
{
    /// <summary>
    /// The controller key switch position.
    /// </summary>
    public enum KeySwitchPos
    {
        Unknown,
        Run,
        RemoteRun,
        Prog,
        RemoteProg,
    }
}
