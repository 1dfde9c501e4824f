/// <summary>Used for Photon AuthModes. Choose between none, once (AuthOnce) and once encrypted (AuthOnceWss).</summary>
/// <remarks>Enum values for safe checks with "is AuthModeOption".</remarks>
public enum AuthModeOption
{
    /// <summary>
    /// Auth is zero, the default value of an unset field.
    /// </summary>
    Auth,

    AuthOnce,

    AuthOnceWss,
}
