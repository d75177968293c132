namespace Jalbelio.Analytics {
  /// <summary>
  /// The state of a request sending analytics events.
  /// </summary>
  public enum RequestStatus {
    /// <summary>
    /// Being 0, this is the value of a status field that was never set.
    /// </summary>
    IN_PROGRESS,
    DONE,
    ERROR
  }
}
