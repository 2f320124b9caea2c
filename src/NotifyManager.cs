using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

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
    /// Shows the statuses in a NotifyWindow on the UI thread; the window closes by itself.
    /// </summary>
    public void NotifyTweet(List<TweetStatusItem> itemList)
    {
      var items = itemList.ToList();
      Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
        new NotifyWindow(items).Show();
      }), DispatcherPriority.Background);
    }
  }
}
