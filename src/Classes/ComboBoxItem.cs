namespace lorvonex.Classes
{
    // An item of a combo box bound with DisplayMemberPath="Name" SelectedValuePath="ID".
    public class ComboBoxItem<TKey, TValue>
    {
        public TKey ID { get; set; }
        public TValue Name { get; set; }

        public ComboBoxItem(TKey id, TValue name)
        {
            ID = id;
            Name = name;
        }
    }
}
