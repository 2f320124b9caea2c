/*
 * A read-only pair of a name and a value, both set once by the constructor and only readable
 * afterwards.
 */
namespace PeldeVia
{
    /// <summary>
    /// 名前と値の組（ComboBoxの項目など）
    /// </summary>
    public class NameValuePair<TName, TValue>
    {
        public NameValuePair(TName name, TValue value)
        {
            this.Name = name;
            this.Value = value;
        }

        public TName Name { get; private set; }

        public TValue Value { get; private set; }
    }
}
