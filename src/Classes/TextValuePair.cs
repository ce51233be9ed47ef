namespace lorvonex.Classes {
	/// <summary>Combo box item: Text is shown, Value is the selected value.</summary>
	public class TextValuePair<T, V> {
		/// <summary>
		/// Stores both arguments as given, with no null or type checks.
		/// </summary>
		public TextValuePair(T text, V value) {
			Text = text;
			Value = value;
		}

		public T Text { get; set; }
		public V Value { get; set; }
	}
}
