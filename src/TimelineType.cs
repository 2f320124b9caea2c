using System;

namespace PeldeVia
{
    /// <summary>
    /// Timeline Type
    /// </summary>
    public enum TimelineType
    {
        /// <summary>
        /// Home
        /// </summary>
        Home,

        /// <summary>
        /// User
        /// </summary>
        User,

        /// <summary>
        /// Mentions
        /// </summary>
        Mentions,

        /// <summary>
        /// Public
        /// </summary>
        Public,

        /// <summary>
        /// Favorite
        /// </summary>
        Favorite,

        /// <summary>
        /// Direct
        /// </summary>
        Direct,
        
        /// <summary>
        /// Search
        /// </summary>
        Search,

        /// <summary>
        /// Blocking
        /// </summary>
        Blocking
    }

    /// <summary>
    /// List Type
    /// </summary>
    public enum ListType
    {
        /// <summary>
        /// Home
        /// </summary>
        Home,
        /// <summary>
        /// Mentions
        /// </summary>
        Mentions,
        /// <summary>
        /// User
        /// </summary>
        User,
        /// <summary>
        /// Direct
        /// </summary>
        Direct,
        /// <summary>
        /// Favorite
        /// </summary>
        Favorite,
        /// <summary>
        /// Blocking
        /// </summary>
        Blocking,
        /// <summary>
        /// Group
        /// </summary>
        Group,
        /// <summary>
        /// Search
        /// </summary>
        Search,
        /// <summary>
        /// Custom
        /// </summary>
        Custom
    }

    /// <summary>
    /// Tweet種別
    /// </summary>
    public enum TweetType
    {
        /// <summary>
        /// 通常
        /// </summary>
        Tweet,
        /// <summary>
        /// ReTweet
        /// </summary>
        ReTweet,
        /// <summary>
        /// UnReTweet
        /// </summary>
        UnReTweet,
        /// <summary>
        /// QuoteTweet
        /// </summary>
        QuoteTweet,        
        /// <summary>
        /// Reply
        /// </summary>
        Reply,
        /// <summary>
        /// DirectMessage
        /// </summary>
        DirectMessage        
    }

    /// <summary>
    /// Tweet種別
    /// </summary>
    public enum TweetItemType
    {
        /// <summary>
        /// 通常
        /// </summary>
        Tweet,
        /// <summary>
        /// Directメッセージ
        /// </summary>
        DirectMessage,
        /// <summary>
        /// User
        /// </summary>
        User,
        /// <summary>
        /// Favorite
        /// </summary>
        Favorites
    }

    /// <summary>
    /// 検索種別
    /// </summary>
    public enum SearchType
    {        
        /// <summary>
        /// User検索
        /// </summary>
        User,
        /// <summary>
        /// Word検索
        /// </summary>
        Word
    }

    /// <summary>
    /// Tweet種別
    /// </summary>
    public enum TweetWriteType
    {
        /// <summary>
        /// Tweet
        /// </summary>
        Tweet,
        /// <summary>
        /// Favorite
        /// </summary>
        Favorite,
        /// <summary>
        /// DirectMessage
        /// </summary>
        DirectMessage
    }

    /// <summary>
    /// Delete種別
    /// </summary>
    public enum TweetDeleteType
    {
        /// <summary>
        /// Tweet
        /// </summary>
        Tweet,
        /// <summary>
        /// Favorite
        /// </summary>
        Favorite,
        /// <summary>
        /// Block
        /// </summary>
        Blocking
    }

    /// <summary>
    /// Direction
    /// </summary>
    public enum TimelineDirection
    {        
        /// <summary>
        /// Forward
        /// </summary>
        Forward,
        /// <summary>
        /// Backward
        /// </summary>
        Backward
    }

    /// <summary>
    /// Sent by TweetReader around each read pass; every Start is matched by a Completed, even when
    /// the read fails.
    /// </summary>
    public enum NetworkStatus
    {
        Start,
        Completed,
    }
}
