namespace JalreRex
{
    /// <summary>
    /// Stato del cliente e della licenza.
    /// </summary>
    public enum StatoLicCli
    {
        Unknown,
        Attivo,
        Sospeso,
        Disattivo,
        DaRiabilitare
    }
}
