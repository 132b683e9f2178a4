namespace LanteMex.UI
{
    /// <summary>
    /// Which UI component an EventBasedUIComponentID tags.
    /// </summary>
    public enum TypeOfComponent
    {
        Toggle,
        Button
    }
}
