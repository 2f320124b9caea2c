using System.Collections.Generic;

namespace PeldeVia
{
  /// <summary>
  /// A single lazily created instance is shared through Current; its creation is not locked.
  /// </summary>
  public class NotifyManager
  {
    private static NotifyManager _current;

    public static NotifyManager Current
    {
      get
      {
        if (_current == null)
        {
          _current = new NotifyManager();
        }
        return _current;
      }
    }

    /// <summary>
    /// An empty body, so calling it does nothing.
    /// </summary>
    public void NotifyTweet(List<TweetStatusItem> itemList)
    {

    }
  }
}
