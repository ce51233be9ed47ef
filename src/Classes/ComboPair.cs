namespace lorvonex.Classes
{
    // An item of a combo box bound with DisplayMemberPath="Value" SelectedValuePath="Key".
    public class ComboPair<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }

        public ComboPair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }
}
