namespace LanteMex.Tools
{
    /// <summary>
    /// A tool whose objects can be shown and hidden.
    /// </summary>
    public interface IVisible
    {
        bool IsVisible { get; }
        void Show();
        void Hide();
    }
}
