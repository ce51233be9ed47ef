namespace lorvonex.Classes
{
    /// <summary>
    /// A key and its display value, for combo box items (SelectedValuePath="Key", DisplayMemberPath="Value")
    /// </summary>
    public class KeyValue<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }

        public KeyValue(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public override string ToString()
        {
            return Value?.ToString();
        }
    }
}
