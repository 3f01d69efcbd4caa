using System.Collections;
using System.Collections.Specialized;

namespace ZalneDex
{
  /// <summary>
  /// A dictionary that keeps its entries in the order they were added. It enumerates as
  /// DictionaryEntry.
  /// </summary>
  public class OrderDictionary<TKey, TValue> : IEnumerable
  {
    private readonly OrderedDictionary dictionary_ = new OrderedDictionary();

    public int Count => dictionary_.Count;

    /// <summary>
    /// A key that is not held gives default(TValue).
    /// </summary>
    public TValue this[TKey key]
    {
      get
      {
        object value = dictionary_[key];
        return value == null ? default : (TValue)value;
      }
    }

    /// <summary>
    /// Throws when the key is held already.
    /// </summary>
    public void Add(TKey key, TValue value)
    {
      dictionary_.Add(key, value);
    }

    public bool Contains(TKey key)
    {
      return dictionary_.Contains(key);
    }

    public void Remove(TKey key)
    {
      dictionary_.Remove(key);
    }

    public void Clear()
    {
      dictionary_.Clear();
    }

    public IEnumerator GetEnumerator()
    {
      return dictionary_.GetEnumerator();
    }
  }
}
