/// <summary>Encryption modes for the connection.</summary>
public enum EncryptionMode
{
    PayloadEncryption = 0,

    /// <summary>
    /// Value 10 is explicit; reordering members must keep these numbers.
    /// </summary>
    DatagramEncryption = 10,
}
