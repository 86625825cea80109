namespace PhotoTransfer
{
    /// <summary>
    /// Kinds of photo machines; the int value is the "loc" code sent to the machine locator web service.
    /// </summary>
    public enum MachineType
    {
        /// <summary>
        /// Members are numbered 0 to 5 in this order; reordering changes their int values.
        /// </summary>
        Album,
        Booth,
        Copier,
        Kiosk,
        KioskScanner,
        Vintage
    }
}
