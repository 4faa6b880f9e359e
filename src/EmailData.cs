namespace ElveRo
{
    /// <summary>
    /// A recipient as the web API takes it, serialised to JSON under this name.
    /// </summary>
    public class EmailData
    {
        public string email_address { get; set; }
    }

    /// <summary>
    /// What a secure send or a received mail's button does; Default is the Portal upload.
    /// </summary>
    public enum EvveTixAction
    {
        Default = 0,
        Portal = 0,
        Attach,
        Sign,
        Crypt,
        EndToEnd,
        FileIn,
        Decrypt
    }
}
