/*
 * Base for setting sections that finds its parts by reflection: each public, non-indexed instance
 * property of type SettingItem<> or SettingList<,>. IsChanged, Commit and Rollback are passed to
 * every part and to any SettingBase held as an item's value. Save and Load write and read one
 * element named after the runtime class. Load commits after reading, so freshly loaded values
 * count as unchanged. Changed is raised on Commit or Rollback only when some part reports a
 * change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace PeldeVia.Setting
{
  /// <summary>設定のセクション、リスト項目の基底クラス</summary>
  /// <remarks>
  /// Every public SettingItem and SettingList property is a part of the setting. A section is
  /// saved as an element named after its class, each item as a child element named after its
  /// property; an item whose value is itself a SettingBase is saved as nested elements.
  /// </remarks>
  public class SettingBase
  {
    /// <summary>変更イベント</summary>
    public event EventHandler<SettingChangedEventArgs> Changed;

    /// <summary>変更されているか</summary>
    public bool IsChanged
    {
      // Each part's own IsChanged is read by reflection on its runtime type; one changed item or
      // list is enough.
      get { return this.GetParts().Any(p => (bool)p.GetType().GetProperty("IsChanged").GetValue(p, null)); }
    }

    /// <summary>設定の変更をコミットする</summary>
    public void Commit()
    {
      // Raised before the values are committed, as SettingList does, so handlers still see
      // which items changed.
      if (this.IsChanged && this.Changed != null)
      { this.Changed(this, new SettingChangedEventArgs(SettingChangeType.Changed)); }

      this.Invoke("Commit");
    }

    /// <summary>設定の変更を初めからやり直す</summary>
    public void Rollback()
    {
      // As with Commit, the event comes before Rollback is invoked on the parts, and only when
      // something changed.
      if (this.IsChanged && this.Changed != null)
      { this.Changed(this, new SettingChangedEventArgs(SettingChangeType.Rollback)); }

      this.Invoke("Rollback");
    }

    /// <summary>XMLで保存する</summary>
    public void Save(XElement parent)
    {
      var element = new XElement(this.GetType().Name);
      this.SaveElement(element);
      parent.Add(element);
    }

    /// <summary>XMLから読み込む（自分の名前の要素を探す）</summary>
    public void Load(IEnumerable<XElement> elements)
    {
      // Only the first element with the class name is read; when there is none, the current values
      // stay and are committed as they are.
      var target = elements.FirstOrDefault(x => x.Name == this.GetType().Name);
      if (target != null)
      {
        this.LoadElement(target);
      }
      // The loaded values become the baseline, so they are not reported as changes later.
      this.Commit();
    }

    /// <summary>要素の中身を読み込む</summary>
    public void LoadElement(XElement element)
    {
      foreach (var property in this.GetPartProperties())
      {
        var part = property.GetValue(this, null);
        if (IsList(property.PropertyType))
        {
          // A list is given every child element of the section, not one named after the property;
          // which of them it reads is decided by its Load.
          property.PropertyType.GetMethod("Load").Invoke(part, new object[] { element.Elements() });
          continue;
        }

        var child = element.Element(property.Name);
        if (child == null) { continue; }

        var valueProperty = property.PropertyType.GetProperty("Value");
        // An item holding a SettingBase is filled in place from the child's own elements instead
        // of being replaced.
        var nested = valueProperty.GetValue(part, null) as SettingBase;
        if (nested != null)
        {
          nested.LoadElement(child);
          continue;
        }
        try
        {
          // Text is converted with the value type's TypeConverter in invariant culture, so "12"
          // becomes 12 for an int item whatever the user's locale.
          valueProperty.SetValue(part, TypeDescriptor.GetConverter(valueProperty.PropertyType).ConvertFromInvariantString(child.Value), null);
        }
        catch (Exception)
        {
          // 読めない値は既定値のまま
        }
      }
    }

    /// <summary>要素の中身を書き込む</summary>
    private void SaveElement(XElement element)
    {
      foreach (var property in this.GetPartProperties())
      {
        var part = property.GetValue(this, null);
        if (IsList(property.PropertyType))
        {
          property.PropertyType.GetMethod("Save").Invoke(part, new object[] { element });
          continue;
        }

        var valueProperty = property.PropertyType.GetProperty("Value");
        var value = valueProperty.GetValue(part, null);
        // A null value writes no element; on loading, that item then keeps whatever value it
        // already has.
        if (value == null) { continue; }

        var child = new XElement(property.Name);
        if (value is SettingBase)
        { (value as SettingBase).SaveElement(child); }
        else
        {
          try
          { child.Value = TypeDescriptor.GetConverter(valueProperty.PropertyType).ConvertToInvariantString(value); }
          catch (Exception)
          {
            // 文字列にできない値（名前のないFontFamilyなど）は保存しない
            continue;
          }
        }
        // Reached only when the value was converted to text or saved as nested elements.
        element.Add(child);
      }
    }

    /// <summary>各項目と、値として持つSettingBaseにメソッドを呼ぶ</summary>
    private void Invoke(string methodName)
    {
      foreach (var part in this.GetParts())
      {
        // The method is looked up by name on the part's runtime type, so every part type needs a
        // public parameterless Commit and Rollback.
        part.GetType().GetMethod(methodName).Invoke(part, null);
        if (!IsList(part.GetType()))
        {
          var nested = part.GetType().GetProperty("Value").GetValue(part, null) as SettingBase;
          // Nested sections are reached through Invoke, not Commit or Rollback, so their own
          // Changed event is not raised.
          if (nested != null) { nested.Invoke(methodName); }
        }
      }
    }

    private IEnumerable<object> GetParts()
    {
      // Null parts are dropped here, so IsChanged and Invoke pass over them.
      return this.GetPartProperties().Select(p => p.GetValue(this, null)).Where(p => p != null);
    }

    private IEnumerable<PropertyInfo> GetPartProperties()
    {
      return this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.PropertyType.IsGenericType && p.GetIndexParameters().Length == 0
          && (p.PropertyType.GetGenericTypeDefinition() == typeof(SettingItem<>) || IsList(p.PropertyType)));
    }

    private static bool IsList(Type type)
    {
      return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(SettingList<,>);
    }
  }
}
