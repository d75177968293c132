using System.Collections.Generic;

namespace Jalbelio.Analytics {
  /// <summary>
  /// Where MH analytics events wait to be sent (the database table or memory). GetEvents takes the oldest events and
  /// marks them queued; after sending, the queued ones are deleted (sent) or reset to wait again (failed).
  /// </summary>
  public interface IMHAnalyticsStorage {
    int InsertAll(List<MHAnalyticsSchema> items);

    List<MHAnalyticsSchema> GetEvents(int count);

    void DeleteQueuedEvents();

    void ResetQueuedEvents();
  }
}
