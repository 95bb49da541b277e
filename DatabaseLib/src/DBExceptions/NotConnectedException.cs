namespace DatabaseLib.DBExceptions
{
	/// <summary>
	/// DBException sollevato quando si prova ad usare una connessione chiusa.
	/// </summary>
	internal class NotConnectedException : DBException
	{
	  /// <summary>
	  /// The message is fixed; only the boundary passed in varies.
	  /// </summary>
	  public NotConnectedException(IDBBoundary istance)
      :base(istance, "Connessione al database non effettuata.")
    {}
  }
}
