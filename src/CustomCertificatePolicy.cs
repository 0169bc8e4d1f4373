using System.Net;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Accepts a server certificate only when the platform reports no validation problem for it.
/// </summary>
public class CustomCertificatePolicy : System.Net.ICertificatePolicy
{
    public CustomCertificatePolicy()
    {
    }

    /// <summary>
    /// A nonzero error code means the platform found a problem with the certificate, so only zero
    /// is accepted.
    /// </summary>
    public bool CheckValidationResult(ServicePoint sp, X509Certificate certificate, WebRequest request, int error)
    {
        return error == 0;
    }
}
