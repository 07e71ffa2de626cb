namespace IEEE519.Modules.MainModule.Helpers
{
	/// <summary>
	/// The object a text is validated against; for a parameter, its range and unit.
	/// </summary>
	public class ValidationTarget<T>
	{
		public ValidationTarget(T? value)
		{
			Value = value;
		}

		public T? Value { get; }
	}
}
