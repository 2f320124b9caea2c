/*
 * Keeps keyed SettingBase items in a working dictionary, a committed dictionary and an observable
 * list for binding, and reports how the working set differs from the committed one. Add, Remove,
 * RemoveValue and Clear edit the working dictionary and the list together; Commit makes the
 * working set the new baseline and Rollback restores the old one, both raising Changed first and
 * then rebuilding the list in Sort order. Load fills the set from XML and commits, and Save writes
 * the list back. Both dictionaries hold the same item objects, so edits inside an item are tracked
 * by that item's own IsChanged, Commit and Rollback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace PeldeVia.Setting
{
  /// <summary>設定のリスト</summary>
  /// <typeparam name="TKey">対象を決定するキーのタイプ</typeparam>
  /// <typeparam name="TValue">設定項目の型</typeparam>
  public class SettingList<TKey, TValue> where TValue : SettingBase, new()
  {
    /// <summary>
    /// Display order of the working items; it follows Sort only right after Commit or Rollback,
    /// since Add appends new items or replaces existing ones in place.
    /// </summary>
    private ObservableCollection<TValue> valueList = new ObservableCollection<TValue>();

    /// <summary>コンストラクタ</summary>
    public SettingList()
    {
      this.Value = new Dictionary<TKey, TValue>();
      this.OldValue = new Dictionary<TKey, TValue>();
    }

    /// <summary>リストの名前</summary>
    public string Name { get; set; }
    /// <summary>リスト識別子の取得ロジック</summary>
    public Func<TValue, TKey> GetKey { get; set; }

    /// <summary>旧設定値</summary>
    private Dictionary<TKey, TValue> OldValue { get; set; }
    /// <summary>設定値</summary>
    private Dictionary<TKey, TValue> Value { get; set; }

    /// <summary>現在の値</summary>
    public ObservableCollection<TValue> Values
    {
      get { return this.valueList; }
    }

    /// <summary>ソートキーの取得ロジック（nullの場合は並び順を指定しない）</summary>
    public Func<TValue, object> Sort { get; set; }

    /// <summary>変更情報の一覧</summary>
    public List<Changes> ChangeList
    {
      get
      {
        // Example: committed {a, b} and working {a, c} with a edited gives c as Add, a as Item and
        // b as Remove.
        var list = new List<Changes>();

        // 現在の値内で変更されているもの
        foreach (var kvp in this.Value)
        {
          if (!this.OldValue.ContainsKey(kvp.Key))
          { list.Add(new Changes() { Change = Change.Add, Key = kvp.Key, Value = kvp.Value }); }
          else if (kvp.Value.IsChanged)
          { list.Add(new Changes() { Change = Change.Item, Key = kvp.Key, Value = kvp.Value }); }
        }

        // 削除されているもの
        foreach (var kvp in this.OldValue)
        {
          if (!this.Value.ContainsKey(kvp.Key))
          { list.Add(new Changes() { Change = Change.Remove, Key = kvp.Key, Value = kvp.Value }); }
        }

        // サブアイテムの変更を通知するためのもの
        foreach (var kvp in this.Value)
        {
          // Adds an Item entry for a changed working item only when its key, compared with Equals,
          // is not listed yet.
          if (kvp.Value.IsChanged && !list.Any(x => x.Key.Equals(kvp.Key)))
          {
            list.Add(new Changes()
            {
              Change = Change.Item,
              Key = kvp.Key,
              Value = kvp.Value
            });
          }
        }

        return list;
      }
    }

    /// <summary>値が設定されているか</summary>
    public bool HasValue
    {
      get
      {
        return (this.Value.Count > 0);
      }
    }

    /// <summary>変更されたかどうか</summary>
    public bool IsChanged
    {
      get { return this.IsListChanged || this.IsItemChanged; }
    }

    /// <summary>リストとして変更されたかどうか（リストの数が変更された、キーが入れ替わっているかどうか）</summary>
    public bool IsListChanged
    {
      get
      {
        // Equal counts with every working key present in the committed set means the key sets
        // match, since dictionary keys are unique; {a, b} against {a, c} has equal counts, but c
        // is missing, so it counts as changed.
        if (this.Value.Count > 0)
        {
          // 現在の値の数と、旧設定値の数が違うので、変更されている
          if (this.Value.Count != this.OldValue.Count) { return true; }
          // 現在の値の中で、キーが重複する値がなくなっているので、変更されている
          return this.Value.Any(x => !this.OldValue.ContainsKey(x.Key));
        }
        else
        {
          // 現在の値が空で、旧設定値の値が1つ以上あれば、変更されている
          return (this.OldValue.Count > 0);
        }
      }
    }

    /// <summary>アイテムが変更されたかどうかを返す</summary>
    public bool IsItemChanged
    {
      get { return this.Value.Any(kvp => (kvp.Value.IsChanged)); }
    }

    /// <summary>設定していたアイテムの数</summary>
    public int Count
    {
      get { return this.Value.Count; }
    }

    /// <summary>設定の変更をコミットする</summary>
    public void Commit()
    {
      // The event is raised before the baseline is rebuilt, so handlers can still read ChangeList;
      // a change in the key set reports Changed, and a change only inside items reports Items.
      if (this.IsChanged && this.Changed != null)
      {
        if (this.IsListChanged)
        { this.Changed(this, new SettingChangedEventArgs(SettingChangeType.Changed)); }
        else
        { this.Changed(this, new SettingChangedEventArgs(SettingChangeType.Items)); }
      }

      // OldValue is refilled from the working set below, so after Commit both dictionaries hold
      // the same keys and objects.
      this.OldValue.Clear();
      this.valueList.Clear();

      // 保持しているデータでループ
      if (this.Sort != null)
      {
        // OrderBy is stable, so items with equal sort keys keep the dictionary's enumeration
        // order.
        foreach (var kvp in this.Value.OrderBy(x => this.Sort(x.Value)))
        {
          this.OldValue.Add(kvp.Key, kvp.Value);
          kvp.Value.Commit();
          this.valueList.Add(kvp.Value);
        }
      }
      else
      {
        foreach (var kvp in this.Value)
        {
          this.OldValue.Add(kvp.Key, kvp.Value);
          kvp.Value.Commit();
          this.valueList.Add(kvp.Value);
        }
      }
    }

    /// <summary>設定の変更を初めからやり直す</summary>
    public void Rollback()
    {
      if (this.IsChanged && this.Changed != null)
      { this.Changed(this, new SettingChangedEventArgs(SettingChangeType.Rollback)); }

      // Mirrors Commit in the other direction: the working set is rebuilt from the committed one
      // and each item's Rollback undoes its own edits.
      this.Value.Clear();
      this.valueList.Clear();

      // 保持しているデータでループ
      if (this.Sort != null)
      {
        foreach (var kvp in this.OldValue.OrderBy(x => this.Sort(x.Value)))
        {
          this.Value.Add(kvp.Key, kvp.Value);
          kvp.Value.Rollback();
          this.valueList.Add(kvp.Value);
        }
      }
      else
      {
        foreach (var kvp in this.OldValue)
        {
          this.Value.Add(kvp.Key, kvp.Value);
          kvp.Value.Rollback();
          this.valueList.Add(kvp.Value);
        }
      }
    }

    /// <summary>変更イベント</summary>
    public event EventHandler<SettingChangedEventArgs> Changed;

    /// <summary>設定を追加</summary>
    public void Add(TKey key, TValue value)
    {
      // An existing key is replaced at the old item's position in the list, so the display order
      // does not shift.
      if (this.Value.ContainsKey(key))
      {
        var oldvalue = this.Value[key];
        this.Value[key] = value;
        this.valueList[this.valueList.IndexOf(oldvalue)] = value;
      }
      else
      {
        this.Value.Add(key, value);
        this.valueList.Add(value);
      }
    }

    /// <summary>設定を削除</summary>
    public void Remove(TKey key)
    {
      // The dictionary indexer throws KeyNotFoundException for an absent key before the list is
      // touched.
      this.valueList.Remove(this.Value[key]);
      this.Value.Remove(key);
    }

    /// <summary>設定を削除</summary>
    public void RemoveValue(TValue value)
    {
      var idx = this.valueList.IndexOf(value);
      this.valueList.RemoveAt(idx);
      TKey key = this.Value.First(x => object.Equals(x.Value, value)).Key;
      this.Value.Remove(key);
    }

    /// <summary>キーにあたるkeyが含まれている値があるかどうかを返す</summary>
    public bool ContainsKey(TKey key)
    {
      return this.Value.ContainsKey(key);
    }

    /// <summary>設定をクリアする</summary>
    public void Clear()
    {
      // OldValue is kept, so a cleared list reports IsListChanged when the baseline had items, and
      // Rollback can restore them.
      this.valueList.Clear();
      this.Value.Clear();
    }

    /// <summary>
    /// 設定値を取得する。
    /// </summary>
    public TValue this[TKey key]
    {
      get { return this.Value[key]; }
      // Sets only the working dictionary; the observable list keeps showing the previous item, or
      // none, until the next Commit or Rollback.
      set { this.Value[key] = value; }
    }

    /// <summary>
    /// 設定値を取得する。
    /// </summary>
    public TValue this[int index]
    {
      // Indexes the dictionary's enumeration order, copied into a new array on each call, which
      // can differ from the sorted Values order.
      get { return this.Value.Values.ToArray()[index]; }
    }

    /// <summary>XMLで保存する</summary>
    public void Save(XElement e)
    {
      // Items are written in Values order inside one element named after Name, and each item adds
      // its own child.
      var children = new XElement(this.Name);
      foreach (var item in this.Values)
      {
        item.Save(children);
      }
      e.Add(children);
    }

    /// <summary>XMLから読み込む</summary>
    public void Load(IEnumerable<XElement> elements)
    {
      // If an element named Name exists, its children are the items; otherwise each given element
      // is tried as an item itself.
      var target = elements.FirstOrDefault(x => x.Name == this.Name);
      if (target == null)
      {
        // 個々のタグを読み込む
        foreach (var element in elements)
        {
          try
          {
            // An element that fails to load or to yield a key is skipped silently, and a repeated
            // key replaces the earlier item through Add.
            var item = new TValue();
            item.LoadElement(element);
            this.Add(this.GetKey(item), item);
          }
          catch (Exception)
          {
          }
        }
      }
      else
      {
        // 個々のタグを読み込む
        foreach (var element in target.Elements())
        {
          try
          {
            var item = new TValue();
            item.LoadElement(element);
            this.Add(this.GetKey(item), item);
          }
          catch (Exception)
          {
          }
        }
      }

      // Commit makes the loaded items the baseline, so they do not show as changes; it also raises
      // Changed for subscribers when the set differs from the previous baseline.
      this.Commit();
    }

    /// <summary>リスト内での増減を表す構造体</summary>
    public class Changes
    {
      /// <summary>前回のバージョンと比較した場合の増減</summary>
      public Change Change { get; set; }

      /// <summary>対象を決める値</summary>
      public TKey Key { get; set; }

      /// <summary>値</summary>
      public TValue Value { get; set; }
    }
  }

  /// <summary>設定の変更を通知する</summary>
  public class SettingChangedEventArgs : EventArgs
  {
    /// <summary>コンストラクタ</summary>
    public SettingChangedEventArgs(SettingChangeType changeType)
    {
      this.ChangeType = changeType;
    }
    /// <summary>値が変化した型</summary>
    public SettingChangeType ChangeType { get; protected set; }
  }
}
