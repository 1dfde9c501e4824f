/// <summary>
/// This class lists up the expected keys of the Encryption Data Dictionary (which Photon treats as opaque data.)
/// The Photon Server expects the Key to be <see cref="JoinParameters.QueryData"/> with some of the listed parameters.
/// </summary>
/// <remarks>
/// See the forum thread about secure authentication:<br/>
/// https://forum.photonengine.com/discussion/comment/25993/#Comment_25993
/// </remarks>
public static class EncryptionDataParameters
{
    /// <summary>
    /// Key for the mode: 0 is DTLS with RSA key exchange, 10 is AEAD
    /// </summary>
    public const byte Mode = 0;

    /// <summary>
    /// Combined with Secret2 into an InitialToken for AEAD encryption
    /// </summary>
    public const byte Secret1 = 1;
    
    /// <summary>
    /// Combined with Secret1 into an InitialToken for AEAD encryption
    /// </summary>
    public const byte Secret2 = 2;
}
