/*
 * Maps an ActionType to a callback for TweetStatusEventArgs: AddItem casts value to TweetList and
 * adds each item to it, while any other type yields a callback that does nothing.
 */
using System;

namespace PeldeVia
{
    public class TweetActionFactory
    {
        public enum ActionType
        {
            AddItem,
        }
        public static Action<TweetStatusEventArgs> GetReadAction(ActionType actionType, object value)
        {
            switch (actionType)
            {
                case ActionType.AddItem:
                    return (item) =>
                    {
                        (value as TweetList).AddItem(item);
                    };
                default:
                    return (item) => { };
            }
        }
    }
}
