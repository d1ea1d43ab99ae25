/*
 * Gives the key library's integer codes names with fixed values, so casting an int code to
 * KeyReturns yields the matching member; an unlisted int still casts without error but equals no
 * member.
 */
namespace JalreRex
{
    /// <summary>
    /// Codici di ritorno della libreria della chiave (criptagrafici).
    /// 0 = lettura corretta, positivi (una cifra) = avvisi, negativi = errori.
    /// </summary>
    public enum KeyReturns
    {
        #region Esito positivo
        LetturaChiaveOK = 0,
        #endregion
        #region Avvisi
        /// <summary>
        /// The warnings take the values 1 to 4, so a test of result &gt; 0 covers all four.
        /// </summary>
        WarningChiaveDemo = 1,
        WarningLicenzaScaduta = 2,
        WarningModuloAbilitato = 3,
        WarningModuloDisattivato = 4,
        #endregion
        #region Errori
        ErrAperturaFile = -1,
        ErrChiaveAssente = -2,
        ErrChiaveNonValida = -3,
        ErrChiaveNoOsra = -4,
        ErrChiusuraChiave = -5,
        ErrFileCorrotto = -6,
        ErrMemoriaInsufficiente = -7,
        ErrModuloAssente = -8,
        ErrModuloDisattivato = -9,
        ErrServizioAssente = -10,
        ErrVersioneNonValida = -11,
        /// <summary>
        /// The error values jump from -11 to -100, so a range check of -11 to -1 would miss these
        /// last three members.
        /// </summary>
        ErrChiaveNoJaldarel = -100,
        ErrLetturaDatiChiave = -101,
        ErrSconosciuto = -102
        #endregion
    }
}
