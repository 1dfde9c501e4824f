/// <summary>
/// Options for info these Debug.Log messages that contain info about the workings of PUN.
/// </summary>
public enum PhotonLogLevel
{
    /// <summary>Show only errors. Minimal output. Note: Some might be "runtime errors" that you have to expect.</summary>
    ErrorsOnly,

    /// <summary>Logs some of the workings of PUN, as for debugging. Only recommended for debugging.</summary>
    Informational,

    /// <summary>Every available log call gets into the console/log. Only recommended for debugging.</summary>
    Full,
}
