using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows;
using mshtml;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Security;
using System.Security.Cryptography;
using System.Net.Security;
using System.Xml.Linq;
using TweetUtility;
using System.Web;
using PeldeVia.Timeline;
using PeldeVia.Resources.AppLang;
using System.Reflection;

namespace PeldeVia.UI
{
    /// <summary>
    /// LinkedLabel.xaml の相互作用ロジック
    /// </summary>
    public partial class LinkedLabel : UserControl
    {

        /// <summary>
        /// <see cref="ForegroundHover"/>
        /// </summary>
        public static readonly DependencyProperty ForegroundHoverProperty =
            DependencyProperty.Register("ForegroundHover", typeof(System.Windows.Media.Brush), typeof(LinkedLabel));

        /// <summary>
        /// <see cref="Text"/>
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LinkedLabel), new PropertyMetadata(TextPropertyChanged));

        /// <summary>
        /// <see cref="Uri"/>
        /// </summary>
        public static readonly DependencyProperty UriProperty =
            DependencyProperty.Register("Uri", typeof(Uri), typeof(LinkedLabel), new PropertyMetadata(UriPropertyChanged));

        /// <summary>
        /// <see cref="AnchorTag"/>
        /// </summary>
        public static readonly DependencyProperty AnchorTagProperty =
            DependencyProperty.Register("AnchorTag", typeof(string), typeof(LinkedLabel), new PropertyMetadata(AnchorTagPropertyChanged));

        private System.Windows.Media.Brush originalForeground;

        public LinkedLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hover時に色を変えるには色を指定
        /// </summary>
        public System.Windows.Media.Brush ForegroundHover
        {
            get
            {
                return this.GetValue(ForegroundHoverProperty) as System.Windows.Media.Brush;
            }
            set
            {
                this.SetValue(ForegroundHoverProperty, value);
            }
        }

        /// <summary>
        /// 表示名
        /// </summary>
        public string Text
        {
            get
            {
                return this.GetValue(TextProperty) as string;
            }
            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        public static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinkedLabel control = d as LinkedLabel;
            control.LblUri.Text = e.NewValue as string;
        }

        /// <summary>
        /// リンク先のURI
        /// </summary>
        public Uri Uri
        {
            get
            {
                return this.GetValue(UriProperty) as Uri;
            }
            set
            {
                this.SetValue(UriProperty, value);
            }
        }

        public static void UriPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as LinkedLabel;
            if (e.NewValue == null)
            {
                control.LblUri.TextDecorations = null;
                control.ToolTip = null;
                control.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            else
            {
                control.LblUri.TextDecorations = control.FindResource("UnderLineTextDecoration") as System.Windows.TextDecorationCollection;

                var tooltip = new System.Windows.Controls.ToolTip();
                tooltip.Style = control.TryFindResource("TextToolTip") as Style;
                tooltip.Content = e.NewValue.ToString();
                control.ToolTip = tooltip;
                control.Cursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// ツイート内のaタグ
        /// </summary>
        public string AnchorTag
        {
            get
            {
                return this.GetValue(AnchorTagProperty) as string;
            }
            set
            {
                this.SetValue(AnchorTagProperty, value);
            }
        }

        public static void AnchorTagPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinkedLabel control = d as LinkedLabel;

            if (string.IsNullOrEmpty(e.NewValue as string))
            {
                control.LblUri.Text = string.Empty;
                control.Uri = null;
                return;
            }

            // Bare ampersands are escaped so the tag text can be parsed as XML; the raw value is
            // used for the Uri.
            string anchorString = (e.NewValue as string).Replace("&", "&amp;");
            // Values starting with http are taken as a plain address; anything else is parsed as
            // markup containing an a tag.
            if (anchorString.ToLower().StartsWith("http"))
            {
                control.Uri = new Uri(e.NewValue as string);
                // An existing display text is kept; the tag only supplies text when none was set.
                if (string.IsNullOrEmpty(control.LblUri.Text))
                    control.LblUri.Text = e.NewValue as string;
            }
            else
            {
                // Wrapping in one root element lets a fragment with surrounding text or several
                // nodes parse.
                var dummy = "<?xml version='1.0'?><peldevia>" + anchorString + "</peldevia>";
                XElement xml;
                try
                {
                    xml = XElement.Parse(dummy);
                    if (xml.HasElements)
                    {
                        xml = xml.Element("a");
                        if (xml != null)
                        {
                            if (xml.Name == "a")
                            {
                                if (string.IsNullOrEmpty(control.LblUri.Text))
                                    control.LblUri.Text = xml.Value;
                                // A tag without href throws here and falls into the catch, leaving
                                // no link.
                                control.Uri = new Uri(xml.Attribute("href").Value);
                            }
                        }
                    }
                    else
                    {
                        // Textにリンクが含まれていない
                        if (string.IsNullOrEmpty(control.LblUri.Text))
                            control.LblUri.Text = e.NewValue as string;
                        control.Uri = null;
                    }
                }
                catch (Exception)
                {
                    // Anchorタグのパース失敗
                    if (string.IsNullOrEmpty(control.LblUri.Text))
                        control.LblUri.Text = e.NewValue as string;
                    control.Uri = null;
                }
            }
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // URI指定があれば、eをマークしておく
            if (Uri != null && !e.Handled)
            {
                e.Handled = true;
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // URI指定があれば別スレッドで開く
            // OnMouseLeftButtonDownで処理しないと効かない
            if (Uri != null && !e.Handled &&
                (Uri.Scheme == Uri.UriSchemeHttp || Uri.Scheme == Uri.UriSchemeHttps))
            {
                string url = Uri.AbsoluteUri;
                // Process.Start runs off the UI thread so launching the browser does not block the
                // window.
                ThreadPool.QueueUserWorkItem(s =>
                {
                    Process.Start(url);
                });
            }
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            if (ForegroundHover != null && Uri != null)
            {
                // The colour is saved only when both a hover brush and a link exist, matching the
                // restore condition in OnMouseLeave.
                originalForeground = this.Foreground;
                this.Foreground = ForegroundHover;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (ForegroundHover != null && Uri != null)
            {
                this.Foreground = originalForeground;
            }
            base.OnMouseLeave(e);
        }
    }
}

namespace PeldeVia.Timeline
{
    public class TimelineReaderBase
    {
        private static Dictionary<PropertyInfo, StatusNameAttribute> tweetItemAttributeList;
        private static Dictionary<PropertyInfo, StatusNameAttribute> tweetUserAttributeList;
        private static Dictionary<PropertyInfo, DirectNameAttribute> directItemAttributeList;
        private static Dictionary<PropertyInfo, DirectNameAttribute> directUserAttributeList;
        static OAuthTwitter oAuth;

        /// <summary>
        /// 150,000,000 ticks is 15 seconds; MinAccess reads skip the fetch if the last response
        /// came sooner than this.
        /// </summary>
        protected long minAccessSec = 150000000L;  //< 15秒（フォーカス時のフェッチ制限に使用）
        protected long accessInterval = 600000000L;
        protected bool isSSL = true;
        protected Uri timelineUri;

        protected DateTime lastAccessTime = new DateTime();

        protected virtual bool IsNeedAuth { get { return false; } }
        public bool IsSSL { get { return isSSL; } set { isSSL = value; timelineUri = GetTimelineUri(); } }
        public virtual string TimelineName { get { return "TimeLine"; } }
        public string AccessToken { get; set; }
        public string TokenSecret { get; set; }
        public string UserID { get; set; }
        public virtual string Name { get; set; }
        public virtual TimelineType TimelineType { get; protected set; }
        public static int APILimit { get; protected set; }
        public static int APIRemaining { get; protected set; }
        public int AccessInterval
        {
            get
            {
                // The field is held in 100-nanosecond ticks; dividing by 10,000,000 gives whole
                // seconds, e.g. 600,000,000 ticks reads as 60.
                return (int)(accessInterval / 10000000L);
            }
            set
            {
                // Values below 30 are raised to 30, so the interval is never shorter than 30
                // seconds. Stored in ticks: 30 s becomes 300,000,000 ticks.
                int retValue = value < 30 ? 30 : value;
                accessInterval = retValue * 10000000L;
            }
        }
        /// <summary>
        /// True once more than AccessInterval seconds have passed since the last response; before
        /// any request lastAccessTime is DateTime.MinValue, so this is true from the start.
        /// </summary>
        public bool IsInterval
        {
            get
            {
                long interval = DateTime.Now.Ticks - lastAccessTime.Ticks;
                return interval > accessInterval;
            }
        }

        public enum ReadType
        {
            /// <summary>通常取得</summary>
            Normal = 0,
            /// <summary>前回アクセスから短時間の場合は取得せず</summary>
            MinAccess,
            /// <summary>間隔に関わらず取得</summary>
            Force,
        }

        /// <summary>直近の取得ID</summary>
        public long LastStatusID { get; set; }
        /// <summary>直近取得の一番古いID</summary>
        public long FirstStatusID { get; set; }

        // Constructer
        static TimelineReaderBase()
        {
            tweetItemAttributeList = new Dictionary<PropertyInfo, StatusNameAttribute>();
            tweetUserAttributeList = new Dictionary<PropertyInfo, StatusNameAttribute>();
            directItemAttributeList = new Dictionary<PropertyInfo, DirectNameAttribute>();
            directUserAttributeList = new Dictionary<PropertyInfo, DirectNameAttribute>();

            oAuth = new OAuthTwitter();

            //属性リスト作成
            PropertyInfo[] itemProperties = typeof(TweetStatusItem).GetProperties();
            PropertyInfo[] userProperties = typeof(TweetUserItem).GetProperties();

            foreach (var item in itemProperties)
            {
                var attrs = item.GetCustomAttributes(true);
                var twitAttr = attrs.FirstOrDefault(x => x is StatusNameAttribute) as StatusNameAttribute;
                if (twitAttr != null)
                {
                    tweetItemAttributeList.Add(item, twitAttr);
                }
                var dirAttr = attrs.FirstOrDefault(x => x is DirectNameAttribute) as DirectNameAttribute;
                if (dirAttr != null)
                {
                    directItemAttributeList.Add(item, dirAttr);
                }
            }

            foreach (var user in userProperties)
            {
                var attrs = user.GetCustomAttributes(true);
                var twitAttr = attrs.FirstOrDefault(x => x is StatusNameAttribute) as StatusNameAttribute;
                if (twitAttr != null)
                {
                    tweetUserAttributeList.Add(user, twitAttr);
                }
                var dirAttr = attrs.FirstOrDefault(x => x is DirectNameAttribute) as DirectNameAttribute;
                if (dirAttr != null)
                {
                    directUserAttributeList.Add(user, dirAttr);
                }
            }
        }

        /// <summary>
        /// TLの取得
        /// </summary>
        /// <param name="readType">読み込みタイプ</param>
        /// <param name="direction">読み込み方向</param>
        /// <returns></returns>
        public List<TweetStatusItem> GetTweet(ReadType readType = ReadType.Normal, TimelineDirection direction = TimelineDirection.Forward)
        {
            long interval = DateTime.Now.Ticks - lastAccessTime.Ticks;
            // MinAccess fetches after 15 seconds, Normal only after the full interval, and Force
            // always; otherwise an empty list is returned without any request.
            if ((readType == ReadType.MinAccess && (interval > minAccessSec)) ||
                interval > accessInterval || readType == ReadType.Force)
            {
                // アクセス間隔を開ける
                return GetTimelineList(direction);
            }
            else
            {
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>
        /// Keeps LastStatusID as the largest and FirstStatusID as the smallest ID seen; the list is
        /// oldest first, so its last item has the newest ID and its first the oldest. An empty list
        /// changes nothing.
        /// </summary>
        protected void UpdateFirstLastStatusID(List<TweetStatusItem> list)
        {
            //未読Tweet数を数えれるようにidを保存しておく
            if (list.Count > 0)
            {
                long lid = list.Last().StatusID;
                if (LastStatusID < lid)
                {
                    LastStatusID = lid;
                }
            }
            if (list.Count > 0)
            {
                long fid = list.First().StatusID;
                // Zero means no ID has been recorded yet, so the first batch sets it
                // unconditionally.
                if (FirstStatusID == 0)
                {
                    FirstStatusID = fid;
                }
                else if (FirstStatusID > fid)
                {
                    FirstStatusID = fid;
                }
            }
        }

        protected virtual string GetURL() { return string.Empty; }

        protected Uri GetTimelineUri()
        {
            return new Uri((isSSL ? "https://" : "http://") + GetURL());
        }

        protected virtual List<TweetStatusItem> GetTimelineList(TimelineDirection direction) { return null; }

        /// <summary>
        /// OAuthを使用する場合
        /// </summary>
        /// <param name="url"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        protected string GetResponse(Uri url, List<TweetUtility.HTTP.QueryParameter> query)
        {
            string data;
            if (IsNeedAuth)
            {
                data = GetResponsUseAuth(url, query);
            }
            else
            {
                data = HTTP.GetResponsNoAuth(url, query);
            }
            // Set after both success and failure, so a failed request still restarts the interval.
            lastAccessTime = DateTime.Now;
            return data;
        }

        private string GetResponsUseAuth(Uri url, List<TweetUtility.HTTP.QueryParameter> query)
        {
            // oAuth is one static instance shared by every reader, so the token pair is
            // overwritten before each request with this reader's credentials.
            oAuth.Token = this.AccessToken;
            oAuth.TokenSecret = this.TokenSecret;
            try
            {
                var res = oAuth.GetOAuthWebRequest(url, query);
                // APICall制限確認
                var limit = res.Headers.Get("X-RateLimit-Limit");
                if (limit != null)
                {
                    APILimit = int.Parse(limit);
                }
                var remain = res.Headers.Get("X-RateLimit-Remaining");
                if (remain != null)
                {
                    APIRemaining = int.Parse(remain);
                }

                return HTTP.GetResponsData(res);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>Itemのリスト作成</summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> GetStatusItemList(string data, TweetItemType tweetItemType)
        {
            if (data.Length > 0)
            {
                try
                {
                    var xml = XElement.Parse(data);
                    var list = ParseStatusItem(xml);
                    list.ForEach(item =>
                    {
                        item.ExTimeline = TimelineName;
                        item.ExAccount = UserID;
                        item.ExItemType = tweetItemType;
                    });
                    return list;
                }
                catch (Exception)
                {
                    // データ値不正の場合
                    return new List<TweetStatusItem>();
                }
            }
            else
            {
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>Status要素をリストに</summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> ParseStatusItem(XElement xml)
        {
            List<TweetStatusItem> itemList = new List<TweetStatusItem>(128);

            foreach (var status in xml.Descendants("status"))
            {
                var item = new TweetStatusItem();
                CreateTweetStatusItem(status, item);
                itemList.Add(item);
            }
            // The feed lists newest first; reversing gives oldest first, which
            // UpdateFirstLastStatusID relies on.
            itemList.Reverse();
            return itemList;
        }

        /// <summary>XMlからTweetStatusItemに変換</summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private void CreateTweetStatusItem(XElement element, TweetStatusItem item)
        {
            // Plain properties are copied from same-named child elements; a value that fails to
            // convert is skipped and the property keeps its default.
            foreach (var pi in tweetItemAttributeList)
            {
                if (!pi.Value.IsChild)
                {
                    try
                    {
                        var elem = element.Element(pi.Value.Name);
                        if (elem != null)
                        {
                            if (pi.Key.PropertyType == typeof(DateTime?))
                            {
                                pi.Key.SetValue(item, TweetUtility.Times.ConvertToDateTime(elem.Value), null);
                            }
                            else
                            {
                                object data;
                                if (pi.Key.PropertyType == typeof(string))
                                {
                                    data = elem.Value;
                                }
                                else
                                {
                                    data = Convert.ChangeType(elem.Value, pi.Key.PropertyType);
                                }
                                // Only the "text" field is HTML-decoded; other strings are stored
                                // as received.
                                if (pi.Value.Name == "text")
                                {
                                    data = HTTP.HtmlDecode(data as string);
                                }
                                pi.Key.SetValue(item, data, null);
                            }
                        }
                        continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                // Properties flagged IsChild hold nested objects created by type name from this
                // assembly; a user object is filled field by field and a nested status
                // recursively.
                var childelem = element.Element(pi.Value.Name);
                if (childelem != null)
                {
                    var childitem = Assembly.GetAssembly(GetType()).CreateInstance(pi.Key.PropertyType.FullName);
                    if (childitem is TweetUserItem)
                    {
                        foreach (var newpi in tweetUserAttributeList)
                        {
                            // Unlike plain fields, a missing user element here throws, which ends
                            // parsing of the whole list in GetStatusItemList.
                            object puttext = childelem.Element(newpi.Value.Name).Value;
                            if (newpi.Key.PropertyType != typeof(string))
                            {
                                puttext = Convert.ChangeType(puttext, newpi.Key.PropertyType);
                            }
                            newpi.Key.SetValue(childitem, puttext, null);
                        }
                    }
                    else if (childitem is TweetStatusItem)
                    {
                        CreateTweetStatusItem(childelem, childitem as TweetStatusItem);
                    }
                    pi.Key.SetValue(item, childitem, null);
                }
            }
        }

        /// <summary>ユーザ情報からItemのリスト作成</summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> GetUserItemList(string data)
        {
            if (data.Length > 0)
            {
                try
                {
                    var xml = XElement.Parse(data);
                    var userlist = TweetUtility.StatusItem.ParseUserItem(xml);
                    var itemlist = new List<TweetStatusItem>();

                    userlist.ForEach(u =>
                    {
                        itemlist.Add(new TweetStatusItem()
                        {
                            StatusID = u.UserId,
                            TweetMessage = u.Description,
                            User = u
                        });
                    });
                    itemlist.ForEach(item =>
                    {
                        item.ExTimeline = TimelineName;
                        item.ExAccount = UserID;
                        item.ExItemType = TweetItemType.User;
                    });
                    return itemlist;
                }
                catch (Exception)
                {
                    // データ値不正の場合
                    return new List<TweetStatusItem>();
                }
            }
            else
            {
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>Itemのリスト作成</summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> GetStatusItemListByAtom(string data)
        {
            if (data.Length > 0)
            {
                try
                {
                    var xml = XElement.Parse(data);

                    XNamespace aw = XNamespace.Get("http://www.w3.org/2005/Atom");
                    List<TweetStatusItem> itemList = new List<TweetStatusItem>(128);

                    foreach (var entry in xml.Descendants(aw + "entry"))
                    {
                        try
                        {
                            var item = new TweetStatusItem();
                            // The status ID is the third colon-separated part of the Atom id; an
                            // entry that does not match is skipped.
                            item.StatusID = Convert.ToInt64(entry.Element(aw + "id").Value.Split(':')[2]); // StatusID
                            item.CreateDate = DateTime.Parse(entry.Element(aw + "published").Value);
                            item.TweetMessage = HTTP.HtmlDecode(entry.Element(aw + "title").Value);
                            TweetUserItem userItem = new TweetUserItem();
                            userItem.ImageURL = entry.Elements(aw + "link").First((e) => e.Attribute("type").Value == "image/png").Attribute("href").Value;
                            var str = entry.Element(aw + "author").Element(aw + "name").Value;
                            // The author name is read as the ID name, a space, then the display
                            // name in parentheses; two characters are skipped for the space and
                            // opening bracket and one more for the closing bracket.
                            userItem.IdName = str.Split(' ')[0].Trim();
                            userItem.UserName = (str.Length > userItem.IdName.Length ? str.Substring(userItem.IdName.Length + 2, str.Length - userItem.IdName.Length - 3) : string.Empty);
                            item.User = userItem;
                            itemList.Add(item);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    itemList.ForEach(item =>
                    {
                        item.ExTimeline = TimelineName;
                        item.ExAccount = UserID;
                        item.ExItemType = TweetItemType.Tweet;
                    });
                    return itemList;
                }
                catch (Exception)
                {
                    // データ値不正の場合
                    return new List<TweetStatusItem>();
                }
            }
            else
            {
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>Itemのリスト作成</summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> GetDirectItemList(string data)
        {
            if (data.Length > 0)
            {
                try
                {
                    var xml = XElement.Parse(data);
                    var list = ParseDirectItem(xml);
                    list.ForEach(item =>
                    {
                        item.ExTimeline = TimelineName;
                        item.ExAccount = UserID;
                        item.ExItemType = TweetItemType.DirectMessage;
                    });
                    return list;
                }
                catch (Exception)
                {
                    // データ値不正の場合
                    return new List<TweetStatusItem>();
                }
            }
            else
            {
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>Direct要素をリストに</summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> ParseDirectItem(XElement xml)
        {
            List<TweetStatusItem> itemList = new List<TweetStatusItem>(128);

            foreach (var status in xml.Descendants("direct_message"))
            {
                try
                {
                    var item = new TweetStatusItem();
                    CreateTweetDirectItem(status, item);
                    itemList.Add(item);
                }
                catch (Exception)
                {
                }
            }
            // Reversed for the same oldest-first order; a message that fails to convert is dropped
            // instead of aborting the list.
            itemList.Reverse();
            return itemList;
        }

        /// <summary>XMlからTweetStatusItemに変換</summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private void CreateTweetDirectItem(XElement element, TweetStatusItem item)
        {
            foreach (var pi in directItemAttributeList)
            {
                if (!pi.Value.IsChild)
                {
                    try
                    {
                        var elem = element.Element(pi.Value.Name);
                        if (elem != null)
                        {
                            if (pi.Key.PropertyType == typeof(DateTime?))
                            {
                                pi.Key.SetValue(item, TweetUtility.Times.ConvertToDateTime(elem.Value), null);
                            }
                            else
                            {
                                object data;
                                if (pi.Key.PropertyType == typeof(string))
                                {
                                    data = elem.Value;
                                }
                                else
                                {
                                    data = Convert.ChangeType(elem.Value, pi.Key.PropertyType);
                                }
                                if (pi.Value.Name == "text")
                                {
                                    data = HTTP.HtmlDecode(data as string);
                                }
                                pi.Key.SetValue(item, data, null);
                            }
                        }
                        continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                var childelem = element.Element(pi.Value.Name);
                if (childelem != null)
                {
                    var childitem = Assembly.GetAssembly(GetType()).CreateInstance(pi.Key.PropertyType.FullName);
                    if (childitem is TweetUserItem)
                    {
                        foreach (var newpi in directUserAttributeList)
                        {
                            // A missing user element throws here and ParseDirectItem drops only
                            // that message.
                            object puttext = childelem.Element(newpi.Value.Name).Value;
                            if (newpi.Key.PropertyType != typeof(string))
                            {
                                puttext = Convert.ChangeType(puttext, newpi.Key.PropertyType);
                            }
                            newpi.Key.SetValue(childitem, puttext, null);
                        }
                    }
                    pi.Key.SetValue(item, childitem, null);
                }
            }
        }
    }

    public class DirectMessageTimelineReader : TimelineReaderBase
    {
        public const string TIMELINE_NAME = "DirectMessage";

        const string timelineUriString = "direct_messages.xml";

        string name;

        public override string TimelineName { get { return TIMELINE_NAME; } }
        /// <summary>
        /// The stored name always has the prefix added, so reading Name never returns exactly what
        /// was assigned.
        /// </summary>
        public override string Name { get { return name; } set { name = "DirectMessage_" + value; } }
        public override TimelineType TimelineType { get { return TimelineType.Direct; } }
        protected override bool IsNeedAuth { get { return true; } }

        public DirectMessageTimelineReader()
        {
            // Five minutes between normal reads.
            this.AccessInterval = 300;     //< 5分
            timelineUri = GetTimelineUri();
        }

        protected override string GetURL() { return "api.twitter.com/1/direct_messages.xml"; }

        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            List<TweetUtility.HTTP.QueryParameter> query = new List<TweetUtility.HTTP.QueryParameter>();
            if (direction == TimelineDirection.Forward)
            {
                if (LastStatusID != 0)
                {
                    // Forward reads ask only for messages newer than the newest already seen; with
                    // no ID yet, the most recent 120 are requested.
                    query.Add(new TweetUtility.HTTP.QueryParameter("since_id", LastStatusID.ToString()));
                }
                query.Add(new TweetUtility.HTTP.QueryParameter("count", 120.ToString()));
            }
            else if (direction == TimelineDirection.Backward)
            {
                if (FirstStatusID != 0)
                {
                    // Backward reads page from the oldest known ID downward, 40 at a time.
                    query.Add(new TweetUtility.HTTP.QueryParameter("max_id", FirstStatusID.ToString()));
                }
                query.Add(new TweetUtility.HTTP.QueryParameter("count", 40.ToString()));
            }
            // A failed authenticated request yields an empty string, which parses to an empty
            // list, so failures also lengthen the interval.
            var resultList = GetDirectItemList(GetResponse(timelineUri, query));
            UpdateFirstLastStatusID(resultList);

            // リクエストがエラーになった場合はダークリクエストでリクエスト時間が開ける
            if (resultList.Count > 0)
            {
                AccessInterval = 300;   //< 5分に戻す
            }
            else
            {
                // Each empty result doubles the wait: 300, 600, 1200, 2400, then 4800 is capped to
                // 3600 seconds. Any non-empty result resets it to 300.
                this.AccessInterval *= 2;
                if (AccessInterval > 3600)
                {
                    AccessInterval = 3600;
                }
            }
            return resultList;
        }
    }
}
