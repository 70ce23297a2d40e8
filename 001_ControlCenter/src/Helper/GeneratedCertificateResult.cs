namespace ControlCenter.Helper
{
  /// <summary>
  /// Holds a generated server key and its certificate chain as PEM text.
  /// </summary>
  public class GeneratedCertificateResult
  {
    public string ServerKeyPem { get; set; }

    public string ServerChainPem { get; set; }
  }
}
