using System;

namespace About.Exceptions
{
  /// <summary>
  /// The server could not be reached at all (no HTTP response: name lookup, connection or timeout
  /// failure). Thrown by AboutSugarCrm.SugarCrmSession and caught by 004's screens. Kept free of WPF
  /// resources so that non-WPF assemblies can throw it.
  /// </summary>
  public class DisconnectedException : Exception
  {
    public const string DefaultMessage = "サーバーと接続できませんでした。";

    public DisconnectedException(string message, Exception inner) : base(message, inner)
    {
    }
  }
}
