namespace Swiss
{
    /// <summary>
    /// The translator service account key that a program hands to MsTranslationDlg.AccountKey.
    /// </summary>
    public interface IAccountKey
    {
        string Key { get; }
    }
}
