namespace lorvonex {
	/// <summary>Combo box item: Key is the selected value, Value the text shown.</summary>
	public class Pair<K, V> {
		public Pair(K key, V value) {
			Key = key;
			Value = value;
		}

		public K Key { get; set; }
		public V Value { get; set; }
	}
}
