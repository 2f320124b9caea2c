/*
 * Holds one setting value next to its committed copy, so callers can ask whether it is non-blank,
 * whether it differs from that copy, and then Commit or Rollback. Change detection uses
 * SettingBase.IsChanged when the value is a SettingBase and Equals otherwise.
 */
using System;
using System.Reflection;

namespace PeldeVia.Setting
{
  /// <summary>設定項目</summary>
  /// <typeparam name="T">設定値の型</typeparam>
  public class SettingItem<T>
  {
    public SettingItem()
    {
      // Class types other than string get a fresh instance from their parameterless constructor,
      // so Value starts non-null; string and value types keep default(T).
      var Type = typeof(T);
      if (Type.IsClass && Type != typeof(string))
      {
        var Constructor = Type.GetConstructor(new Type[0]);
        this.Value = (T)Constructor.Invoke(null);
      }
    }
    /// <summary>項目の名前</summary>
    public string Name { get; set; }
    /// <summary>旧設定値</summary>
    public T OldValue { get; set; }
    /// <summary>設定値</summary>
    public T Value { get; set; }

    /// <summary>有効な値を所持しているか</summary>
    public bool HasValue
    {
      get
      {
        if (this.Value == null) { return false; }

        // Null, empty and whitespace-only strings all count as having no value.
        var str = this.Value as string;
        if (str != null)
        {
          if (str.Length == 0) { return false; }
          if (str.Trim().Length == 0) { return false; }
        }

        return true;
      }
    }

    /// <summary>変更されているか</summary>
    public bool IsChanged
    {
      get
      {
        // Valueがnullの場合は、OldValueがnullで無いことで「変更されている」とみなす
        if (this.Value == null) { return this.OldValue != null; }

        // SettingBaseの場合は、IsChangedの状態で判断
        if (this.Value is SettingBase) { return (this.Value as SettingBase).IsChanged; }

        // Equalsで等価判定して、変更の有無を判定
        return !this.Value.Equals(this.OldValue);
      }
    }

    /// <summary>設定の変更をコミットする</summary>
    public void Commit()
    {
      // OldValue takes the same reference, so later edits inside a mutable object are not seen by
      // Equals; SettingBase values report such edits through their own IsChanged.
      this.OldValue = this.Value;
    }

    /// <summary>設定の変更を初めからやり直す</summary>
    public void Rollback()
    {
      this.Value = this.OldValue;
    }
  }
}
