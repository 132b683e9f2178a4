/*
 * Defines an attribute that marks a method at most once and may carry a message.
 */
namespace LanteMex
{
#region  Legacy

[System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false)]
public class LegacyAttribute : System.Attribute{
	public string Message { get; }

	public LegacyAttribute(string message){
		Message = message;
	}

	/// <summary>
	/// Used without an argument, the attribute's Message stays null.
	/// </summary>
	public LegacyAttribute()
	{
		Message = null;
	}
}
#endregion
}
