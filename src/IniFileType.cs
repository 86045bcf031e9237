namespace Swiss
{
    /// <summary>
    /// The mode an IniFile works in: per user, shared by all users (public), or memory only (transient).
    /// </summary>
    internal enum IniFileType
    {
        User,
        Public,
        Transient
    }
}
